/*
 * Keeps one shared HTTP client for the app's server and hands out lazily built typed service
 * proxies bound to it, so every service call goes through the same base address, timeout and
 * authorization state. Startup creates the client, listens for configuration changes and, if the
 * user was last logged in with login-at-startup on, starts an automatic login. Login and logout
 * move the global login state and add or remove the alarm-region subscription for the cellular
 * country. The static overloads take a settings object and build their own client, so they can run
 * without the singleton's state. A change of server address logs out, discards every cached proxy
 * and builds a new client.
 */
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.TelephonyManagement;
using Serilog;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.ServerCommunication
{
    public class ServerCommunicationManager
    {
        /// <summary>
        /// Only the release address is used in the shown code, as the fallback when no server
        /// address is configured.
        /// </summary>
        internal const string c_releaseServerBaseAddress = "https://release.server.example/";
        internal const string c_testServerBaseAddress = "https://test.server.example:64984/";
        internal const string c_debugServerBaseAddress = "https://debug.server.example:44325/";

        /// <summary>
        /// Appended to the cellular country code before uppercasing to form the region name sent to
        /// the server, so a non-empty value yields region names such as "AT-T" for "at" and "-t".
        /// </summary>
        public static string RegionPostfix = System.String.Empty;

        /// <summary>
        /// Limit in bytes for buffered response content, applied to every client built here.
        /// </summary>
        private const int c_maxResponseBufferSize = 256000;
        /// <summary>
        /// Seconds; used when a client is built with useFromService true, as the static region
        /// helpers do.
        /// </summary>
        private const int c_httpTimeout = 60;
        /// <summary>
        /// Seconds; used for the shared client, which is always set up with useFromService false.
        /// </summary>
        private const int c_httpServiceTimeout = 10;

        /// <summary>
        /// Set inside the lock in Login and cleared in its finally block, so a second Login
        /// arriving while the first awaits the server returns at once.
        /// </summary>
        private bool m_loginPending = false;

        /// <summary>
        /// Lazily created without locking; the constructor also builds the login manager with a
        /// reference back to this instance.
        /// </summary>
        private static ServerCommunicationManager s_instance;
        public static ServerCommunicationManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ServerCommunicationManager();
                }
                return s_instance;
            }
        }

        private ServerCommunicationManager()
        {
            m_loginManager = new ServerLoginManager(this);
        }

        /// <summary>
        /// Set only after auto-login is started, so Startup can run again while the user is logged
        /// out (for example from NotificationTokenChanged) and each run rechecks the login
        /// settings.
        /// </summary>
        private bool m_startedUpInFullMode = false;

        public void Startup()
        {
            try
            {
                if (m_startedUpInFullMode)
                {
                    ClassLog.Debug("ServerCommunicationManager: Already started up");
                    return;
                }

                ClassLog.Debug("ServerCommunicationManager: Starting up");

                // Removed first, so a repeated startup (while not logged in) subscribes only once.
                ConfigurationManager.ConfigurationManager.Instance.PropertyChanged -= OnConfigurationChanged;
                ConfigurationManager.ConfigurationManager.Instance.PropertyChanged += OnConfigurationChanged;

                // Keeps an existing client and only builds one when none exists yet, so repeated
                // startups reuse the same client.
                m_client = InitializeCommunicationClient(m_client);
                Serilog.Log.Information("ServerCommunicationManager: current firebase token is " + Instance.Token);

                var configMgr = ConfigurationManager.ConfigurationManager.Instance;
                // Auto-login needs both the remembered login and the login-at-startup setting;
                // otherwise the state is forced to logged out and full startup is not marked done.
                if (!configMgr.LastTimeUserWasLoggedIn || !ConfigurationManager.ConfigurationManager.Instance.LoginAtStartup)
                {
                    configMgr.LoginState = ConfigurationManager.ConfigurationManager.ELoginState.eLoggedOut;
                    return;
                }

                // The logging-in state is set before AutoLogin so IsAlarmRegistrationNeeded
                // already sees a login in progress.
                configMgr.LoginState = ConfigurationManager.ConfigurationManager.ELoginState.eLoggingIn;
                m_loginManager.AutoLogin();
                m_startedUpInFullMode = true;
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "ServerCommunicationManager: Exception during startup");
            }
        }

        /// <summary>
        /// Resolved from the platform's dependency service on first use and cached; Token reads
        /// through it.
        /// </summary>
        protected INotificationService NotificationService
        {
            get
            {
                if (m_notificationService == null)
                {
                    m_notificationService = DependencyService.Get<INotificationService>();
                }
                return m_notificationService;
            }
        }

        /// <summary>
        /// Only a change of ServerBaseAddress matters here; the new client picks up the new address
        /// from configuration in SetCommunicationParameters.
        /// </summary>
        private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ServerBaseAddress")
            {
                ClassLog.Information("Server base address changed-->Logging out and reinitialize http client");
                Logout();

                // Reset while the client still points to the old server, so a stored
                // subscription is deleted there and not on the new server.
                ResetAllServices();

                // A fresh client is needed because the old one keeps its base address:
                // SetCommunicationParameters leaves any client that already has one unchanged.
                m_client = new HttpClient();
                SetCommunicationParameters(m_client);
            }
        }

        /// <summary>
        /// Each proxy is built from the value of m_client at the moment it is first requested and
        /// keeps that client, which is why ResetAllServices must clear them whenever m_client is
        /// replaced.
        /// </summary>
        private Generated.AccountProxyService m_accountService = null;
        private Generated.NotificationTokenProxyService m_notificationTokenService = null;
        private Generated.LoginProxy m_loginService = null;
        private Generated.AlarmEngagementProxyService m_alarmEngagementService = null;
        private Generated.AlarmsProxyService m_alarmService = null;
        private Generated.TestAlarmEngagementProxyService m_testAlarmEngagementService = null;
        private Generated.TestAlarmsProxyService m_testAlarmService = null;
        private Generated.TestGroupProxyService m_testGroupService = null;
        private Generated.TestGroupSubscriptionsProxyService m_testGroupSubscriptionService = null;
        private Generated.AreasProxyService m_areasService = null;
        private Generated.AlarmRegionSubscriptionsProxyService m_regionSubscriptionService = null;
        private Generated.DefibrillatorsProxyService m_defibrillatorService = null;
        private HttpClient m_client;

        private readonly ServerLoginManager m_loginManager;

        public string Token
        {
            get { return NotificationService.Token; }
        }

        /// <summary>
        /// All service getters share this pattern: the first read builds the proxy with the current
        /// client, and later reads return the cached one until ResetAllServices clears it.
        /// </summary>
        public Generated.LoginProxy LoginService
        {
            get { return GetOrInstantiateCommunicationService(ref m_loginService, () => new Generated.LoginProxy(m_client)); }
        }

        public Generated.AccountProxyService AccountService
        {
            get { return GetOrInstantiateCommunicationService(ref m_accountService, () => new Generated.AccountProxyService(m_client)); }
        }

        public Generated.NotificationTokenProxyService NotificationTokenService
        {
            get { return GetOrInstantiateCommunicationService(ref m_notificationTokenService, () => new Generated.NotificationTokenProxyService(m_client)); }
        }

        public Generated.AlarmEngagementProxyService AlarmEngagementService
        {
            get { return GetOrInstantiateCommunicationService(ref m_alarmEngagementService, () => new Generated.AlarmEngagementProxyService(m_client)); }
        }

        public Generated.AlarmsProxyService AlarmService
        {
            get { return GetOrInstantiateCommunicationService(ref m_alarmService, () => new Generated.AlarmsProxyService(m_client)); }
        }

        public Generated.TestAlarmEngagementProxyService TestAlarmEngagementService
        {
            get { return GetOrInstantiateCommunicationService(ref m_testAlarmEngagementService, () => new Generated.TestAlarmEngagementProxyService(m_client)); }
        }

        public Generated.TestAlarmsProxyService TestAlarmService
        {
            get { return GetOrInstantiateCommunicationService(ref m_testAlarmService, () => new Generated.TestAlarmsProxyService(m_client)); }
        }

        public Generated.TestGroupProxyService TestGroupService
        {
            get { return GetOrInstantiateCommunicationService(ref m_testGroupService, () => new Generated.TestGroupProxyService(m_client)); }
        }

        public Generated.TestGroupSubscriptionsProxyService TestGroupSubscriptionService
        {
            get { return GetOrInstantiateCommunicationService(ref m_testGroupSubscriptionService, () => new Generated.TestGroupSubscriptionsProxyService(m_client)); }
        }

        public Generated.AreasProxyService AreasService
        {
            get { return GetOrInstantiateCommunicationService(ref m_areasService, () => new Generated.AreasProxyService(m_client)); }
        }

        public Generated.AlarmRegionSubscriptionsProxyService RegionSubscriptionService
        {
            get { return GetOrInstantiateCommunicationService(ref m_regionSubscriptionService, () => new Generated.AlarmRegionSubscriptionsProxyService(m_client)); }
        }

        public Generated.DefibrillatorsProxyService DefibrillatorService
        {
            get { return GetOrInstantiateCommunicationService(ref m_defibrillatorService, () => new Generated.DefibrillatorsProxyService(m_client)); }
        }

        /// <summary>
        /// Has an effect only if the client has no base address yet; a configured client is left as
        /// it is.
        /// </summary>
        public void ResetCommunicationParameters()
        {
            SetCommunicationParameters(m_client);
        }

        public static string DefaultServerAddress
        {
            get { return c_releaseServerBaseAddress; }
        }

        /// <summary>
        /// Called when the push notification token changes; it is async void, so callers neither
        /// wait for it nor see its exceptions, which are logged here.
        /// </summary>
        public async void NotificationTokenChanged()
        {
            try
            {
                if (string.IsNullOrEmpty(Token))
                    return;

                ClassLog.Information("NotificationTokenChanged: New token '{Token}'", Token);

                // Makes sure the client exists and auto-login has been tried before the token is
                // sent.
                Startup();

                var configMgr = ConfigurationManager.ConfigurationManager.Instance;
                var loggedIn = (configMgr.LoginState == ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn);

                // The token is sent only if the user is already fully logged in; during a login in
                // progress nothing is sent here.
                if (loggedIn)
                {
                    await RegisterNotificationToken();
                }
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "NotificationTokenChanged: Exception while handling the new token");
            }
        }

        /// <summary>
        /// Delegates the login to the login manager and sends the notification token only when that
        /// login succeeds.
        /// </summary>
        public async Task<bool> LoginAndUpdateUserInfo()
        {
            var success = await m_loginManager.Login();
            if (success == false)
                return false;

            await RegisterNotificationToken();
            return true;
        }

        /// <summary>
        /// Copies the server's profile fields into the stored user info, marks it valid so Login
        /// will accept it, and persists it.
        /// </summary>
        public void UpdateUserInfo(Generated.InfoBindingModelProxy info)
        {
            var userInfo = ConfigurationManager.ConfigurationManager.Instance.UserInfo;
            userInfo.EMail = info.Email;
            userInfo.Nickname = info.Nickname;
            userInfo.TwoCharISOCodeHomeCountry = info.HomeCountryISO2Char;
            userInfo.PhoneNumber = info.PhoneNumber;
            userInfo.IsValid = true;
            userInfo.Persist();
        }

        /// <summary>
        /// Returns true without contacting the server when a login is already running or the user
        /// is logged in; returns false for missing credentials or no data connection.
        /// </summary>
        internal async Task<bool> Login()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;

            // The lock only guards the checks and the pending flag; the awaited server call runs
            // outside it, because an await cannot appear inside a lock block.
            lock (LoginService)
            {
                if (m_loginPending || (configMgr.LoginState == ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn))
                {
                    ClassLog.Information("Login is already pending->Additional login will not continue");
                    return true;
                }
                if (!configMgr.UserInfo.IsValid || string.IsNullOrEmpty(configMgr.UserInfo.EMail) || string.IsNullOrEmpty(configMgr.UserInfo.Password))
                {
                    ClassLog.Information("Login credentials are not valid->Login will not continue");
                    return false;
                }
                if (!TelephonyControl.Instance.NetworkState.HasDataConnection)
                {
                    ClassLog.Information("No data connection is present->Login will not continue");
                    return false;
                }
                m_loginPending = true;
            }

            try
            {
                // Sets up the client only if it has no base address yet, in case Login runs before
                // Startup.
                SetCommunicationParameters(m_client);

                var userInfo = configMgr.UserInfo;
                var credentials = new Generated.UserCredentialProxy
                {
                    Username = userInfo.EMail,
                    Password = userInfo.Password
                };
                var authToken = await LoginService.Login(credentials);
                // The access token is stored as the logged-in user ID even when it is empty.
                userInfo.LoggedInUserID = authToken.AccessToken;

                var success = !string.IsNullOrEmpty(authToken.AccessToken);
                if (success)
                {
                    configMgr.LoginState = ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn;
                    configMgr.LastTimeUserWasLoggedIn = true;

                    // Runs after the state becomes logged in; registration then still depends on
                    // the login-at-startup, user-active and first-aider settings.
                    await RegisterAlarmToCurrentRegion();
                }
                return success;
            }
            finally
            {
                m_loginPending = false;
            }
        }

        public void Logout()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            // Locks the same object as Login so a logout cannot interleave with Login's checks.
            lock (LoginService)
            {
                if (configMgr.LoginState == ConfigurationManager.ConfigurationManager.ELoginState.eLoggedOut)
                {
                    return;
                }
                configMgr.LoginState = ConfigurationManager.ConfigurationManager.ELoginState.eLoggedOut;
                // Clearing the authorization header stops later requests on the shared client from
                // carrying the old credentials.
                m_client.DefaultRequestHeaders.Authorization = null;
            }
            UnregisterAlarmFromCurrentRegion();
            // Cleared so the next Startup does not log in automatically.
            configMgr.LastTimeUserWasLoggedIn = false;
        }

        /// <summary>
        /// Registration needs the user to be active, willing to help as a first aider, and either
        /// logging in at startup or currently logging in. For example, login-at-startup off while
        /// the state is logging in, with both other flags on, gives true.
        /// </summary>
        public static bool IsAlarmRegistrationNeeded(ConfigurationManager.ConfigurationManager.MinimumSettings settings = null)
        {
            bool loginAtStartup, doHelpAsFirstAider, userActive;
            ConfigurationManager.ConfigurationManager.ELoginState loginState;
            if (settings == null)
            {
                var configMgr = ConfigurationManager.ConfigurationManager.Instance;
                loginAtStartup = configMgr.LoginAtStartup;
                loginState = configMgr.LoginState;
                userActive = configMgr.IsUserActive;
                doHelpAsFirstAider = configMgr.DoHelpAsFirstAider;
            }
            else
            {
                loginAtStartup = settings.LoginAtStartup;
                userActive = settings.IsUserActive;
                doHelpAsFirstAider = settings.DoHelpAsFirstAider;
                // With explicit settings the login state is treated as logged in, so
                // login-at-startup alone decides the first condition.
                loginState = ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn;
            }

            if ((!loginAtStartup && loginState != ConfigurationManager.ConfigurationManager.ELoginState.eLoggingIn) || !userActive || !doHelpAsFirstAider)
                return false;

            return true;
        }

        public async Task<bool> RegisterAlarmToCurrentRegion(bool forceRegistration = false)
        {
            try
            {
                // The target region comes from the cellular network's country code, while the
                // stored country and subscription ID describe what is registered now.
                var result = await DoRegisterAlarmToCurrentRegion(m_client, ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmISOCountryCode,
                    ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmRegionSubscriptionId, TelephonyControl.Instance.CellularISOCountryCode, forceRegistration);

                // Null covers both a failed registration and the case where registration is not
                // needed; the stored values are then left unchanged.
                if (result == null)
                    return false;

                ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmISOCountryCode = result.AlarmRegion;
                ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmRegionSubscriptionId = result.Id;

                return true;
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Region {region} could not be registered cause exception", ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmISOCountryCode);
                return false;
            }
        }

        /// <summary>
        /// Works only on the passed settings and a client of its own, with its own separate login,
        /// so it does not use or change the singleton's client or login state. It blocks on both
        /// server calls, and any failure, including a thrown exception, yields false.
        /// </summary>
        public static bool RegisterAlarmToNewRegion(ConfigurationManager.ConfigurationManager.MinimumSettings settings, String newIsoCountryCode)
        {
            try
            {
                var newClient = InitializeCommunicationClient(null, true);
                var credentials = new Generated.UserCredentialProxy
                {
                    Username = settings.UserInfo.EMail,
                    Password = settings.UserInfo.Password
                };
                var newLoginService = new Generated.LoginProxy(newClient);
                var authToken = newLoginService.Login(credentials).Result;

                if (string.IsNullOrEmpty(authToken.AccessToken))
                    return false;

                var result = DoRegisterAlarmToCurrentRegion(newClient, settings.CurrentRegisteredAlarmISOCountryCode, settings.CurrentRegisteredAlarmRegionSubscriptionId, newIsoCountryCode, false, settings).Result;
                if (result == null)
                    return false;

                settings.CurrentRegisteredAlarmISOCountryCode = result.AlarmRegion;
                settings.CurrentRegisteredAlarmRegionSubscriptionId = result.Id;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when there is no client, when registration is not needed (after
        /// unregistering), or when the server returns ID 0. If the region is unchanged and not
        /// forced, the existing ID is reused without a server call. With settings passed, they
        /// decide whether registration is needed, else the global configuration does.
        /// </summary>
        private static async Task<Generated.AlarmRegionSubscriptionProxy> DoRegisterAlarmToCurrentRegion(HttpClient client, string currentIsoCountryCode, int currentRegistrationId, String newIsoCountryCode, bool forceRegistration, ConfigurationManager.ConfigurationManager.MinimumSettings settings = null)
        {
            if (client == null)
                return null;

            if (IsAlarmRegistrationNeeded(settings) == false)
            {
                DoUnregisterAlarmFromCurrentRegion(client, currentRegistrationId);
                return null;
            }
            // Example: country "at" with RegionPostfix "-t" becomes "AT-T"; the stored country is
            // compared against this full name, which is also what gets stored on success.
            var newRegion = newIsoCountryCode + RegionPostfix;
            newRegion = newRegion.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            var subscriptionInfo = new Generated.AlarmRegionSubscriptionProxy();
            subscriptionInfo.AlarmRegion = newRegion;

            // An unchanged region keeps the existing subscription without a server call;
            // forceRegistration makes it register again anyway.
            if (!forceRegistration && currentIsoCountryCode == newRegion)
            {
                subscriptionInfo.Id = currentRegistrationId;
                return subscriptionInfo;
            }
            // The old subscription is removed only when a region is recorded;
            // DoUnregisterAlarmFromCurrentRegion also skips an ID of 0.
            if (!String.IsNullOrEmpty(currentIsoCountryCode))
            {
                DoUnregisterAlarmFromCurrentRegion(client, currentRegistrationId);
            }

            var subscription = new Generated.AlarmRegionSubscriptionCreateProxy();
            subscription.AlarmRegion = newRegion;

            var regionSubscriptionService = new Generated.AlarmRegionSubscriptionsProxyService(client);
            // A returned ID of 0 is treated as failure.
            var subscriptionId = await regionSubscriptionService.Post(subscription);

            if (subscriptionId == 0)
                return null;

            subscriptionInfo.Id = subscriptionId;
            return subscriptionInfo;
        }

        /// <summary>
        /// Clears the stored country and ID right after the delete has been started; because the
        /// delete is async void it is not awaited, so the values are cleared even if the server
        /// request later fails.
        /// </summary>
        public void UnregisterAlarmFromCurrentRegion()
        {
            try
            {
                DoUnregisterAlarmFromCurrentRegion(m_client, ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmRegionSubscriptionId);
                ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmISOCountryCode = string.Empty;
                ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmRegionSubscriptionId = 0;
            }
            catch (Exception ex)
            {
                ClassLog.Error(ex, "Region {region} could not be unregistered cause exception", ConfigurationManager.ConfigurationManager.Instance.CurrentRegisteredAlarmISOCountryCode);
            }
        }

        /// <summary>
        /// Returns at once when no region is recorded in the settings, and builds its own client
        /// with the longer timeout. Failures are swallowed.
        /// </summary>
        public static void UnregisterAlarmFromCurrentRegion(ConfigurationManager.ConfigurationManager.MinimumSettings settings)
        {
            try
            {
                if (string.IsNullOrEmpty(settings.CurrentRegisteredAlarmISOCountryCode))
                    return;

                var client = InitializeCommunicationClient(null, true);
                DoUnregisterAlarmFromCurrentRegion(client, settings.CurrentRegisteredAlarmRegionSubscriptionId);
                settings.CurrentRegisteredAlarmISOCountryCode = string.Empty;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Skips a missing client and a subscription ID of 0, which stands for no subscription
        /// here. As an async void method it is not awaited by callers.
        /// </summary>
        private static async void DoUnregisterAlarmFromCurrentRegion(HttpClient client, int subscriptionId)
        {
            if (client == null || (subscriptionId == 0))
                return;
            var regionSubscriptionService = new Generated.AlarmRegionSubscriptionsProxyService(client);
            await regionSubscriptionService.Delete(subscriptionId);
        }

        /// <summary>
        /// Does nothing when the notification service has no token yet.
        /// </summary>
        protected async Task RegisterNotificationToken()
        {
            if (string.IsNullOrEmpty(Token) == false)
            {
                await NotificationTokenService.Put(Token);
                ClassLog.Information("Registered Token to server:{Token}", Token);
            }
        }

        /// <summary>
        /// Returns the given client unchanged when one is passed, so useFromService only affects
        /// newly built clients.
        /// </summary>
        private static HttpClient InitializeCommunicationClient(HttpClient client, bool useFromService = false)
        {
            if (client == null)
            {
                client = new HttpClient();
                SetCommunicationParameters(client, useFromService);
            }
            return client;
        }

        /// <summary>
        /// The early return keeps a client that already has a base address as it is; HttpClient
        /// also throws if these settings are changed after it has sent a request. An empty
        /// configured address is first replaced by the release address and stored back into
        /// configuration.
        /// </summary>
        private static void SetCommunicationParameters(HttpClient client, bool useFromService = false)
        {
            if (client.BaseAddress != null)
                return;

            var config = ConfigurationManager.ConfigurationManager.Instance;
            var defaultServerAddress = DefaultServerAddress;
            if (string.IsNullOrEmpty(config.ServerBaseAddress))
            {
                config.ServerBaseAddress = defaultServerAddress;
            }

            client.BaseAddress = new Uri(config.ServerBaseAddress);
            client.MaxResponseContentBufferSize = c_maxResponseBufferSize;
            client.Timeout = (useFromService) ? TimeSpan.FromSeconds(c_httpTimeout) : TimeSpan.FromSeconds(c_httpServiceTimeout);
        }

        /// <summary>
        /// After this, each service getter builds a new proxy on the current m_client. The final
        /// unregister is a no-op after Logout, which already reset the stored subscription ID to 0.
        /// </summary>
        private void ResetAllServices()
        {
            m_accountService = null;
            m_notificationTokenService = null;
            m_loginService = null;
            m_alarmEngagementService = null;
            m_alarmService = null;
            m_testAlarmEngagementService = null;
            m_testAlarmService = null;
            m_testGroupService = null;
            m_testGroupSubscriptionService = null;
            m_areasService = null;
            m_regionSubscriptionService = null;
            m_defibrillatorService = null;
            UnregisterAlarmFromCurrentRegion();
        }

        /// <summary>
        /// The ref parameter writes the new proxy back into the caller's field, so the cache lives
        /// in the fields themselves; there is no locking.
        /// </summary>
        private TService GetOrInstantiateCommunicationService<TService>(ref TService service, Func<TService> factory)
        {
            if (service == null)
            {
                service = factory();
            }
            return service;
        }

        protected Serilog.ILogger ClassLog { get; } = Serilog.Log.ForContext<ServerCommunicationManager>();

        private INotificationService m_notificationService;
    }
}
