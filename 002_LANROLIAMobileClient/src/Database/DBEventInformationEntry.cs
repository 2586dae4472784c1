/*
 * Maps one stored event area and fills it from the server's AreaProxy. FromDto copies the fields,
 * joins list values with ';', resets the cached polygon and derives the bounding-box columns from
 * the parsed points. AreaPolygonPoints parses the polygon text on first read, and the ';'-joined
 * columns are turned back into arrays by SMSPhoneNumbersList and AdditionalAssignedModulesList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using LANROLIA.Common.Framework.AEDDB;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.MobileClient.Database
{
    [TableAttribute("EventInformation")]
    public class DBEventInformationEntry
    {
        /// <summary>
        /// Polygon text is lat,long pairs joined by ';', e.g. "47.1,8.2;47.3,8.5" gives two points.
        /// </summary>
        private readonly char[] m_pointSeparator = new char[] { ';' };
        private readonly char[] m_coordinateSeparators = new char[] { ',' };
        
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int ServerId { get; set; }
        public string EventName { get; set; }
        public string PhoneNumber { get; set; }
        public bool DoNotSendSMS { get; set; }

        public DateTime StarTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Bounding box of the polygon points, set by FromDto and used by the SQL pre-filter when
        /// looking for the area at a position.
        /// </summary>
        public double MinLat { get; set; }
        public double MinLong { get; set; }
        public double MaxLat { get; set; }
        public double MaxLong { get; set; }

        /// <summary>
        /// Raw polygon text as received; AreaPolygonPoints holds the parsed form.
        /// </summary>
        public string AreadPolygon { get; set; }

        public AreaType AreaType { get; set; }

        public string SMSPhoneNumbers { get; set; }

        public string AdditionalAssignedModules { get; set; }

        /// <summary>
        /// Parsed lazily from AreadPolygon and cached. Only FromDto clears the cache when it sets
        /// AreadPolygon; setting AreadPolygon directly keeps the old points.
        /// </summary>
        private List<LocationPoint> m_areaPolygonPoints = null;

        [Ignore]
        public List<LocationPoint> AreaPolygonPoints
        {
            get
            {
                // After a parse error the cache holds an empty list, as for an empty polygon.
                if (m_areaPolygonPoints != null) return m_areaPolygonPoints;

                ParseAreaPolygon();
                return m_areaPolygonPoints;
            }
        }



        /// <summary>
        /// Null when the column is null or empty, otherwise the numbers split on ';'; a trailing
        /// ';' yields an empty last element.
        /// </summary>
        [Ignore]
        public string[] SMSPhoneNumbersList
        {
            get
            {
                if (string.IsNullOrEmpty(SMSPhoneNumbers))
                    return null;
                return SMSPhoneNumbers.Split(new char[] { ';' });
            }
        }
        
        /// <summary>
        /// Null for a null or empty column. Each ';'-separated piece is parsed as an enum name or
        /// number, and one that fails becomes None, so "FirstAiderOnly;bogus" gives
        /// [FirstAiderOnly, None] with the same length as the input.
        /// </summary>
        public AreaAdditionalModuleType[] AdditionalAssignedModulesList
        {
            get
            {
                if (string.IsNullOrEmpty(AdditionalAssignedModules))
                    return null;

                return AdditionalAssignedModules.Split(new char[] {';'}).Select(e =>
                    {
                        // TryParse overwrites this initial value whether it succeeds or not.
                        AreaAdditionalModuleType result = AreaAdditionalModuleType.FirstAiderOnly;
                        if (Enum.TryParse<AreaAdditionalModuleType>(e, out result))
                        {
                            return result;
                        }

                        return AreaAdditionalModuleType.None;
                    }).ToArray();
            }
        }

        protected ILogger ClassLog { get; private set; } = Log.ForContext<DBEventInformationEntry>();

        /// <summary>
        /// Null input, or an area without Type or marked as an organisation unit, returns early and
        /// leaves every field as it was.
        /// </summary>
        public void FromDto(AreaProxy area)
        {
            if (area == null)
            {
                return;
            }

            if (!area.Type.HasValue || area.IsOrganisationUnit)
            {
                ClassLog.Error("Area {Area} seams to be an organisation unit instead of an area and is not meant to be stored in the database. IsOrgUnit={IsOrgUnit}",
                    area.AreaName, area.IsOrganisationUnit);
                return;
            }

            ServerId = area.Id;
            EventName = area.AreaName;
            StarTime = area.TimeStart;
            EndTime = area.TimeEnd;

            AreadPolygon = area.Polygon;
            m_areaPolygonPoints = null;
            PhoneNumber = area.PhoneNumber;
            DoNotSendSMS = area.DoNotSendSMS;
            AreaType = area.Type.Value;
            // A null list keeps the previous SMSPhoneNumbers value instead of clearing it; the
            // modules column below is handled the same way.
            if (area.SMSPhoneNumbers != null)
            {
                SMSPhoneNumbers = string.Join(";", area.SMSPhoneNumbers);
            }
            if(area.AdditionalAssignedModules != null)
            {
                AdditionalAssignedModules = string.Join(";", area.AdditionalAssignedModules);
            }
            
            // Start outside every valid latitude and longitude so the first point replaces all
            // four bounds. With no points they stay inverted (MinLat 1000 above MaxLat -1000),
            // which no position can satisfy. For "47.1,8.2;47.3,8.5" they end as MinLat 47.1,
            // MaxLat 47.3, MinLong 8.2, MaxLong 8.5.
            MinLat = 1000;
            MinLong = 1000;
            MaxLat = -1000;
            MaxLong = -1000;

            // AreaPolygonPoints is parsed from the AreadPolygon just set, the cache was reset above.
            foreach (var polygonPoint in this.AreaPolygonPoints)
            {
                MinLat = Math.Min(MinLat, polygonPoint.Latitude);
                MinLong = Math.Min(MinLong, polygonPoint.Longitude);
                MaxLat = Math.Max(MaxLat, polygonPoint.Latitude);
                MaxLong = Math.Max(MaxLong, polygonPoint.Longitude);
            }
        }

        /// <summary>
        /// Always leaves a list, never null, in the cache: it is empty for a null or empty polygon.
        /// Empty pieces from ";;" or a trailing ';' are skipped, and a piece without exactly one
        /// comma is logged and skipped, e.g. "47.1,8.2;47.3" gives one point.
        /// </summary>
        private void ParseAreaPolygon()
        {
            m_areaPolygonPoints = new List<LocationPoint>();
            if(string.IsNullOrEmpty(AreadPolygon))
                return;

            try
            {
                var pointList = AreadPolygon.Split(m_pointSeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach (var pointStr in pointList)
                {
                    var coords = pointStr.Split(m_coordinateSeparators);
                    if (coords.Length != 2)
                    {
                        ClassLog.Error("Received area point has wrong coordination format");
                        continue;
                    }

                    var newPoint = new LocationPoint();
                    // Invariant culture makes '.' the decimal separator whatever the device locale
                    // is.
                    newPoint.Latitude = double.Parse(coords[0], System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture);
                    newPoint.Longitude = double.Parse(coords[1], System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture);
                    newPoint.IsValid = true;

                    m_areaPolygonPoints.Add(newPoint);
                }
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Error parsing AreaPolygon '{AreaPolygon}'", AreadPolygon);
                // Any number that fails to parse discards the whole polygon, not just the bad
                // point: the area is kept without points, so no position lies inside it.
                m_areaPolygonPoints = new List<LocationPoint>();
            }
        }
    }
}
