namespace LANROLIA.MobileClient.Views
{
    public partial class App
    {
        /// <summary>
        /// The detail pages of the flyout menu, by their index in MenuPage.MenuList. The home page
        /// (eMapPage, index 0) is the call-help page; Back on the other detail pages returns there.
        /// </summary>
        public enum EDetailNavigationPage
        {
            eMapPage = 0,
            eFirstAiderStatus,
            ePersonalInfo,
            eSettings,
            eHelp,
            eTutorial,
            eDonate,
            eTermsAndConditions,
            ePrivacyPolicy
        }
    }
}
