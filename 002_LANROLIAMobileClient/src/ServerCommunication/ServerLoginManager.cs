/*
 * Starts and stops server login and connection checks in response to configuration and network
 * events. The constructor subscribes to configuration changes and to network state changes, and
 * the handlers send each change to either RestartLoginOrConnectionChecking or
 * StopLoginOrConnectionChecking. AutoLogin runs a background retry loop. The loop's cancellation
 * token source doubles as its "running" flag and is cleared by the loop itself.
 * CheckServerConnection runs one background query and, when the server gives no answer, sets
 * LoginState to eLoggingIn and hands over to AutoLogin.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.TelephonyManagement;
using Serilog;
using static LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.MobileClient.ServerCommunication
{
    public class ServerLoginManager
    {
        private readonly ServerCommunicationManager m_communicationManager;
        protected ILogger ClassLog { get; } = Log.ForContext<ServerLoginManager>();
        private const int c_foregroundLoginRetryInterval = 5000; // ms, retry 5s if foreground attempt failed
        /// <summary>
        /// Non-null exactly while an auto-login loop is running. It is set in AutoLogin, disposed
        /// and nulled by the loop's task, and cancelled by StopLoginOrConnectionChecking.
        /// </summary>
        private CancellationTokenSource m_loginCancellationTokenSource;
        /// <summary>
        /// Blocks overlapping connection checks. It is cleared at the very end of the check task,
        /// after any AutoLogin it started.
        /// </summary>
        private bool _checkPending;


        /// <summary>
        /// Nothing runs until the configuration or the network state raises PropertyChanged.
        /// </summary>
        public ServerLoginManager(ServerCommunicationManager communicationManager)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            m_communicationManager = communicationManager;
            m_loginCancellationTokenSource = null;
            configMgr.PropertyChanged += OnConfigurationChanged;
             TelephonyControl.Instance.NetworkState.PropertyChanged += OnNetworkStateChanged;
        }

        /// <summary>
        /// Succeeds only if both the server login and the account info request succeed. A null info
        /// counts as failure and leaves the stored user info unchanged.
        /// </summary>
        public async Task<bool> Login()
        {
            if (!await m_communicationManager.Login())
                return false;
            var userInfo = await m_communicationManager.AccountService.Info();
            if (userInfo == null)
                return false;
            // Valid login, update user info
            m_communicationManager.UpdateUserInfo(userInfo);
            return true;
            
        }

        public void AutoLogin()
        {
            // A second call while the loop runs is ignored rather than starting a parallel loop.
            if (m_loginCancellationTokenSource != null)
            {
                ClassLog.Information("auto login already processing");
                return;
            }
            if (!TelephonyControl.Instance.NetworkState.HasDataConnection)
            {
                ClassLog.Information("auto login not possible at the moment. No data connection present");
                return;
            }
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            m_loginCancellationTokenSource = new CancellationTokenSource();
            ClassLog.Debug("AutoLogin: Starting login process");
            // StartNew with an async lambda is not awaited here, so all exceptions must be caught
            // inside the lambda.
            Task.Factory.StartNew(async () => 
            {
                try
                {
                    // If the stored user info is invalid on entry, the loop body never runs and
                    // the source is released at once. If retries keep failing, attempts start at
                    // about 0 s, 5 s, 10 s and so on.
                    while (!m_loginCancellationTokenSource.IsCancellationRequested && configMgr.UserInfo.IsValid)
                    {
                        ClassLog.Debug("Auto login: Try to login");
                        if (await m_communicationManager.LoginAndUpdateUserInfo())
                        {
                            ClassLog.Debug("Auto login: login succeeded");
                            break;
                        }
                        else
                        {
                            ClassLog.Debug("Auto login: login failed->wait a while and retry");
                            // Cancellation during this wait throws TaskCanceledException, which
                            // ends the loop without another attempt.
                            await Task.Delay(c_foregroundLoginRetryInterval, m_loginCancellationTokenSource.Token);
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    ClassLog.Debug("autologin received cancel event");
                }
                catch (Exception e)
                {
                    ClassLog.Fatal(e, "Exception during auto login");
                }
                // Clearing the field allows the next AutoLogin call to start a loop. The catch in
                // StopLoginOrConnectionChecking covers a Cancel that arrives just after this
                // Dispose.
                m_loginCancellationTokenSource.Dispose();
                m_loginCancellationTokenSource = null;
            });
        }

        /// <summary>
        /// Does nothing unless the state is eLoggedIn, a data connection exists, and no other check
        /// is pending.
        /// </summary>
        private void CheckServerConnection()
        {
            if (_checkPending)
            {
                ClassLog.Information("Checking server connection already processing");
                return;
            }
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            if (configMgr.LoginState != ELoginState.eLoggedIn)
            {
                ClassLog.Error("Checking server connection is not possible in not logged in state");
                return;
            }
            if (!TelephonyControl.Instance.NetworkState.HasDataConnection)
            {
                ClassLog.Information("check connection not possible at the moment. No data connection present");
                return;
            }
            ClassLog.Debug("CheckServerConnection: check");
            // Set before the task starts, so a call in quick succession finds the check pending.
            _checkPending = true;
            Task.Factory.StartNew(async () => 
            {
                try
                {
                    ClassLog.Debug("Checking connection to server");
                    // A null result is taken to mean that the server session is gone.
                    var minClientVersion = await m_communicationManager.AccountService.GetMinimumClientVersion();
                    if (minClientVersion != null)
                    {
                        ClassLog.Debug("Checking connection: Connection still present");
                        
                        // Version compares each part as a number, so 1.2.0 is less than 1.10.0 and
                        // the notification is shown. A malformed version string throws and is
                        // logged by the catch below.
                        var curVersion = Version.Parse(AppControl.AppControl.Instance.GetApplicationInfo().Version);
                        var minVersion = Version.Parse(minClientVersion.MinimumClientVersion);
                        if (curVersion < minVersion)
                        {
                            CrossNotifications.Notification().ShowCurrentVersionOutOfDate(curVersion, minVersion);
                        }
                    }
                    else 
                    {
                        ClassLog.Debug("Checking connection: Connection lost");
                        // Login lost; try to login again
                        if (TelephonyControl.Instance.NetworkState.HasDataConnection)
                            configMgr.LoginState = ELoginState.eLoggingIn;
                    }
                }
                catch (Exception e)
                {
                    ClassLog.Fatal(e, "Exception during connection check");
                }
                // The LoginState handler below reacts only to eLoggedOut and eLoggedIn, so this
                // call is what starts the relogin.
                if (configMgr.LoginState == ELoginState.eLoggingIn)
                    AutoLogin();
                _checkPending = false;
            });
        }

        private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            // Wait for foreground entering if the application started in background state
            if (e.PropertyName == nameof(ConfigurationManager.ConfigurationManager.ApplicationIsInForeground))
            {
                // Coming to the foreground resumes work. Going to the background stops it, except
                // while a modal page is shown.
                if (ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground)
                {
                    // Login if not already do
                    RestartLoginOrConnectionChecking();
                }
                else if (!AppControl.AppControl.Instance.ModalPageIsDisplayed)
                {
                    // Stop server communication if app goes into backgrund and no dialog is displayed
                    StopLoginOrConnectionChecking();
                }
           } 
            else if (e.PropertyName == "LoginState")
            {
                var config = ConfigurationManager.ConfigurationManager.Instance;
                // eLoggingIn and any other state are ignored here.
                if (config.LoginState == ELoginState.eLoggedOut)
                    StopLoginOrConnectionChecking();
                else if (config.LoginState == ELoginState.eLoggedIn)
                    CheckServerConnection();
            }
        }

        private void OnNetworkStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other network properties are ignored.
            if (e.PropertyName == nameof(NetworkState.HasDataConnection))
            {
                if (TelephonyControl.Instance.NetworkState.HasDataConnection)
                    RestartLoginOrConnectionChecking();
                else
                    StopLoginOrConnectionChecking();
            }
        }
        /// <summary>
        /// A logged-out state does nothing. eLoggedIn runs a connection check, and any other state
        /// starts auto login. Repeated calls are absorbed by the guards in both callees.
        /// </summary>
        private void RestartLoginOrConnectionChecking()
        {
            var config = ConfigurationManager.ConfigurationManager.Instance;
            if (config.LoginState == ELoginState.eLoggedOut)
                return;
 
            if (config.LoginState != ELoginState.eLoggedIn)
            {
                ClassLog.Information("RestartLoginOrConnectionChecking: Starting autologin");
                AutoLogin();               
            }
            else
            {
                ClassLog.Information("RestartLoginOrConnectionChecking: Starting check server connection");
                CheckServerConnection();
            }
        }

        /// <summary>
        /// Cancels only the auto-login loop. A connection check already running is not stopped and
        /// runs to the end.
        /// </summary>
        private void StopLoginOrConnectionChecking()
        {
            ClassLog.Information("StopLoginOrConnectionChecking, autologinPending={Autologin}", m_loginCancellationTokenSource != null);
            try
            {
                // The loop then stops at its next condition test, or at once if it is waiting in
                // Task.Delay.
                m_loginCancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The login loop has just ended and disposed its source: nothing is left to cancel.
            }
        }

    }
}
