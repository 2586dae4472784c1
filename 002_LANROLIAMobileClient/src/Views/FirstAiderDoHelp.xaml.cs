/*
 * Shows a first aider on the way to an incident the estimated travel time to the site and whether
 * a site message exists, and lets them decline, open the map or tools list, or report arrival. The
 * page is its own binding context, and TimeToSite and HasSiteMessage are derived from the shared
 * FirstAiderInfo, which the page listens to only while it is visible. Declining needs a
 * confirmation first, and both declining and arrival are handed to the AppControl singleton.
 */
using System;
using System.ComponentModel;
using Acr.UserDialogs;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Resources;
using Serilog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirstAiderDoHelp : ContentPage
	{
		public const string TimeToSitePropertyName = "TimeToSite";
		public const string HasSiteMessagePropertyName = "HasSiteMessage";

		private readonly FirstAiderInfo m_firstAiderInfo;
		private string m_timeToSite;
		private bool m_hasSiteMessage;

		private ILogger ClassLog { get; } = Log.ForContext<FirstAiderDoHelp>();

		public FirstAiderDoHelp()
		{
			// Falls back to an empty info object when none exists, so the event subscription in
			// OnAppearing does not throw on null.
			m_firstAiderInfo = AppControl.FirstAider.Info;
			if (m_firstAiderInfo == null)
				m_firstAiderInfo = new FirstAiderInfo();
			
			InitializeComponent();

			// Binding to the page itself lets the markup reach TimeToSite, HasSiteMessage,
			// FirstAiderInfo, ConfigMgr and AppControl directly.
			BindingContext = this;
		}

		public FirstAiderInfo FirstAiderInfo => m_firstAiderInfo;

		public ConfigurationManager.ConfigurationManager ConfigMgr => ConfigurationManager.ConfigurationManager.Instance;

		public string TimeToSite
		{
			get => m_timeToSite;
			set
			{
				// Skipping equal values avoids raising PropertyChanged when nothing changed.
				if (m_timeToSite == value)
					return;

				m_timeToSite = value;
				OnPropertyChanged(TimeToSitePropertyName);
			}
		}

		public bool HasSiteMessage
		{
			get => m_hasSiteMessage;
			set
			{
				if (m_hasSiteMessage == value)
					return;

				m_hasSiteMessage = value;
				OnPropertyChanged(HasSiteMessagePropertyName);
			}
		}

		public AppControl.AppControl AppControl => global::LANROLIA.MobileClient.AppControl.AppControl.Instance;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Removing before adding keeps a single subscription even if OnAppearing runs twice
			// without OnDisappearing in between.
			FirstAiderInfo.PropertyChanged -= OnFirstAiderInfoChanged;
			FirstAiderInfo.PropertyChanged += OnFirstAiderInfoChanged;
			// Distance and message may be set already (also the travel mode, changed on the map
			// page), so both texts are taken from them now.
			OnFirstAiderInfoChanged(this, new PropertyChangedEventArgs(nameof(FirstAiderInfo.SiteDistance)));
			OnFirstAiderInfoChanged(this, new PropertyChangedEventArgs(nameof(FirstAiderInfo.SiteMessage)));
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Unsubscribing stops updates while the page is hidden and stops the shared info
			// object from holding this page through the handler.
			FirstAiderInfo.PropertyChanged -= OnFirstAiderInfoChanged;
		}

		private void OnFirstAiderInfoChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(FirstAiderInfo.SiteDistance):
					// The time text depends on HelpByFeet too, but it is refreshed only when
					// SiteDistance changes or the page appears.
					TimeToSite = string.Format(AppResources.FirstAiderDoHelp_ApproxTime, LocationUtils.GetAverageTimeFromDistance(FirstAiderInfo.SiteDistance, FirstAiderInfo.HelpByFeet));
					break;

				case nameof(FirstAiderInfo.SiteMessage):
					// A null message and an empty message both count as no message.
					HasSiteMessage = !String.IsNullOrEmpty(FirstAiderInfo.SiteMessage);
					break;
			}
		}

		async void OnCloseTapped(object sender, EventArgs e)
		{
			ConfirmConfig config = new ConfirmConfig
			{
				OkText = AppResources.BtnText_Yes,
				CancelText = AppResources.BtnText_No,
				Title = AppResources.FirstAiderDoHelp_Decline_Title,
				Message = AppResources.FirstAiderDoHelp_Decline_Text
			};

			// Choosing No returns here, so only a confirmed decline reaches AppControl.
			if (!await UserDialogs.Instance.ConfirmAsync(config))
				return;

			ClassLog.Information("Decline help -> Close dialog");
			AppControl.DeclineHelp();
		}


		private async void OnShowMap()
		{
			ClassLog.Information("on show map clicked");
			// The NavigationPage wrapper gives the modal page its own navigation stack.
			await Navigation.PushModalAsync(new NavigationPage(new FirstAiderFullMapPage()));
		}

		private async void OnAvailableToolsClicked()
		{
			ClassLog.Information("available tools clicked");
			await Navigation.PushModalAsync(new NavigationPage(new FirstAiderAvailableToolsPage()));
		}

		private void OnSiteReached()
		{
			ClassLog.Information("Site reached -> Close dialog");
			// Unlike declining, reporting arrival asks for no confirmation.
			AppControl.SiteReached();
		}
	}
}
