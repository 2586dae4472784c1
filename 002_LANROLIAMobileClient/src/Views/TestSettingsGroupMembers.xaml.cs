/*
 * Shows the test group's subscriptions loaded from the server and lets the user delete one. The
 * page binds to itself and fills an observable collection with view-model wrappers. The list is
 * rebuilt each time the page appears and after each successful delete. Selecting an item marks it
 * Selected and enables the trash button, which deletes that item's subscription by id.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.ServerCommunication;
using Serilog;
using Serilog.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TestSettingsGroupMembers : ContentPage
	{
		/// <summary>
		/// Cleared before every load, so it never mixes items from earlier loads.
		/// </summary>
		public ObservableCollection<TestGroupSubscriptionInfoVM> SubscriptionInfos { get; } = new ObservableCollection<TestGroupSubscriptionInfoVM>();

		TestGroupSubscriptionInfoVM _selectedItem;
		TestGroupProxy              m_testGroup;

		private ILogger ClassLog { get; } = Log.ForContext<TestSettingsGroupMembers>();

		public TestSettingsGroupMembers ()
		{
			InitializeComponent ();
			BindingContext       =  this;
			// The trash button stays disabled until OnListItemSelected receives a non-null item.
			Trash.IsEnabled = false;
		}

		async Task RefreshSubscriptionList()
		{
			// we need to be logged in to load the test group
			if ( ConfigurationManager.ConfigurationManager.Instance.LoginState != ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn )
			{
				// When not logged in, the current list is kept as it is rather than cleared.
				return;
			}
			SubscriptionInfos.Clear();
			// Disposing the loading dialog at the end of this block hides it before any toast or
			// list filling.
			using ( UserDialogs.Instance.Loading		())
			{
				ClassLog.Debug("Try to load test group");

				m_testGroup = await  ServerCommunicationManager.Instance.TestGroupService.Get();
			}

			// A null result from Get counts as a failed load; the list was already cleared, so it
			// stays empty.
			if( m_testGroup == null )
			{
				ClassLog.Information("Failed to load test group");
				UserDialogs.Instance.Toast(MobileClient.Resources.AppResources.TestSettingsGroupMembers_Toast_FailedToLoad, TimeSpan.FromSeconds(3));
			}
			else
			{
				ClassLog.Information("Test group loaded");
				// add all subscriptions
				if ( m_testGroup.Subscriptions != null )
				{
					foreach (TestGroupSubscriptionInfoProxy subscriptionInfo in m_testGroup.Subscriptions)
					{
						SubscriptionInfos.Add(new TestGroupSubscriptionInfoVM( subscriptionInfo ));
					}
				}
				else
				{
					ClassLog.Debug("Retrieved test group subscription list is empty");
				}
			}
		}

		async void OnDeleteSubscriber( object sender, EventArgs e )
		{
			if( _selectedItem == null )
			{
				return;
			}

			using ( UserDialogs.Instance.Loading( ))
			{
				ClassLog.Information("Try to delete test group");
				if ( await ServerCommunicationManager.Instance.TestGroupSubscriptionService.Delete(_selectedItem.Subscription.Id) == false)
				{
					ClassLog.Information("Failed to delete subscriber '{Subscription}'",_selectedItem.Subscription.SubscriberEmail);
					UserDialogs.Instance.Toast(
						string.Format(MobileClient.Resources.AppResources.TestSettingsGroupMembers_Toast_FailedToDelete, _selectedItem.Subscription.SubscriberEmail),
						TimeSpan.FromSeconds(2));
					// On failure the list is not reloaded, so the subscriber stays shown.
					return;
				}
			}

			await RefreshSubscriptionList();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			await RefreshSubscriptionList();

			ClassLog.Debug("Page opened");
		}

		void OnListItemSelected( object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the previous item's flag keeps at most one wrapper marked Selected.
			if( _selectedItem !=null ) _selectedItem.Selected = false;

			_selectedItem          =  (TestGroupSubscriptionInfoVM)e.SelectedItem;
			// SelectedItem is null when the selection is cleared, so nothing can be deleted.
			if( _selectedItem == null )
			{
				Trash.IsEnabled = false;
				return;
			}
			_selectedItem.Selected =  true;
			Trash.IsEnabled        =  true;
		}
	}

	public class TestGroupSubscriptionInfoVM : ViewModelsBase
	{
		public                TestGroupSubscriptionInfoProxy Subscription { get; }

		private bool _selected;

		public bool Selected
		{
			get { return _selected; }
			set
			{
				// The change notification is raised only when the value actually changes.
				if(_selected != value)
				{
					_selected = value;
					OnPropertyChanged();
				}
			}
		}

		public TestGroupSubscriptionInfoVM( TestGroupSubscriptionInfoProxy proxy)
		{
			Subscription = proxy;
		}
	}
}
