// Stand-in for Plugin.CurrentActivity: the activity the user sees and the application context, as the phone
// (PhoneStandIn.AndroidPhone) knows them.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using PhoneStandIn;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> s_current = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => s_current.Value;

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            private Activity m_activity;

            /// <summary>The resumed activity on top of the phone's stack (or the one set by Init until one is).</summary>
            public Activity Activity
            {
                get => AndroidPhone.Current?.TopActivity ?? m_activity;
                set => m_activity = value;
            }

            public Context AppContext => Application.Context ?? m_activity?.ApplicationContext;

            public void Init(Activity activity, Bundle bundle)
            {
                m_activity = activity ?? throw new ArgumentNullException(nameof(activity));
            }
        }
    }
}
