// Stand-in of the Windows Phone platform (not a phone): the address book holds what the host puts in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Phone.UserData
{
    public enum FilterKind { None, PinnedToStart, EmailAddress, PhoneNumber, DisplayName, Identifier }

    public class ContactPhoneNumber
    {
        public string PhoneNumber { get; set; }
    }

    public class ContactEmailAddress
    {
        public string EmailAddress { get; set; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; set; } = new ContactPhoneNumber[0];
        public IEnumerable<ContactEmailAddress> EmailAddresses { get; set; } = new ContactEmailAddress[0];
    }

    public class ContactsSearchEventArgs : EventArgs
    {
        internal ContactsSearchEventArgs(IEnumerable<Contact> results, string filter, FilterKind filterKind, object state)
        {
            Results = results;
            Filter = filter;
            FilterKind = filterKind;
            State = state;
        }

        public IEnumerable<Contact> Results { get; private set; }
        public string Filter { get; private set; }
        public FilterKind FilterKind { get; private set; }
        public object State { get; private set; }
    }

    public class Contacts
    {
        /// <summary>The contacts on the device.</summary>
        public static readonly List<Contact> OnDevice = new List<Contact>();

        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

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
                    SearchCompleted(this, new ContactsSearchEventArgs(found, filter, filterKind, state));
            });
        }
    }
}
