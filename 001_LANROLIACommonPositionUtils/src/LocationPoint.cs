/*
 * Holds one geographic position (latitude, longitude, altitude, two accuracy values and a validity
 * flag) and raises PropertyChanged for each value that actually changes, so bound views can follow
 * it. Latitude and longitude also feed read-only text forms, in decimal and in
 * degrees-minutes-seconds, and those names are raised together with their source property. Clear
 * and CopyFrom go through the same setters, so they notify as well.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LANROLIA.Common.PositionUtils
{
    public class LocationPoint : INotifyPropertyChanged
    {
        private bool m_isValid;
        /// <summary>
        /// These constants are the exact names passed in PropertyChangedEventArgs, so listeners can
        /// compare against them instead of repeating literals.
        /// </summary>
        public const string IsValidPropertyName = "IsValid";
        private double m_latitude;
        public const string LatitudePropertyName = "Latitude";
        public const string LatitudeDisplayPropertyName = "LatitudeDisplay";
        public const string LatitudeDMSDisplayPropertyName = "LatitudeDMSDisplay";
        private double m_longitude;
        public const string LongitudePropertyName = "Longitude";
        public const string LongitudeDisplayPropertyName = "LongitudeDisplay";
        public const string LongitudeDMSDisplayPropertyName = "LongitudeDMSDisplay";
        private double m_altitude;
        public const string AltitudePropertyName = "Altitude";
        private double m_accuracy;
        public const string AccuracyPropertyName = "Accuracy";
        private double m_altitudeAccuracy;
        public const string AltitudeAccuracyPropertyName = "AltitudeAccuracy";
        /// <summary>
        /// IsValid is reset first, so listeners reacting to the coordinate events already see the
        /// point as invalid. Only values that were not already zero raise events.
        /// </summary>
        public void Clear() {
            IsValid = false;
            Latitude = 0.0;
            Longitude = 0.0;
            Altitude = 0.0;
            Accuracy = 0.0;
            AltitudeAccuracy = 0.0;
        }
        /// <summary>
        /// A null source acts as Clear. Otherwise IsValid is forced false while the coordinates
        /// change and is set to the source's flag only at the end, so a listener never sees a
        /// half-copied point marked valid.
        /// </summary>
        public void CopyFrom(LocationPoint pt) {
            if (pt == null) {
                Clear();
                return;
            }
            IsValid = false;
            Latitude = pt.Latitude;
            Longitude = pt.Longitude;
            Altitude = pt.Altitude;
            Accuracy = pt.Accuracy;
            AltitudeAccuracy = pt.AltitudeAccuracy;
            IsValid = pt.IsValid;
        }
        public bool IsValid {
            get { 
                return m_isValid;
            }
            set
            {
                if (m_isValid == value)
                {
                    return;
                }
                m_isValid = value;
                OnPropertyChanged(IsValidPropertyName);
            }
        }
        public double Latitude {
            get { 
                return m_latitude;
            }
            set
            {
                // An assignment equal to the stored value is dropped without events. Because NaN
                // never equals itself, assigning NaN raises the events on every set. Because 0.0
                // equals -0.0, assigning -0.0 over 0.0 is ignored and the stored sign stays.
                if (m_latitude == value)
                {
                    return;
                }
                m_latitude = value;
                OnPropertyChanged(LatitudePropertyName);
                // Both display strings are computed from Latitude, so their names are raised too,
                // letting bound text refresh.
                OnPropertyChanged(LatitudeDisplayPropertyName);
                OnPropertyChanged(LatitudeDMSDisplayPropertyName);
            }
        }
        public string LatitudeDisplay {
            get {
                // Unlike the DMS form, this uses the current culture, so the decimal separator can
                // vary. It shows eight decimals: 12.5 gives "La: 12.50000000" under a culture that
                // uses a point.
                return string.Format("La: {0:0.00000000}", Latitude);
            }
        }
        public string LatitudeDMSDisplay {
            get
            {
                // The value in seconds, rounded to the shown thousandths first, so that a carry reaches
                // minutes and degrees. Worked example: -33.5 gives "S:33° 30' 0.000''" (33.5 × 3600 =
                // 120600 seconds: 120600 / 60 = 2010, which is 30 mod 60; 120600 is 0 mod 60). Zero and
                // negative zero both give "N". Invariant culture keeps the decimal point fixed.
                double l_value = Math.Round(Math.Abs(Latitude) * 3600.0, 3);
                return string.Format(CultureInfo.InvariantCulture, "{0}:{1}° {2:0}' {3:0.000}''", (Latitude < 0.0) ? "S" : "N",
                    (int)(l_value / 3600.0), (int)(l_value / 60.0) % 60, l_value % 60.0);
            }
        }
        public double Longitude {
            get { 
                return m_longitude;
            }
            set
            {
                if (m_longitude == value)
                {
                    return;
                }
                m_longitude = value;
                OnPropertyChanged(LongitudePropertyName);
                OnPropertyChanged(LongitudeDisplayPropertyName);
                OnPropertyChanged(LongitudeDMSDisplayPropertyName);
            }
        }
        public string LongitudeDisplay {
            get {
                return string.Format("Lo: {0:0.00000000}", Longitude);
            }
        }
        public string LongitudeDMSDisplay {
            get
            {
                // Same steps as LatitudeDMSDisplay, with W for negative and E otherwise. Carry
                // example: 0.99999999 gives 3599.999964 seconds, which rounds to 3600.000, so the
                // text is "E:1° 0' 0.000''" and not 60 seconds.
                double l_value = Math.Round(Math.Abs(Longitude) * 3600.0, 3);
                return string.Format(CultureInfo.InvariantCulture, "{0}:{1}° {2:0}' {3:0.000}''", (Longitude < 0.0) ? "W" : "E",
                    (int)(l_value / 3600.0), (int)(l_value / 60.0) % 60, l_value % 60.0);
            }
        }
        public double Altitude {
            get { 
                return m_altitude;
            }
            set
            {
                if (m_altitude == value)
                {
                    return;
                }
                m_altitude = value;
                OnPropertyChanged(AltitudePropertyName);
            }
        }
        public double Accuracy {
            get { 
                return m_accuracy;
            }
            set
            {
                if (m_accuracy == value)
                {
                    return;
                }
                m_accuracy = value;
                OnPropertyChanged(AccuracyPropertyName);
            }
        }
        public double AltitudeAccuracy {
            get { 
                return m_altitudeAccuracy;
            }
            set
            {
                if (m_altitudeAccuracy == value)
                {
                    return;
                }
                m_altitudeAccuracy = value;
                OnPropertyChanged(AltitudeAccuracyPropertyName);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional invoke does nothing. Handlers run synchronously
        /// inside the setter that changed the value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
