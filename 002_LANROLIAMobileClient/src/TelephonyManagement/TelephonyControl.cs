/*
 * Gives the app one shared entry point for telephony: checking and requesting phone and SMS
 * permissions, placing and ending calls, and sending SMS. The actual work goes to a platform
 * implementation resolved through the dependency service, while this class keeps the call state,
 * cellular country code and rescue number and raises PropertyChanged only when one of them
 * actually changes. Startup initializes the platform implementation only if permissions are
 * already granted; it never asks the user for them.
 */
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Helpers;
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace LANROLIA.MobileClient.TelephonyManagement
{
    public class TelephonyControl : INotifyPropertyChanged
    {
        private static TelephonyControl s_instance;
        public static TelephonyControl Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new TelephonyControl();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Phone permission is always required; SMS permission is also checked only when the
        /// platform registers an IPermissionSMSSend service. Any exception counts as not granted.
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            try
            {
                var phonePermission = await Xamarin.Essentials.Permissions.CheckStatusAsync<Phone>() == PermissionStatus.Granted;
                var smsPermission = DependencyService.Get<IPermissionSMSSend>();
                if (smsPermission != null)
                    phonePermission = phonePermission && await smsPermission.CheckStatusAsync() == PermissionStatus.Granted;

                return phonePermission;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Prompts only when the check fails, and returns false without prompting if no main page
        /// exists yet. Both prompts are shown even after a phone denial. Because
        /// AskForSMSPermissions returns false when no SMS service is registered, such a platform
        /// ends up false once prompting was needed, even if the phone permission is then granted.
        /// </summary>
        public async Task<bool> EnsurePermissions()
        {
            var granted = true;
            try
            {
                if (!await CheckPermissions())
                {
                    if (Application.Current.MainPage == null)
                        return false;

                    var phonePermission = await AskForPhonePermissions();
                    granted = phonePermission;

                    var smsPermission = await AskForSMSPermissions();
                    granted = phonePermission && smsPermission;
                }
            }
            catch (Exception ex)
            {
                ClassLog.Error(ex, "Failed to request phone permission");
                granted = false;
            }

            return granted;
        }

        private static async Task<bool> AskForPhonePermissions()
        {
            return (await RequestAsync<Phone>() == PermissionStatus.Granted);
        }

        private static async Task<bool> AskForSMSPermissions()
        {
            var smsResult = false;
            var smsPermission = DependencyService.Get<IPermissionSMSSend>();
            if (smsPermission != null)
                smsResult = await smsPermission.RequestAsync() == PermissionStatus.Granted;

            return smsResult;
        }

        /// <summary>
        /// Resolved on first use and cached; it can be null when no platform implementation is
        /// registered, which several members below check for.
        /// </summary>
        public ITelephonyControlImpl TelephonyControlImpl
        {
            get
            {
                if (m_telControlImpl == null)
                {
                    m_telControlImpl = Xamarin.Forms.DependencyService.Get<ITelephonyControlImpl>();
                }
                return m_telControlImpl;
            }
        }

        public void Startup()
        {
            try
            {
                ClassLog.Debug("TelephonyControl: Starting up");
                // Blocks on the asynchronous check; a failed check stops startup without
                // initializing the implementation.
                var permissionsGranted = CheckPermissions().Result;
                if(permissionsGranted == false)
                {
                    ClassLog.Error("TelephonyControl: Phone permissions not granted. Telephony manager will not be started");
                    return;
                }
                TelephonyControlImpl.Initialize();
            }
            catch(Exception e)
            {
                ClassLog.Error(e, "TelephonyControl: Exception during startup");
            }
        }

        public enum ECallState
        {
            Idle,
            Ringing,
            OffHook
        }

        public void CallNumber(string phoneNumber)
        {
            if (TelephonyControlImpl == null)
            {
                ClassLog.Fatal("CallNumber: No telephony implementation given");
                return;
            }
            ClassLog.Information("Calling phone number '{PhoneNumber}'", phoneNumber);
            TelephonyControlImpl.Call(phoneNumber);
        }

        /// <summary>
        /// False when no implementation is registered, so callers can test support without a null
        /// check of their own.
        /// </summary>
        public bool IsTelephonyCallStateSupported
        {
            get
            {
                if (TelephonyControlImpl == null)
                    return false;
                return TelephonyControlImpl.IsCallStatusFunctionSupported;
            }
        }

        public bool IsEndCallSupported
        {
            get
            {
                if (TelephonyControlImpl == null)
                    return false;
                return TelephonyControlImpl.IsEndCallFunctionSupported;
            }
        }

        /// <summary>
        /// Returns true once the end-call request has been passed to the implementation; the
        /// earlier support check already returns false when no implementation exists.
        /// </summary>
        public bool EndCall()
        {
            if (IsEndCallSupported == false)
                return false;

            if (TelephonyControlImpl == null)
            {
                ClassLog.Fatal("IsEndCallSupported: No telephony implementation given");
                return false;
            }
            ClassLog.Information("Terminate phone call");
            TelephonyControlImpl.EndCall();

            return true;
        }

        /// <summary>
        /// The setter ignores equal values, so listeners are notified only on real transitions; the
        /// same holds for the two string properties below.
        /// </summary>
        public ECallState CallState
        {
            get
            {
                return m_callState;
            }
            set
            {
                if (m_callState == value)
                    return;

                m_callState = value;
                OnPropertyChanged(CallStatePropertyName);
            }
        }

        private ECallState m_callState;
        public const string CallStatePropertyName = "CallState";

        public string CellularISOCountryCode
        {
            get { return m_cellularISOCountryCode; }

            set
            {
                if (m_cellularISOCountryCode == value)
                    return;

                m_cellularISOCountryCode = value;
                OnPropertyChanged(CellularISOCountryCodePropertyName);
            }
        }
        private string m_cellularISOCountryCode;
        public const string CellularISOCountryCodePropertyName = "CellularISOCountryCode";

        public string CellularRescueNumber
        {
            get { return _cellularRescueNumber; }
            set
            {
                if (_cellularRescueNumber == value)
                    return;

                _cellularRescueNumber = value;
                OnPropertyChanged(CellularRescueNumberPropertyName);
            }
        }
        private string _cellularRescueNumber;
        public const string CellularRescueNumberPropertyName = "CellularRescueNumber";

        /// <summary>
        /// Created once in the constructor; ServerCommunicationManager.Login reads its
        /// data-connection flag before contacting the server.
        /// </summary>
        public NetworkState NetworkState { get; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// Unlike CallNumber, this and the SMS methods below access the implementation directly and
        /// so require one to be registered.
        /// </summary>
        public bool CanSendSmsInBackground
        {
            get { return TelephonyControlImpl.CanSendSmsInBackground; }
        }

        public void SendSms(string recipient, string message)
        {
            TelephonyControlImpl.SendSms(recipient, message);
        }

        public void SendSmsInBackground(string recipient, string message)
        {
            TelephonyControlImpl.SendSmsInBackground(recipient, message);
        }

        protected Serilog.ILogger ClassLog { get; } = Serilog.Log.ForContext<TelephonyControl>();

        private ITelephonyControlImpl m_telControlImpl;

        private TelephonyControl()
        {
            NetworkState = new NetworkState();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with the property-name constants above, so listeners can compare against them.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            ClassLog.Debug("Property {PropertyName} changed", propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
