// Stand-in for Acr.UserDialogs' Android set-up (UserDialogs.Init(Activity)): the dialogs of the app are the
// phone's (PhoneStandIn.PhoneState), shown over the activity the user sees.
using System;
using Android.App;

namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        /// <summary>Sets the app's dialogs up for the activity that starts the app (the phone's dialogs).</summary>
        public static void Init(Activity activity)
        {
            if (activity == null) throw new ArgumentNullException(nameof(activity));
            Instance = new PhoneUserDialogs();
        }
    }
}
