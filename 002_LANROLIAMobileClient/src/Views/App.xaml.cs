/*
 * Sets up the Xamarin.Forms application: the constructor creates the local database, initializes
 * the Google place and direction services and the validators, then builds a flyout shell whose
 * menu opens the home page. Static members share the flyout, its menu page, the database and an
 * optional logging switch with the rest of the app. Lifecycle hooks start App Center reporting on
 * start and keep a shared foreground flag current on sleep and resume.
 */
namespace LANROLIA.MobileClient.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Database;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Serilog;
    using Serilog.Core;
    using TK.CustomMap.Api.Google;
    using Xam.Plugin.Validators;
    using Xamarin.Forms;


    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    public partial class App : Application
    {
        public static FlyoutPage FlyoutPage;

        public App()
        {
            Log.Information("Initializing local database");
            Database = new DBFirstAider();

            Log.Information("Initializing GMS Library");
            GmsPlace.Init("YOUR API KEY");
            GmsDirection.Init("YOUR_GOOGLE_DIRECTIONS_API_KEY");

            Log.Information("Initializing Forms");
            InitializeComponent();

            Validation.Init();

            Log.Information("Setting Master DetailPage");
            var menu = new MenuPage();
            FlyoutPage = new FlyoutPage { Flyout = menu };
            menu.Initialize();
            menu.SelectDetailPage(MasterDetailPageMenuItem.HOME);
            MainPage = FlyoutPage;

            FixFirstMenuElement(menu);
        }

        /// <summary>
        /// Valid only after a constructor has run; before that FlyoutPage is null.
        /// </summary>
        public static MenuPage MenuPage => (MenuPage)FlyoutPage.Flyout;

        public static DBFirstAider Database { get; private set; }

        /// <summary>
        /// Clears the first menu item's selection, yields for 10 ms, then selects it again, so it
        /// is set anew after the constructor has returned.
        /// </summary>
        private async void FixFirstMenuElement(MenuPage menuPage)
        {
            menuPage.MenuList[0].IsSelected = false;
            await Task.Delay(10);
            menuPage.MenuList[0].IsSelected = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the switch is stored after all other
        /// setup; with that other constructor AppLoggingLevelSwitch stays null.
        /// </summary>
        public App(LoggingLevelSwitch logLevelSwitch)
            : this()
        {
            AppLoggingLevelSwitch = logLevelSwitch;
        }

        public static void InitCrashHandling()
        {
            var appSecretAndroid = "YOUR_ANDROID_APP_SECRET";
            var appSecretIos = "YOUR_IOS_APP_SECRET";
            var appSecretUwp = "{Your UWP App secret here}";

            // One call registers a secret for each platform, keyed android, uwp and ios, and
            // enables the Analytics and Crashes modules.
            AppCenter.Start(
                $"android={appSecretAndroid};" +
                $"uwp={appSecretUwp};" +
                $"ios={appSecretIos};",
                typeof(Analytics),
                typeof(Crashes)
            );
        }

        protected override void OnStart()
        {
            InitCrashHandling();
            AppControl.AppControl.Instance.Startup();
        }

        /// <summary>
        /// Sleep and resume keep the shared foreground flag in step with the app's visibility.
        /// </summary>
        protected override void OnSleep()
        {
            ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground = false;
        }

        protected override void OnResume()
        {
            ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground = true;
        }

        public static LoggingLevelSwitch AppLoggingLevelSwitch { get; private set; }
    }
}
