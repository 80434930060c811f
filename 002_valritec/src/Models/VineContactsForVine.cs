namespace valritec.Models
{
    /// <summary>
    /// Contact lookup body: the contact list as one JSON string.
    /// </summary>
    public class VineContactsForVine
    {
        public string contacts { get; set; }
    }
}
