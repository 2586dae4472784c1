/*
 * Builds the login page in code: email and password entries with validators and error labels, then
 * links wired to login, forgot-password, reconfirm and back handlers. Styling values come from
 * GetResource, which reads the page's merged dictionaries first, so the three merges must run
 * before any lookup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using MasterDetails.Helpers;
using Xam.Plugin.Validators;

namespace LANROLIA.MobileClient.Views
{
    public partial class LoginPage : ContentPage
    {
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(new ValueDefinitions());
            Resources.MergedDictionaries.Add(new ColorDefinitions());
            Resources.MergedDictionaries.Add(new ColorDefinitionsComplex());

            Title = Translate("LoginPage_Title");

            var grid = new Grid
            {
                BackgroundColor = GetResource<Color>("Color_BG_White"),
                Padding = GetResource<Thickness>("Margin_Default")
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            // E-mail
            var emailLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = GetResource<Color>("Color_Label_OnWhite"),
                FontSize = GetResource<double>("Textsize_Large"),
                Text = Translate("LoginPage_Email")
            };

            EmailInvalid = new Label
            {
                Text = Translate("LoginPage_EmailErrorText"),
                TextColor = GetResource<Color>("Color_Red_Dark"),
                FontSize = GetResource<double>("Textsize_Error"),
                HorizontalOptions = LayoutOptions.Start,
                Margin = PlatformMargin("Margin_ErrorToEntry_iOS", "Margin_ErrorToEntry")
            };

            var emailEntry = new Entry
            {
                Style = GetResource<Style>("DefaultEntry"),
                Keyboard = Keyboard.Email,
                Placeholder = Translate("LoginPage_EmailPlaceholder"),
                PlaceholderColor = GetResource<Color>("Color_Text_OnWhite_Placeholder"),
                TextColor = GetResource<Color>("Color_Text_OnWhite"),
                Margin = PlatformMargin("Margin_EntryToLabel_iOS", "Margin_EntryToLabel")
            };
            emailEntry.SetBinding(Entry.TextProperty, "ConfigMgr.UserInfo.EMail");

            var emailValidator = new RegexValidator();
            emailValidator.SetBinding(RegexValidator.RegexProperty, "EmailRegex");
            emailValidator.SetBinding(ValidatorBase<Entry>.IsValidProperty, EmailValidPropertyName);
            emailValidator.ErrorLabel = EmailInvalid;
            emailEntry.SetValue(Validation.ValidatorProperty, emailValidator);

            var emailStack = new StackLayout();
            emailStack.Children.Add(emailLabel);
            emailStack.Children.Add(emailEntry);
            emailStack.Children.Add(EmailInvalid);

            // Password
            var passwordLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = GetResource<Color>("Color_Label_OnWhite"),
                FontSize = GetResource<double>("Textsize_Large"),
                Text = Translate("LoginPage_Password")
            };

            PasswordInvalid = new Label
            {
                Text = Translate("PersonalInfoEdit_PasswordErrorText"),
                TextColor = GetResource<Color>("Color_Red_Dark"),
                FontSize = GetResource<double>("Textsize_Error"),
                HorizontalOptions = LayoutOptions.Start,
                Margin = PlatformMargin("Margin_ErrorToEntry_iOS", "Margin_ErrorToEntry")
            };

            var passwordEntry = new Entry
            {
                Style = GetResource<Style>("DefaultEntry"),
                Keyboard = Keyboard.Text,
                Placeholder = Translate("LoginPage_PasswordPlaceholder"),
                PlaceholderColor = GetResource<Color>("Color_Text_OnWhite_Placeholder"),
                TextColor = GetResource<Color>("Color_Text_OnWhite"),
                IsPassword = true,
                Margin = PlatformMargin("Margin_EntryToLabel_iOS", "Margin_EntryToLabel")
            };
            passwordEntry.SetBinding(Entry.TextProperty, NewPWDPropertyName);

            var passwordValidator = new CustomValidator();
            passwordValidator.SetBinding(CustomValidator.ValidationFunctionProperty, "PasswordValidate");
            passwordValidator.ErrorLabel = PasswordInvalid;
            passwordEntry.SetValue(Validation.ValidatorProperty, passwordValidator);

            var passwordStack = new StackLayout();
            passwordStack.Children.Add(passwordLabel);
            passwordStack.Children.Add(passwordEntry);
            passwordStack.Children.Add(PasswordInvalid);

            var inputStack = new StackLayout();
            inputStack.Children.Add(emailStack);
            inputStack.Children.Add(passwordStack);
            grid.Children.Add(inputStack);

            // Links
            var linkStack = new StackLayout
            {
                Spacing = GetResource<double>("Spacing_Linklist")
            };
            Grid.SetRow(linkStack, 2);

            var loginLink = CreateLink("LoginPage_Login");
            loginLink.LabelClicked += OnLogin;
            linkStack.Children.Add(loginLink);

            var forgotPasswordLink = CreateLink("LoginPage_ForgotPWD");
            forgotPasswordLink.LabelClicked += OnForgotPassword;
            linkStack.Children.Add(forgotPasswordLink);

            var reconfirmLink = CreateLink("LoginPage_Reconfirm");
            reconfirmLink.LabelClicked += OnReconfirmMail;
            linkStack.Children.Add(reconfirmLink);

            grid.Children.Add(linkStack);

            var backLink = CreateLink("LoginPage_Back");
            Grid.SetRow(backLink, 3);
            backLink.LabelClicked += OnBack;
            grid.Children.Add(backLink);

            Content = grid;
        }

        private LinkLabel CreateLink(string textKey)
        {
            return new LinkLabel
            {
                TextColor = GetResource<Color>("Color_Label_OnWhite"),
                FontSize = GetResource<double>("Textsize_Link"),
                Text = Translate(textKey)
            };
        }

        private Thickness PlatformMargin(string iOSKey, string androidKey)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return GetResource<Thickness>(iOSKey);
                case Device.Android:
                    return GetResource<Thickness>(androidKey);
                default:
                    // Platforms other than iOS and Android get a zero margin.
                    return default(Thickness);
            }
        }

        private T GetResource<T>(string key)
        {
            // Page resources take precedence; otherwise the application's dictionary is used, and
            // a value of another type makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
