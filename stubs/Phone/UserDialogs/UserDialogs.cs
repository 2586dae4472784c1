// Stand-in for Acr.UserDialogs (UserDialogs.Instance): the dialogs, toasts and loading indicators go to
// the phone (PhoneStandIn.PhoneState), where a dialog waits until the phone answers it.
namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        private static IUserDialogs s_instance;

        /// <summary>
        /// The dialogs of the phone; the app may replace them (as on the phone, where Init sets them up).
        /// </summary>
        public static IUserDialogs Instance
        {
            get { return s_instance ?? (s_instance = new PhoneUserDialogs()); }
            set { s_instance = value; }
        }
    }
}
