/*
 * A name and phone number pair; with no attributes, the lowercase property names serve as the JSON
 * keys.
 */
using Newtonsoft.Json;

namespace valritec.Models
{
    public class VineContactRecord
    {
        public string name
        {
            get;
            set;
        }

        public string phoneNumber
        {
            get;
            set;
        }
    }
}
