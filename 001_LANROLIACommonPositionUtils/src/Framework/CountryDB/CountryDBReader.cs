using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LANROLIA.Common.PositionUtils;

namespace LANROLIA.Common.Framework.CountryDB
{
    /// <summary>
    /// Finds the country for a position offline, from a text database of country outlines
    /// (countries.offmap). Each line that is neither empty nor a comment ('#') holds one outline:
    /// <code>ISO code|rescue number|lat,lon;lat,lon;...</code>
    /// with a dot as decimal separator. A country may have several lines (e.g. islands). Where
    /// outlines overlap, the line that comes first wins.
    /// </summary>
    public class CountryDBReader
    {
        private static readonly char[] c_fieldSeparator = { '|' };
        private static readonly char[] c_pointSeparator = { ';' };
        private static readonly char[] c_coordinateSeparator = { ',' };

        private readonly Func<Stream> m_openStream;
        private readonly string m_name;
        private List<CountryOutline> m_outlines;

        /// <summary>
        /// openStream is called by ReadDB and may return null when the database cannot be
        /// opened; name identifies the database in error messages.
        /// </summary>
        public CountryDBReader(Func<Stream> openStream, string name)
        {
            m_openStream = openStream ?? throw new ArgumentNullException(nameof(openStream));
            m_name = name;
        }

        /// <summary>
        /// Reads all outlines. Throws when the database cannot be opened or a line is malformed;
        /// the outlines read before stay unused, so a later lookup reads again.
        /// </summary>
        public void ReadDB()
        {
            var outlines = new List<CountryOutline>();
            using (var stream = m_openStream())
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"Country database '{m_name}' could not be opened", m_name);
                }

                using (var reader = new StreamReader(stream))
                {
                    string line;
                    int lineNo = 0;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lineNo++;
                        line = line.Trim();
                        if (line.Length == 0 || line.StartsWith("#"))
                        {
                            continue;
                        }
                        outlines.Add(ParseOutline(line, lineNo));
                    }
                }
            }
            m_outlines = outlines;
        }

        /// <summary>
        /// The country whose outline contains the position, or null if none does (e.g. at sea or
        /// in a country the database does not know).
        /// </summary>
        public CountryInfo GetCountryForPosition(double latitude, double longitude)
        {
            if (m_outlines == null)
            {
                ReadDB();
            }

            foreach (var outline in m_outlines)
            {
                if (latitude < outline.MinLat || latitude > outline.MaxLat ||
                    longitude < outline.MinLong || longitude > outline.MaxLong)
                {
                    continue;
                }
                if (LocationUtils.IsPointInsideArea(latitude, longitude, outline.Points))
                {
                    return new CountryInfo { IsoCode = outline.IsoCode, RescueNumber = outline.RescueNumber };
                }
            }
            return null;
        }

        private CountryOutline ParseOutline(string line, int lineNo)
        {
            var fields = line.Split(c_fieldSeparator);
            if (fields.Length != 3 || fields[0].Trim().Length == 0 || fields[1].Trim().Length == 0)
            {
                throw new FormatException($"{m_name}:{lineNo}: expected 'ISO code|rescue number|outline'");
            }

            var outline = new CountryOutline
            {
                IsoCode = fields[0].Trim().ToUpperInvariant(),
                RescueNumber = fields[1].Trim(),
                Points = new List<LocationPoint>(),
                MinLat = double.MaxValue,
                MinLong = double.MaxValue,
                MaxLat = double.MinValue,
                MaxLong = double.MinValue,
            };

            foreach (var pointText in fields[2].Split(c_pointSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                var coords = pointText.Split(c_coordinateSeparator);
                if (coords.Length != 2 ||
                    !double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ||
                    !double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                {
                    throw new FormatException($"{m_name}:{lineNo}: bad point '{pointText.Trim()}'");
                }

                outline.Points.Add(new LocationPoint { Latitude = lat, Longitude = lon, IsValid = true });
                outline.MinLat = Math.Min(outline.MinLat, lat);
                outline.MinLong = Math.Min(outline.MinLong, lon);
                outline.MaxLat = Math.Max(outline.MaxLat, lat);
                outline.MaxLong = Math.Max(outline.MaxLong, lon);
            }

            if (outline.Points.Count < 3)
            {
                throw new FormatException($"{m_name}:{lineNo}: an outline needs at least three points");
            }
            return outline;
        }

        private class CountryOutline
        {
            public string IsoCode;
            public string RescueNumber;
            public List<LocationPoint> Points;
            public double MinLat, MinLong, MaxLat, MaxLong;
        }
    }
}
