/*
 * Shows first aider details for three FAInfo objects bound to the page itself. OnAppearing turns
 * on each object's change reactions, colors the bar of the top modal NavigationPage green, and
 * creates the shared InfoUpdater for this page. OnDisappearing disposes and clears that updater
 * and then turns the reactions off again.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using LANROLIA.Common;
using Newtonsoft.Json;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirstAiderDetails : ContentPage
	{
		public FAInfo Info1 { get; } = new FAInfo();
		public FAInfo Info2 { get; } = new FAInfo();
		public FAInfo Info3 { get; } = new FAInfo();

		private ILogger ClassLog = Log.ForContext<FirstAiderDetails>();

		public FirstAiderDetails()
		{
			this.InitializeComponent();

			// XAML bindings resolve against this page, so Info1 to Info3, NumberOfFirstAiders and
			// AppControl are bindable by name.
			this.BindingContext = this;
		}

		public AppControl.AppControl AppControl => global::LANROLIA.MobileClient.AppControl.AppControl.Instance;

		public const string NumberOfFirstAidersPropertyName = "NumberOfFirstAiders";
		string m_numberOfFirstAiders;
		public string NumberOfFirstAiders
		{
			get => m_numberOfFirstAiders;

			set
			{
				// Assigning an equal string raises no PropertyChanged.
				if (m_numberOfFirstAiders == value)
					return;

				m_numberOfFirstAiders = value;
				OnPropertyChanged(NumberOfFirstAidersPropertyName);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			this.Info1.ActivateSubElementChangeReactions();
			this.Info2.ActivateSubElementChangeReactions();
			this.Info3.ActivateSubElementChangeReactions();

			if (App.FlyoutPage.Navigation.ModalStack.Last() is NavigationPage navPage)
			{
				navPage.BarBackgroundColor = (Color) App.Current.Resources["Color_Green_Dark"];
				navPage.BarTextColor = (Color) App.Current.Resources["Color_Text_OnGreen"];
			}

			// The field is static, so the null check stops a second appearing from creating
			// another updater.
			if (s_infoUpdater == null)
			{
				s_infoUpdater = new InfoUpdater(this);
			}

			ClassLog.Information("Page appearing");
		}

		protected override void OnDisappearing()
		{
			s_infoUpdater?.Dispose();
			// Clearing the field lets the next OnAppearing create a new updater.
			s_infoUpdater = null;

			this.Info1.DeactivateSubElementChangeReactions();
			this.Info2.DeactivateSubElementChangeReactions();
			this.Info3.DeactivateSubElementChangeReactions();

			base.OnDisappearing();

			ClassLog.Information("Page disappearing");
		}

		private static InfoUpdater s_infoUpdater;

		private async void OnBack()
		{
			ClassLog.Information("Going back");
			await Navigation.PopModalAsync(true);
		}
	}
}
