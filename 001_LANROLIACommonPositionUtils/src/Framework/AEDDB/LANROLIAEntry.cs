namespace LANROLIA.Common.Framework.AEDDB
{
    /// <summary>
    /// One defibrillator of a bundled AED database: its own id, address, opening hours and
    /// position in degrees.
    /// </summary>
    public class LANROLIAEntry
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string OpeningHours { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
