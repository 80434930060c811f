/*
 * Holds the fields of an e-mail sign-up request, under lower-case names with no JSON name
 * attributes.
 */
namespace valritec.Models
{
    /// <summary>
    /// E-mail sign-up body.
    /// </summary>
    public class VineAccountCreate
    {
        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public string description { get; set; }
        public string location { get; set; }
        public string phoneNumber { get; set; }
    }
}
