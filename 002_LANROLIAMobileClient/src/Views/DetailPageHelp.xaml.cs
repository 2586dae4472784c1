/*
 * Runs a help page inside a flyout layout. Each time the page appears it recolours the detail
 * navigation bar from application resources, and the hardware back button switches the menu to the
 * home entry instead of leaving. Its handlers open modal content: one shows an about page, and
 * three others each build a WizardPage from a list of picture entries. Each wizard is pushed onto
 * the main page's navigation stack, and its close callback pops that same stack. The three wizard
 * builders differ only in their log texts, their picture names and their step counts, which are
 * five, four and three.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

using Serilog;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPageHelp : ContentPage
    {
        /// <summary>
        /// Logger tagged with this page's type as its source context, so the log lines from the
        /// handlers below can be told apart from other pages.
        /// </summary>
        protected ILogger ClassLog { get; } = Log.ForContext<DetailPageHelp>();

        public DetailPageHelp()
        {
            // Must run first, because it loads the compiled XAML and creates the named elements
            // before anything refers to them.
            InitializeComponent();

            // Bindings declared in the XAML resolve against this page itself, so they can reach
            // its own members.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The detail is cast with 'as', so when it is not a NavigationPage the check below
            // skips the recolouring instead of throwing. Doing this in OnAppearing rather than the
            // constructor reapplies the colours whenever the page is shown again.
            NavigationPage tempCurrentDetailPage = App.FlyoutPage.Detail as NavigationPage;
            if (tempCurrentDetailPage != null)
            {
                // The resource lookups need both keys to exist in the application resources, and
                // the casts need their values to be Color.
                tempCurrentDetailPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Color_Grey_Dark"];
                tempCurrentDetailPage.BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["Color_Text_OnWhite"];
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press is handled, so the default back
        /// navigation never runs. Instead the menu switches the detail to its home entry.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            App.MenuPage.SelectDetailPage(MasterDetailPageMenuItem.HOME);
            return true;
        }

        private async void OnAbout()
        {
            //open new page as modal page
            ClassLog.Information("Showing about page");
            // Pushed on this page's own Navigation and wrapped in a NavigationPage, so the modal
            // about page gets its own navigation bar.
            await Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(new AboutPage()));
        }

        private async void OnTutorialRequestHelp()
        {
            //open new page as modal page
            ClassLog.Information("Showing tutorial request help");

            // The close callback pops from Application.Current.MainPage.Navigation, the same stack
            // this method pushes the wizard onto at its end, so closing removes the modal added
            // here.
            WizardPage tempWizard = new WizardPage(async () =>
            {
                //code that is called when the last (close button) element of the wizard is called
                ClassLog.Information("Closing tutorial request help");
                await Application.Current.MainPage.Navigation.PopModalAsync();
            },
                                                   true);

            // Entries hold factory functions rather than built views, so a fresh WizardShowPicture
            // is made each time the wizard calls a factory. List order is step order, here five
            // pictures numbered 1 to 5, all with the same background hex.
            List<WizardPage.WizardEntry> tempEntries = new List<WizardPage.WizardEntry>();
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardRequestHelp1", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardRequestHelp2", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardRequestHelp3", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardRequestHelp4", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardRequestHelp5", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            // The whole list is assigned before the push, so every step is already in place when
            // the wizard is displayed.
            tempWizard.Entries = tempEntries;

            // Pushed onto the main page's stack rather than this page's, so it matches the pop in
            // the close callback.
            await Application.Current.MainPage.Navigation.PushModalAsync(tempWizard);
        }

        private async void OnAskForHelp()
        {
            //open new page as modal page
            ClassLog.Information("Showing tutorial ask for help");

            // Same pattern as the request-help tutorial. This close callback also pops the main
            // page's modal stack, which the push at the end of this method uses.
            WizardPage tempWizard = new WizardPage(async () =>
            {
                //code that is called when the last (close button) element of the wizard is called
                ClassLog.Information("Closing tutorial ask for help");
                await Application.Current.MainPage.Navigation.PopModalAsync();
            },
                                                   true);

            // Four steps, with picture names numbered 1 to 4. Adding a step means appending
            // another entry with the next name.
            List<WizardPage.WizardEntry> tempEntries = new List<WizardPage.WizardEntry>();
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardAskForHelp1", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardAskForHelp2", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardAskForHelp3", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardAskForHelp4", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempWizard.Entries = tempEntries;

            await Application.Current.MainPage.Navigation.PushModalAsync(tempWizard);
        }

        private async void OnTestSettings()
        {
            //open new page as modal page
            ClassLog.Information("Showing tutorial test settings");

            // Three-step variant of the same wizard pattern. As in the other two, the log texts,
            // the picture names and the stack used by push and pop should stay consistent when
            // steps change.
            WizardPage tempWizard = new WizardPage(async () =>
            {
                //code that is called when the last (close button) element of the wizard is called
                ClassLog.Information("Closing tutorial test settings");
                await Application.Current.MainPage.Navigation.PopModalAsync();
            },
                                                   true);

            // Three entries, numbered 1 to 3. This is the shortest of the three tutorials.
            List<WizardPage.WizardEntry> tempEntries = new List<WizardPage.WizardEntry>();
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardTestSettings1", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardTestSettings2", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempEntries.Add(new WizardPage.WizardEntry()
            {
                ViewFactoryFunc = () =>
                {
                    return new WizardShowPicture("WizardTestSettings3", true)
                    {
                        BackgroundColor = Color.FromHex("8d0301"),
                    };
                }
            });
            tempWizard.Entries = tempEntries;

            // Pushing onto the main page's navigation mirrors the pop in this wizard's close
            // callback.
            await Application.Current.MainPage.Navigation.PushModalAsync(tempWizard);
        }
    }
}
