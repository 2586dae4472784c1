using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.LocationManagement;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// This device's user as a first aider: the alarm site he is asked to go to, how he travels
    /// and which tools he carries.
    /// </summary>
    public class FirstAiderInfo : INotifyPropertyChanged
    {
        private bool m_testAlarm;
        private bool m_helpByFeet = true;
        private bool m_lanroliaAvailable;
        private bool m_emergencyBoxAvailable;
        private bool m_o2Available;
        private string m_siteAddress;
        private double m_siteDistance;
        private string m_siteMessage;

        public FirstAiderInfo()
        {
            SiteLocation.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == LocationPoint.IsValidPropertyName)
                {
                    CalculateSiteDistance();
                }
            };
        }

        public bool TestAlarm
        {
            get { return m_testAlarm; }
            set { SetField(ref m_testAlarm, value); }
        }

        /// <summary>
        /// True when the first aider walks to the site, false when he drives.
        /// </summary>
        public bool HelpByFeet
        {
            get { return m_helpByFeet; }
            set { SetField(ref m_helpByFeet, value); }
        }

        public bool LANROLIAAvailable
        {
            get { return m_lanroliaAvailable; }
            set { SetField(ref m_lanroliaAvailable, value); }
        }

        public bool EmergencyBoxAvailable
        {
            get { return m_emergencyBoxAvailable; }
            set { SetField(ref m_emergencyBoxAvailable, value); }
        }

        public bool O2Available
        {
            get { return m_o2Available; }
            set { SetField(ref m_o2Available, value); }
        }

        /// <summary>
        /// The alarm site; the object stays the same, its values change.
        /// </summary>
        public LocationPoint SiteLocation { get; } = new LocationPoint();

        public string SiteAddress
        {
            get { return m_siteAddress; }
            set { SetField(ref m_siteAddress, value); }
        }

        /// <summary>
        /// Metres from the current position to the site; 0 while either is unknown.
        /// </summary>
        public double SiteDistance
        {
            get { return m_siteDistance; }
            private set { SetField(ref m_siteDistance, value); }
        }

        public string SiteMessage
        {
            get { return m_siteMessage; }
            set { SetField(ref m_siteMessage, value); }
        }

        public void CalculateSiteDistance()
        {
            var current = LocationProvider.Instance.CurrentPosition.Location;
            if (!current.IsValid || !SiteLocation.IsValid)
            {
                SiteDistance = 0;
                return;
            }
            SiteDistance = LocationUtils.CalculateDistance(current.Latitude, current.Longitude,
                SiteLocation.Latitude, SiteLocation.Longitude) * 1000;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
