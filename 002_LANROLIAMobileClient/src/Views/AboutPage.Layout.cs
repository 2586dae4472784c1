/*
 * Builds the about page in code: merges the resource dictionaries, adds a close toolbar item and
 * fills a two-column grid of translated captions and values; some values are bound to page
 * properties, and link labels are underlined and send taps to page handlers.
 */
using MasterDetails.Helpers;
using Serilog;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    public partial class AboutPage : ContentPage
    {
        private ToolbarItem Close;

        /// <summary>
        /// Bound labels use this page as their binding context, so their paths resolve against this
        /// page's properties; an unresolved path leaves the label empty.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(new ValueDefinitions());
            Resources.MergedDictionaries.Add(new ColorDefinitions());
            Resources.MergedDictionaries.Add(new ColorDefinitionsComplex());

            this.Title = Translate("About_Title");

            Close = new ToolbarItem { Icon = "close_small.png" };
            Close.Clicked += OnClose;
            this.ToolbarItems.Add(Close);

            var stackLayout = new StackLayout
            {
                BackgroundColor = (Color)StaticResource("Color_BG_White"),
                Padding = (Thickness)StaticResource("Margin_Default"),
                Spacing = (double)StaticResource("Spacing_Linklist")
            };

            var labelColor = (Color)StaticResource("Color_Label_OnWhite");
            var textColor = (Color)StaticResource("Color_Text_OnWhite");
            var linkColor = (Color)StaticResource("Color_Text_URLLink");
            var textSize = (double)StaticResource("Textsize_Normal");

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.Children.Add(new Label()
            {
                Text = Translate("About_Version"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 0);
            var versionLabel = new Label()
            {
                TextColor = textColor,
                FontSize = textSize,
                BindingContext = this,
            };
            versionLabel.SetBinding(Label.TextProperty, "Version");
            grid.Children.Add(versionLabel, 1, 0);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_AppURL"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 1);
            var appUrlLabel = new Label()
            {
                TextColor = linkColor,
                FontSize = textSize,
                BindingContext = this,
            };
            appUrlLabel.SetBinding(Label.TextProperty, "AppInfo.AppURL");
            var appUrlUnderline = new UnderlineEffect();
            var appUrlTap = new TapGestureRecognizer();
            appUrlTap.Tapped+= OnAppURLTapped;
            appUrlLabel.Effects.Add(appUrlUnderline);
            appUrlLabel.GestureRecognizers.Add(appUrlTap);
            grid.Children.Add(appUrlLabel, 1, 1);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_Company"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 2);
            var companyLabel = new Label()
            {
                TextColor = textColor,
                FontSize = textSize,
                BindingContext = this
            };
            companyLabel.SetBinding(Label.TextProperty, "AppInfo.Company");
            grid.Children.Add(companyLabel, 1, 2);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_URL"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 3);
            var companyUrlLabel = new Label()
            {
                TextColor = linkColor,
                FontSize = textSize,
                BindingContext = this,

            };
            companyUrlLabel.SetBinding(Label.TextProperty, "AppInfo.CompanyURL");
            var companyUrlUnderline = new UnderlineEffect();
            var companyUrlTap = new TapGestureRecognizer();
            companyUrlTap.Tapped+= OnCompanyURLTapped;
            companyUrlLabel.Effects.Add(companyUrlUnderline);
            companyUrlLabel.GestureRecognizers.Add(companyUrlTap);
            grid.Children.Add(companyUrlLabel, 1, 3);


            grid.Children.Add(new Label()
            {
                Text = Translate("About_SupportedLabel"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 4);
            var supportedUrlLabel = new Label()
            {
                Text = Translate("About_SupportedURL"),
                TextColor = linkColor,
                FontSize = textSize
            };

            var supportedUrlUnderline = new UnderlineEffect();
            var supportedUrlTap = new TapGestureRecognizer();
            supportedUrlTap.Tapped+= OnSupportedURLTapped;
            supportedUrlLabel.Effects.Add(supportedUrlUnderline);
            supportedUrlLabel.GestureRecognizers.Add(supportedUrlTap);
            grid.Children.Add(supportedUrlLabel, 1, 4);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_ManagementSiteLabel"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 5);
            var managementUrlLabel = new Label()
            {
                Text = Translate("About_ManagementSiteURL"),
                TextColor = linkColor,
                FontSize = textSize
            };
            var managementUrlUnderline = new UnderlineEffect();
            var managementUrlTap = new TapGestureRecognizer();
            managementUrlTap.Tapped+= OnManagementURLTapped;
            managementUrlLabel.Effects.Add(managementUrlUnderline);
            managementUrlLabel.GestureRecognizers.Add(managementUrlTap);
            grid.Children.Add(managementUrlLabel, 1, 5);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_LastSyncLabel"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 6);
            var lastSyncLabel = new Label()
            {
                TextColor = textColor,
                FontSize = textSize,
                BindingContext = this
            };
            lastSyncLabel.SetBinding(Label.TextProperty, "LastSync");
            grid.Children.Add(lastSyncLabel, 1, 6);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_NoOfAreasLabel"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 7);
            var noOfAreasLabel = new Label()
            {
                TextColor = textColor,
                FontSize = textSize,
                BindingContext = this
            };
            noOfAreasLabel.SetBinding(Label.TextProperty, "SyncManager.NoOfAvailableAreas");
            grid.Children.Add(noOfAreasLabel, 1, 7);

            grid.Children.Add(new Label()
            {
                Text = Translate("About_NoOfDefibrillatorsLabel"),
                TextColor = labelColor,
                FontSize = textSize
            }, 0, 8);

            var noOfDefibrillatorsLabel = new Label()
            {
                TextColor = textColor,
                FontSize = textSize,
                BindingContext = this

            };
            noOfDefibrillatorsLabel.SetBinding(Label.TextProperty, "SyncManager.NoOfAvailableDefibrillators");
            grid.Children.Add(noOfDefibrillatorsLabel, 1, 8);

            stackLayout.Children.Add(grid);
            this.Content = stackLayout;
        }

        string Translate(string key)
        {
            // Resolved once at build time, so the text does not follow a later language change.
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Page-level merged dictionaries win over application resources; a key missing from both
        /// makes the application dictionary indexer throw.
        /// </summary>
        object StaticResource(string key)
        {
            // Reads the page's merged dictionaries before falling back to the application's
            // resources.
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
