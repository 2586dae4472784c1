namespace LANROLIA.Common.Framework.AEDDB
{
    /// <summary>
    /// A text of a bundled AED database entry (a note or a location description) in one
    /// language.
    /// </summary>
    public class LANROLIATextEntry
    {
        public string Language { get; set; }
        public string Text { get; set; }
    }
}
