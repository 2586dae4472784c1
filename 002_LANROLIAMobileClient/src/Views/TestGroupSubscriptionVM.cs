using LANROLIA.MobileClient.Generated;

namespace LANROLIA.MobileClient.Views
{
	/// <summary>
	/// Wraps one of the user's own test-group subscriptions with a Selected flag that drives the
	/// row's background colour.
	/// </summary>
	public class TestGroupSubscriptionVM : ViewModelsBase
	{
		public TestGroupSubscriptionProxy Subscription { get; }

		private bool _selected;

		public bool Selected
		{
			get { return _selected; }
			set
			{
				if (_selected != value)
				{
					_selected = value;
					OnPropertyChanged();
				}
			}
		}

		public TestGroupSubscriptionVM(TestGroupSubscriptionProxy proxy)
		{
			Subscription = proxy;
		}
	}
}
