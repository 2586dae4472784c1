/*
 * Builds the test settings page in code. It merges the value and colour dictionaries, then lays
 * out a bound phone entry, an e-mail entry, two navigation buttons and a back link. The e-mail
 * entry's regex validator drives its error label, and the same EmailValidPropertyName binding
 * enables the add button. LookupResource and TranslateKey supply the styles and texts.
 */
using System.Collections.Generic;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
	public partial class TestSettingsPage : ContentPage
	{
		private Label EmailInvalid;

		private void InitializeComponent()
		{
			var resources = new ResourceDictionary();
			Resources = resources;
			resources.MergedDictionaries.Add(new ValueDefinitions());
			resources.MergedDictionaries.Add(new ColorDefinitions());
			resources.MergedDictionaries.Add(new ColorDefinitionsComplex());

			Title = TranslateKey("TestSettings_Title");

			var mainGrid = new Grid();
			mainGrid.BackgroundColor = (Color)LookupResource("Color_BG_White");
			mainGrid.Padding = (Thickness)LookupResource("Margin_Default");
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });

			var mainStack = new StackLayout();
			mainStack.SetValue(Grid.RowProperty, 0);

			EmailInvalid = new Label();
			EmailInvalid.StyleId = "EmailInvalid";

			var phoneNumberLabel = new Label();
			phoneNumberLabel.HorizontalTextAlignment = TextAlignment.Start;
			phoneNumberLabel.TextColor = (Color)LookupResource("Color_Label_OnWhite");
			phoneNumberLabel.FontSize = (double)LookupResource("Textsize_Large");
			phoneNumberLabel.Text = TranslateKey("TestSettings_PhoneNo_Label");
			mainStack.Children.Add(phoneNumberLabel);

			var phoneNumberEntry = new Entry();
			phoneNumberEntry.SetBinding(Entry.TextProperty, new Binding("ConfigMgr.TestSettings.PhoneNumber"));
			phoneNumberEntry.Style = (Style)LookupResource("DefaultEntry");
			phoneNumberEntry.Keyboard = Keyboard.Telephone;
			phoneNumberEntry.Placeholder = TranslateKey("TestSettings_PhoneNo_Placeholder");
			phoneNumberEntry.PlaceholderColor = (Color)LookupResource("Color_Text_OnWhite_Placeholder");
			phoneNumberEntry.TextColor = (Color)LookupResource("Color_Text_OnWhite");
			phoneNumberEntry.Margin = new OnPlatform<Thickness>
			{
				Platforms =
				{
					new On { Platform = new List<string> { "iOS" }, Value = LookupResource("Margin_EntryToLabel_iOS") },
					new On { Platform = new List<string> { "Android" }, Value = LookupResource("Margin_EntryToLabel") }
				}
			};
			mainStack.Children.Add(phoneNumberEntry);

			var addToTestGroupStack = new StackLayout();
			addToTestGroupStack.Margin = (Thickness)LookupResource("Margin_Default_Group_Top");

			var addToTestGroupInputStack = new StackLayout();

			var addToTestGroupLabel = new Label();
			addToTestGroupLabel.Text = TranslateKey("TestSettings_AddToTestGroup_Label");
			addToTestGroupLabel.TextColor = (Color)LookupResource("Color_Label_OnWhite");
			addToTestGroupLabel.FontSize = (double)LookupResource("Textsize_Large");
			addToTestGroupInputStack.Children.Add(addToTestGroupLabel);

			var addToTestGroupEntry = new Entry();
			addToTestGroupEntry.SetBinding(Entry.TextProperty, new Binding { Path = AddMeToTestGroupNamePropertyName });
			addToTestGroupEntry.Style = (Style)LookupResource("DefaultEntry");
			addToTestGroupEntry.VerticalOptions = LayoutOptions.Start;
			addToTestGroupEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
			addToTestGroupEntry.Keyboard = Keyboard.Email;
			addToTestGroupEntry.TextColor = (Color)LookupResource("Color_Text_OnWhite");
			addToTestGroupEntry.Placeholder = TranslateKey("TestSettings_AddToTestGroup_Placeholder");
			addToTestGroupEntry.PlaceholderColor = (Color)LookupResource("Color_Text_OnWhite_Placeholder");

			var emailRegexValidator = new Xam.Plugin.Validators.RegexValidator();
			emailRegexValidator.SetBinding(Xam.Plugin.Validators.RegexValidator.RegexProperty, new Binding { Path = "EmailRegex" });
			emailRegexValidator.SetBinding(Xam.Plugin.Validators.ValidatorBase<Entry>.IsValidProperty, new Binding { Path = EmailValidPropertyName });
			emailRegexValidator.ErrorLabel = EmailInvalid;
			addToTestGroupEntry.SetValue(Xam.Plugin.Validators.Validation.ValidatorProperty, emailRegexValidator);

			addToTestGroupEntry.Margin = new OnPlatform<Thickness>
			{
				Platforms =
				{
					new On { Platform = new List<string> { "iOS" }, Value = LookupResource("Margin_EntryToLabel_iOS") },
					new On { Platform = new List<string> { "Android" }, Value = LookupResource("Margin_EntryToLabel") }
				}
			};
			addToTestGroupInputStack.Children.Add(addToTestGroupEntry);

			EmailInvalid.Text = TranslateKey("TestSettings_EmailErrorText");
			EmailInvalid.TextColor = (Color)LookupResource("Color_Red_Dark");
			EmailInvalid.FontSize = (double)LookupResource("Textsize_Error");
			EmailInvalid.HorizontalOptions = LayoutOptions.Start;
			EmailInvalid.Margin = new OnPlatform<Thickness>
			{
				Platforms =
				{
					new On { Platform = new List<string> { "iOS" }, Value = LookupResource("Margin_ErrorToEntry_iOS") },
					new On { Platform = new List<string> { "Android" }, Value = LookupResource("Margin_ErrorToEntry") }
				}
			};
			addToTestGroupInputStack.Children.Add(EmailInvalid);

			addToTestGroupStack.Children.Add(addToTestGroupInputStack);

			var addToTestGroupButton = new SelectableButton();
			addToTestGroupButton.HeightRequest = (double)LookupResource("Default_Button_Height");
			addToTestGroupButton.SetValue(SelectableButton.ButtonModeProperty, SelectableButton.EButtonMode.eButton);
			addToTestGroupButton.UnselectedBGColor = (Color)LookupResource("Color_Button_OnWhite_BG_Unselected");
			addToTestGroupButton.UnselectedTextColor = (Color)LookupResource("Color_Text_OnWhite");
			addToTestGroupButton.SetValue(SelectableButton.UnselectedImageProperty, (FileImageSource)"add_list");
			addToTestGroupButton.SetValue(SelectableButton.HorizontalTextAlignmentProperty, TextAlignment.Center);
			addToTestGroupButton.SetBinding(VisualElement.IsEnabledProperty, new Binding { Path = EmailValidPropertyName });
			addToTestGroupButton.Text = TranslateKey("TestSettings_AddToTestGroup_Btn");
			addToTestGroupButton.Clicked += OnAddToTestGroup;
			addToTestGroupStack.Children.Add(addToTestGroupButton);

			mainStack.Children.Add(addToTestGroupStack);

			var myRegistrationStack = new StackLayout();
			myRegistrationStack.Margin = (Thickness)LookupResource("Margin_Default_ExtraGroup_Top");
			myRegistrationStack.Spacing = (double)LookupResource("Spacing_Linklist");

			var myRegistrationButton = new SelectableButton();
			myRegistrationButton.HeightRequest = (double)LookupResource("Default_Button_Height");
			myRegistrationButton.SetValue(SelectableButton.ButtonModeProperty, SelectableButton.EButtonMode.eButton);
			myRegistrationButton.UnselectedBGColor = (Color)LookupResource("Color_Button_OnWhite_BG_Unselected");
			myRegistrationButton.UnselectedTextColor = (Color)LookupResource("Color_Text_OnWhite");
			myRegistrationButton.SetValue(SelectableButton.UnselectedImageProperty, (FileImageSource)"registration");
			myRegistrationButton.SetValue(SelectableButton.HorizontalTextAlignmentProperty, TextAlignment.Center);
			myRegistrationButton.Text = TranslateKey("TestSettings_MyRegistration");
			myRegistrationButton.Clicked += OnRegistrations;
			myRegistrationStack.Children.Add(myRegistrationButton);

			var myMembersButton = new SelectableButton();
			myMembersButton.HeightRequest = (double)LookupResource("Default_Button_Height");
			myMembersButton.SetValue(SelectableButton.ButtonModeProperty, SelectableButton.EButtonMode.eButton);
			myMembersButton.UnselectedBGColor = (Color)LookupResource("Color_Button_OnWhite_BG_Unselected");
			myMembersButton.UnselectedTextColor = (Color)LookupResource("Color_Text_OnWhite");
			myMembersButton.SetValue(SelectableButton.UnselectedImageProperty, (FileImageSource)"edit_members");
			myMembersButton.SetValue(SelectableButton.HorizontalTextAlignmentProperty, TextAlignment.Center);
			myMembersButton.Text = TranslateKey("TestSettings_MyMembers");
			myMembersButton.Clicked += OnMembers;
			myRegistrationStack.Children.Add(myMembersButton);

			mainStack.Children.Add(myRegistrationStack);

			mainGrid.Children.Add(mainStack);

			var backLabel = new MasterDetails.Helpers.LinkLabel();
			backLabel.SetValue(Grid.RowProperty, 1);
			backLabel.HorizontalTextAlignment = TextAlignment.Center;
			backLabel.LineBreakMode = LineBreakMode.WordWrap;
			backLabel.TextColor = (Color)LookupResource("Color_Label_OnWhite");
			backLabel.FontSize = (double)LookupResource("Textsize_Link");
			backLabel.Text = TranslateKey("TestSettings_Back");
			backLabel.LabelClicked += OnBack;
			mainGrid.Children.Add(backLabel);

			Content = mainGrid;
		}

		/// <summary>
		/// Looks in the page's own merged dictionaries first, then the application's; returns null
		/// when neither has the key, so the casts at call sites fail for a missing key.
		/// </summary>
		private object LookupResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null
				&& Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		/// <summary>
		/// Evaluates the translate markup extension in code with no service provider, so it must
		/// not need one.
		/// </summary>
		private static string TranslateKey(string key)
		{
			return new TranslateExtension { Text = key }.ProvideValue(null);
		}
	}
}
