// Stand-in of the Windows Phone platform (not a phone): the address book holds what the host puts in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Phone.UserData
{
    public enum FilterKind { DisplayName }

    public class ContactPhoneNumber
    {
        public string PhoneNumber { get; set; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; set; } = new ContactPhoneNumber[0];
    }

    public class ContactsSearchEventArgs : EventArgs
    {
        internal ContactsSearchEventArgs(IEnumerable<Contact> results)
        {
            Results = results;
        }

        public IEnumerable<Contact> Results { get; private set; }
    }

    public class Contacts
    {
        /// <summary>The contacts on the device.</summary>
        public static readonly List<Contact> OnDevice = new List<Contact>();

        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        /// <summary>
        /// The state argument is ignored here, while the phone's search hands it back with the
        /// results in the event arguments.
        /// </summary>
        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            Task.Run(() =>
            {
                IEnumerable<Contact> found;
                lock (OnDevice)
                {
                    found = OnDevice.Where(c => filterKind != FilterKind.DisplayName || string.IsNullOrEmpty(filter)
                        || (c.DisplayName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                }
                if (SearchCompleted != null)
                    SearchCompleted(this, new ContactsSearchEventArgs(found));
            });
        }
    }
}
