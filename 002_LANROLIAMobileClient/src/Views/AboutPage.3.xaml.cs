using System;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.ViewModels;
using LANROLIA.MobileClient.Views;
using LANROLIA.SyncClient.Enum;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Views {
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage	{

        /// <summary>
        /// Constructor
        /// </summary>
		public AboutPage() {
			// Must run first so the named toolbar item and the labels exist before the properties
			// below are set.
			InitializeComponent();
            string currentVersion = VersionTracking.CurrentVersion;
            string currentBuild = VersionTracking.CurrentBuild;
            Version = currentVersion + " build " + currentBuild;          
            // The "as" cast yields null if the stored value is missing or of another type; the
            // indexer still throws if the key is absent.
            AppInfo = Application.Current.Properties[Constants.APPINFO_KEY] as ApplicationInfo;
            LastSync = AppSettingsDataEntity.GetLastSyncDateAndTime();
            SyncManager = new DBSynchronisationManager();
		}

	}
}
