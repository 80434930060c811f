namespace valritec.Models
{
    /// <summary>
    /// E-mail sign-in body.
    /// </summary>
    public class VineLogin
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
