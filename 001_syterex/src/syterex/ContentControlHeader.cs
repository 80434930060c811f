namespace syterex
{
    /// <summary>
    /// A header object for a pivot item; it shows as its content's text.
    /// </summary>
    public class ContentControlHeader<T>
    {
        public ContentControlHeader(T content)
        {
            Content = content;
        }

        public T Content { get; set; }

        public override string ToString()
        {
            return Content == null ? "" : Content.ToString();
        }
    }
}
