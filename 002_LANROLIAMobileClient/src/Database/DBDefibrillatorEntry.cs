/*
 * Stores one defibrillator as a row of a local SQLite table, filled from either a generated proxy
 * object or an AEDDB entry, which both copy the same fields.
 */
namespace LANROLIA.MobileClient.Database
{
    [SQLite.Table("Defibrillators")]
    public class DBDefibrillatorEntry
    {
        /// <summary>
        /// Row key set by SQLite on insert; DefibrillatorId holds the source's own id instead.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public int DefibrillatorId { get; set; }

        public string City { get; set; }
        public string Country { get; set; }
        public string HouseNumber { get; set; }
        public string Name { get; set; }
        public string OpeningHours { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }

        /// <summary>
        /// Flattens the nested Position into Latitude and Longitude; a null Position throws here,
        /// after the earlier fields are already copied.
        /// </summary>
        public void FromDto(Generated.DefibrillatorProxy dto)
        {
            DefibrillatorId = dto.Id;
            City = dto.City;
            Country = dto.Country;
            HouseNumber = dto.HouseNumber;
            Name = dto.Name;
            OpeningHours = dto.OpeningHours;
            Longitude = dto.Position.Longitude;
            Latitude = dto.Position.Latitude;
            Street = dto.Street;
            ZipCode = dto.ZipCode;
        }

        /// <summary>
        /// Neither copy method sets Id, so refilling an existing row keeps its key.
        /// </summary>
        public void FromDbEntry(Common.Framework.AEDDB.LANROLIAEntry entry)
        {
            DefibrillatorId = entry.Id;
            City = entry.City;
            Country = entry.Country;
            HouseNumber = entry.HouseNumber;
            Name = entry.Name;
            OpeningHours = entry.OpeningHours;
            Longitude = entry.Longitude;
            Latitude = entry.Latitude;
            Street = entry.Street;
            ZipCode = entry.ZipCode;
        }
    }
}
