/*
 * Holds four connectivity flags (cellular, data, Wi-Fi, roaming) and raises PropertyChanged only
 * when a flag's value actually changes. Assign copies another instance's flags through the public
 * setters. Listeners therefore get one notification for each flag that differs, in the order
 * cellular, data, Wi-Fi, roaming, and none for equal values. The public name constants are the
 * exact strings sent in each event, so handlers can match on them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LANROLIA.MobileClient.Annotations;

namespace LANROLIA.MobileClient.TelephonyManagement
{
    public class NetworkState: INotifyPropertyChanged
    {
        private bool m_hasCellularConnection = false;

        public const string HasCellularConnectionPropertyName = "HasCellularConnection";

        private bool m_hasDataConnection = false;

        public const string HasDataConnectionPropertyName = "HasDataConnection";

        private bool m_isWifiConnection = false;

        public const string IsWifiConnectionPropertyName = "IsWifiConnection";

        private bool m_roaming = false;

        public const string RoamingPropertyName = "Roaming";

        /// <summary>
        /// Throws NullReferenceException when state is null, before any flag is copied; copying
        /// onto itself raises nothing because every value is already equal.
        /// </summary>
        public void Assign(NetworkState state)
        {
            HasCellularConnection = state.HasCellularConnection;
            HasDataConnection = state.HasDataConnection;
            IsWifiConnection = state.IsWifiConnection;
            Roaming = state.Roaming;
        }


        #region Properties
        public bool HasCellularConnection
        {
            get { return m_hasCellularConnection; }
            set
            {
                // Equality guard: setting true twice raises a single event, so listeners see only
                // real transitions.
                if (m_hasCellularConnection == value)
                {
                    return;
                }

                m_hasCellularConnection = value;

                // The name is passed explicitly, so the CallerMemberName default is not relied on
                // here.
                OnPropertyChanged(HasCellularConnectionPropertyName);
            }
        }

        public bool HasDataConnection
        {
            get { return m_hasDataConnection; }
            set
            {
                if (m_hasDataConnection == value)
                {
                    return;
                }

                m_hasDataConnection = value;

                OnPropertyChanged(HasDataConnectionPropertyName);
            }
        }

        public bool IsWifiConnection
        {
            get { return m_isWifiConnection; }
            set
            {
                if (m_isWifiConnection == value)
                {
                    return;
                }

                m_isWifiConnection = value;

                OnPropertyChanged(IsWifiConnectionPropertyName);
            }
        }

        public bool Roaming
        {
            get { return m_roaming; }
            set
            {
                if (m_roaming == value)
                {
                    return;
                }

                m_roaming = value;

                OnPropertyChanged(RoamingPropertyName);
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
