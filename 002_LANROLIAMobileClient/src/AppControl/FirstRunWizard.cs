/*
 * Builds the ordered list of first-run wizard entries, each pairing a title with a view factory
 * and, optionally, a page controller and a display condition. The display conditions are lambdas
 * evaluated whenever the wizard asks. They read the configuration singleton's login state, the
 * first-aider choice and the platform's permission check at that moment. The two nested
 * controllers hook into the wizard only while their page is active: one gates the next button on
 * the phone number's validity, the other watches the login state and asks the wizard to
 * re-evaluate once login completes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.Views;
using Xamarin.Forms;
using static LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// The steps of the wizard shown until the app is set up: the phone number, login or
    /// registration, the offer to act as first aider and, for first aiders, keeping the app
    /// alive in the background (on finishing, AppControl asks the platform for that).
    /// </summary>
    internal static class FirstRunWizard
    {
        public static List<WizardPage.WizardEntry> CreateEntries(IAppControlImpl platform)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            // A delegate rather than a bool, so each display condition reads the login state at
            // the time it is asked, not when the list is built.
            var loggedIn = new System.Func<bool>(() => configMgr.LoginState == ELoginState.eLoggedIn);

            // The login page and the logged-in notice have opposite conditions, so exactly one of
            // them shows. The first-aider question also needs a login. The keep-alive page appears
            // only when the user chose to help, a platform implementation was passed in and its
            // permission check reports false.
            return new List<WizardPage.WizardEntry>
            {
                new WizardPage.WizardEntry
                {
                    // The phone number entry has no display condition, so it is always shown.
                    Title = AppResources.WizardEnterPhoneNumber_Title,
                    ViewFactoryFunc = () => new WizardEnterPhoneNumber(),
                    PageControl = new PhoneNumberStep(),
                },
                new WizardPage.WizardEntry
                {
                    Title = AppResources.PersonalInfo_Title,
                    ViewFactoryFunc = () => new DetailPagePersonalInfoLoginRegister(false),
                    PageControl = new LoginStep(),
                    ShouldDisplayEntry = () => !loggedIn(),
                },
                new WizardPage.WizardEntry
                {
                    Title = AppResources.PersonalInfo_Title,
                    ViewFactoryFunc = () => new WizardYouAreLoggedInView(),
                    ShouldDisplayEntry = loggedIn,
                },
                new WizardPage.WizardEntry
                {
                    Title = AppResources.FirstAiderStatus_Title,
                    ViewFactoryFunc = () => new WizardAskHelpAsFirstAider(),
                    ShouldDisplayEntry = loggedIn,
                },
                new WizardPage.WizardEntry
                {
                    Title = AppResources.WizardNotKillApp_Title,
                    ViewFactoryFunc = () => new WizardNotKillApp(),
                    ShouldDisplayEntry = () => configMgr.DoHelpAsFirstAider && platform != null && !platform.CheckPermissions().Result,
                },
            };
        }

        /// <summary>
        /// Next only once the entered number is valid.
        /// </summary>
        private class PhoneNumberStep : WizardPage.IWizardPageControl
        {
            private WizardEnterPhoneNumber m_view;
            private WizardPage.IWizardControl m_wizard;

            public void WizardPageActivated(WizardPage.IWizardControl wizardControl, View controlledView)
            {
                m_wizard = wizardControl;
                // A view of another type leaves m_view null, so the step neither subscribes nor
                // changes the next-page permission.
                m_view = controlledView as WizardEnterPhoneNumber;
                if (m_view == null)
                {
                    return;
                }
                m_view.PhoneNumber = ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber;
                m_view.OnIsValid += OnIsValid;
                // Prefills the stored number and allows moving on at once when it already
                // validates; afterwards each OnIsValid event from the view updates the permission.
                m_wizard.AllowNextPage(m_view.PhoneValidate(m_view.PhoneNumber));
            }

            public void WizardPageDeactivated()
            {
                if (m_view != null)
                {
                    // Activation subscribes again each time, so without this removal a page shown
                    // twice would report every validity change twice.
                    m_view.OnIsValid -= OnIsValid;
                }
                m_view = null;
            }

            private void OnIsValid(bool valid)
            {
                m_wizard?.AllowNextPage(valid);
            }
        }

        /// <summary>
        /// Moves on by itself as soon as the user has logged in (login happens on a page of its own).
        /// </summary>
        private class LoginStep : WizardPage.IWizardPageControl
        {
            private WizardPage.IWizardControl m_wizard;

            public void WizardPageActivated(WizardPage.IWizardControl wizardControl, View controlledView)
            {
                m_wizard = wizardControl;
                // Each activation adds one handler and each deactivation removes one, so the two
                // calls must stay paired.
                ConfigurationManager.ConfigurationManager.Instance.PropertyChanged += OnConfigurationChanged;
            }

            public void WizardPageDeactivated()
            {
                ConfigurationManager.ConfigurationManager.Instance.PropertyChanged -= OnConfigurationChanged;
            }

            private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only the switch to logged in triggers re-evaluation, which matters because the
                // conditions of the login and logged-in entries flip at that moment. The property
                // name is compared as a plain string and must match the name the configuration
                // manager raises.
                if (e.PropertyName == "LoginState" &&
                    ConfigurationManager.ConfigurationManager.Instance.LoginState == ELoginState.eLoggedIn)
                {
                    m_wizard?.ReEvaluateContent();
                }
            }
        }
    }
}
