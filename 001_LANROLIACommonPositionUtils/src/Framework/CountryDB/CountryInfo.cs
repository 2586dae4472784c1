namespace LANROLIA.Common.Framework.CountryDB
{
    /// <summary>
    /// A country as the country database knows it: its two letter ISO code and the number to
    /// dial for the rescue service.
    /// </summary>
    public class CountryInfo
    {
        public string IsoCode { get; set; }
        public string RescueNumber { get; set; }
    }
}
