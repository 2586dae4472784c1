using LANROLIA.MobileClient.Controls;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;

using MasterDetails.Controls;

using Serilog;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    public partial class DetailPageCallHelp : ContentPage
    {
        private Button BtnOptionLock;

        private void InitializeComponent()
        {
            var pageResources = new ResourceDictionary();
            pageResources.MergedDictionaries.Add(new ValueDefinitions());
            pageResources.MergedDictionaries.Add(new ColorDefinitions());
            pageResources.MergedDictionaries.Add(new StyleDefinitions());
            pageResources.MergedDictionaries.Add(new ColorDefinitionsComplex());
            pageResources.Add("BoolToColorConverter", new BoolToColorConverter());
            pageResources.Add("BoolToTextConverter", new Bool2TextConverter());

            Title = TranslateText("CallHelp_Title");
            Resources.Add(pageResources);
            Resources.Add("DesignArray", new[] { "Item One", "Item Two" });

            var mainGrid = new Grid
            {
                BackgroundColor = GetPageResource<Color>("Color_Red_Dark"),
                Padding = GetPageResource<Thickness>("Margin_Default")
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header with intro title, test mode toggle and intro text
            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });

            var introTitleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = GetPageResource<Color>("Color_Text_OnRed"),
                FontSize = GetPageResource<double>("Textsize_Large"),
                FontAttributes = FontAttributes.Bold,
                Text = TranslateText("CallHelp_IntroTitle")
            };
            Grid.SetRow(introTitleLabel, 0);
            Grid.SetColumn(introTitleLabel, 0);
            Grid.SetColumnSpan(introTitleLabel, 2);
            headerGrid.Children.Add(introTitleLabel);

            var testModeToggle = new ToggleButton
            {
                Style = GetPageResource<Style>("MainScreenAlarmToggleButton")
            };
            Grid.SetRow(testModeToggle, 0);
            Grid.SetColumn(testModeToggle, 1);
            testModeToggle.SetBinding(Button.TextProperty, new Binding("ConfigMgr.TestMode",
                converter: GetPageResource<IValueConverter>("BoolToTextConverter"),
                converterParameter: "CallHelp_Mode_"));
            testModeToggle.SetBinding(ToggleButton.IsToggledProperty, new Binding("ConfigMgr.TestMode", BindingMode.TwoWay));
            headerGrid.Children.Add(testModeToggle);

            var introTextLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = GetPageResource<Color>("Color_Text_OnRed"),
                FontSize = GetPageResource<double>("Textsize_Large"),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(introTextLabel, 1);
            Grid.SetColumn(introTextLabel, 0);
            Grid.SetColumnSpan(introTextLabel, 2);
            introTextLabel.SetBinding(Label.TextProperty, IntroTextPropertyName);
            headerGrid.Children.Add(introTextLabel);

            mainGrid.Children.Add(headerGrid);

            // Alarm cross
            var crossGrid = new Grid { Padding = new Thickness(0) };
            Grid.SetRow(crossGrid, 1);
            var crossRow = new RowDefinition();
            crossRow.SetBinding(RowDefinition.HeightProperty, CrossSizePropertyName);
            crossGrid.RowDefinitions.Add(crossRow);
            crossGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var crossColumn = new ColumnDefinition();
            crossColumn.SetBinding(ColumnDefinition.WidthProperty, CrossSizePropertyName);
            crossGrid.ColumnDefinitions.Add(crossColumn);
            crossGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var crossBarGrid = new Grid();
            Grid.SetRow(crossBarGrid, 0);
            Grid.SetColumn(crossBarGrid, 1);
            crossBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            crossBarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var crossBarRow = new RowDefinition();
            crossBarRow.SetBinding(RowDefinition.HeightProperty, CrossBarWidthPropertyName);
            crossBarGrid.RowDefinitions.Add(crossBarRow);
            crossBarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            crossBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            crossBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            crossBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var crossBarColumn = new ColumnDefinition();
            crossBarColumn.SetBinding(ColumnDefinition.WidthProperty, CrossBarWidthPropertyName);
            crossBarGrid.ColumnDefinitions.Add(crossBarColumn);
            crossBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            crossBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            var alarmCircle = new ExtendedShapeView();
            alarmCircle.SetValue(ExtendedShapeView.ShapeTypeProperty, ShapeType.Circle);
            alarmCircle.SetBinding(ExtendedShapeView.StrokeColorProperty, new Binding("ConfigMgr.TestMode",
                converter: GetPageResource<IValueConverter>("BoolToColorConverter"),
                converterParameter: GetPageResource<object>("ColorArray_BG_TestAlarm")));
            alarmCircle.SetValue(ExtendedShapeView.StrokeWidthProperty, 8f);
            Grid.SetColumnSpan(alarmCircle, 5);
            Grid.SetRowSpan(alarmCircle, 5);
            crossBarGrid.Children.Add(alarmCircle);

            var eventStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };
            Grid.SetRow(eventStack, 1);
            Grid.SetColumn(eventStack, 1);
            Grid.SetColumnSpan(eventStack, 3);
            eventStack.SetBinding(VisualElement.IsVisibleProperty, IsWithinEventPropertyName);

            var eventTypeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = GetPageResource<double>("Textsize_Large"),
                TextColor = GetPageResource<Color>("Color_Text_OnRed"),
                HorizontalOptions = LayoutOptions.Center
            };
            eventTypeLabel.SetBinding(Label.TextProperty, EventTypePropertyName);
            eventStack.Children.Add(eventTypeLabel);

            var eventPhoneNumberLabel = new Label
            {
                FontSize = GetPageResource<double>("Textsize_Large"),
                TextColor = GetPageResource<Color>("Color_Text_OnRed"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            eventPhoneNumberLabel.SetBinding(Label.TextProperty, EventPhoneNumberPropertyName);
            eventStack.Children.Add(eventPhoneNumberLabel);

            var eventNameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = GetPageResource<double>("Textsize_Large"),
                TextColor = GetPageResource<Color>("Color_Text_OnRed"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            eventNameLabel.SetBinding(Label.TextProperty, EventNamePropertyName);
            eventStack.Children.Add(eventNameLabel);

            crossBarGrid.Children.Add(eventStack);

            var verticalCrossBar = new ExtendedShapeView();
            Grid.SetColumn(verticalCrossBar, 2);
            verticalCrossBar.SetBinding(Grid.RowProperty, HorzCrossBarRowPropertyName);
            verticalCrossBar.SetBinding(Grid.RowSpanProperty, HorzCorssBarRowSpanPropertyName);
            verticalCrossBar.BackgroundColor = Color.Transparent;
            verticalCrossBar.SetValue(BoxView.CornerRadiusProperty, new CornerRadius(10));
            verticalCrossBar.BackgroundFillColor = GetPageResource<Color>("Color_Cross");
            crossBarGrid.Children.Add(verticalCrossBar);

            var callSlider = new SliderControl();
            Grid.SetRow(callSlider, 2);
            Grid.SetColumn(callSlider, 1);
            Grid.SetColumnSpan(callSlider, 3);
            callSlider.SetValue(SliderControl.SliderCornerRadiusProperty, 10f);
            callSlider.BackgroundStrokeColor = GetPageResource<Color>("Color_Cross");
            callSlider.BackgroundFillColor = GetPageResource<Color>("Color_Cross");
            callSlider.SetValue(SliderControl.UseSlidBackgroundEffectProperty, false);
            callSlider.ThumbColor = GetPageResource<Color>("Color_SliderRed");
            callSlider.ThumbMargin = GetPageResource<float>("CallHelp_SliderThumbMargin");
            callSlider.ThumbShadowColor = GetPageResource<Color>("Color_SliderShadow");
            callSlider.ThumbShadowDistance = GetPageResource<float>("CallHelp_SliderShadowDistance");
            callSlider.SetValue(SliderControl.ThumbImageSourceProperty, ImageSource.FromFile("Symbol_less_white.png"));
            callSlider.SlideRightImageSource = ImageSource.FromFile("Symbol_slide_right.png");
            callSlider.SetBinding(SliderControl.TextRightProperty, CallingTextPropertyName);
            callSlider.TextRightColor = GetPageResource<Color>("Color_Cross_TextRight");
            callSlider.SetValue(SliderControl.TextFontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(SliderControl)));
            callSlider.FillbarColor = GetPageResource<Color>("Color_SliderFillbar");
            callSlider.TextLeft = TranslateText("CallHelp_Slider_TextLeft");
            callSlider.TextLeftColor = GetPageResource<Color>("Color_Cross_TextLeft");
            callSlider.SlideRightCompleted += OnSlideRightCompleted;
            crossBarGrid.Children.Add(callSlider);

            crossGrid.Children.Add(crossBarGrid);
            mainGrid.Children.Add(crossGrid);

            // Options and lock
            var optionsGrid = new Grid();
            Grid.SetRow(optionsGrid, 3);
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var optionsStack = new StackLayout { Margin = new Thickness(4) };

            var closestLanroliaButton = new Button
            {
                Style = GetPageResource<Style>("MainScreenOptionButton"),
                Text = TranslateText("CallHelp_Option_ClosestLANROLIA"),
                ImageSource = ImageSource.FromFile("BtnLANROLIA")
            };
            closestLanroliaButton.Clicked += OnGetClosestLANROLIA;
            optionsStack.Children.Add(closestLanroliaButton);

            var optionButtonsGrid = new Grid();
            optionButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            optionButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var lanroliaMapButton = new Button
            {
                Style = GetPageResource<Style>("MainScreenOptionButton"),
                Text = TranslateText("CallHelp_Option_LANROLIAMap"),
                ImageSource = ImageSource.FromFile("BtnLANROLIALocationWT")
            };
            Grid.SetColumn(lanroliaMapButton, 0);
            lanroliaMapButton.Clicked += OnShowLANROLIAMap;
            optionButtonsGrid.Children.Add(lanroliaMapButton);

            var firstAidersOnlyButton = new Button();
            Grid.SetColumn(firstAidersOnlyButton, 1);
            firstAidersOnlyButton.SetBinding(VisualElement.IsEnabledProperty, "NetworkState.HasDataConnection");
            firstAidersOnlyButton.Style = GetPageResource<Style>("MainScreenOptionButton");
            firstAidersOnlyButton.Text = TranslateText("CallHelp_Option_FirstAidersOnly");
            firstAidersOnlyButton.ImageSource = ImageSource.FromFile("BtnFirstResponder");
            firstAidersOnlyButton.Clicked += OnCallFirstAidersOnly;
            optionButtonsGrid.Children.Add(firstAidersOnlyButton);

            optionsStack.Children.Add(optionButtonsGrid);
            optionsGrid.Children.Add(optionsStack);

            var optionLockButton = new Button
            {
                BackgroundColor = GetPageResource<Color>("Color_Unlock_BG"),
                BorderColor = GetPageResource<Color>("Color_Text_OnRed"),
                CornerRadius = GetPageResource<int>("ButtonCornerRadius_Small"),
                TextColor = GetPageResource<Color>("Color_Text_OnRed"),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                Text = TranslateText("CallHelp_Option_UnlockTap"),
                BorderWidth = 2
            };
            optionLockButton.Clicked += OnOptionLockToggled;
            BtnOptionLock = optionLockButton;
            optionsGrid.Children.Add(optionLockButton);

            mainGrid.Children.Add(optionsGrid);

            var rootGrid = new Grid();
            rootGrid.Children.Add(mainGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// Page resources win over application resources with the same key; a key missing from both
        /// throws, and a value of another type fails the cast.
        /// </summary>
        private T GetPageResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }

        private static string TranslateText(string key)
        {
            // The translation extension is called directly with no service provider, so this works
            // outside XAML.
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
