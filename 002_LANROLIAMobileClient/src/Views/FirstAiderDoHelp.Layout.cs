using System.Collections.Generic;
using MasterDetails.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;

namespace LANROLIA.MobileClient.Views
{
	public partial class FirstAiderDoHelp : ContentPage
	{		
		/// <summary>
		/// Resources must be assigned before any GetStaticResource call, since lookups read this
		/// dictionary first.
		/// </summary>
		private void InitializeComponent()
		{
			var alarmTypeConverter = new AlarmType2TextConverter();
			var stringFormatConverter = new ResourceStringFormatConverter();

			var pageResources = new ResourceDictionary();
			pageResources.MergedDictionaries.Add(new ValueDefinitions());
			pageResources.MergedDictionaries.Add(new ColorDefinitions());
			pageResources.MergedDictionaries.Add(new ColorDefinitionsComplex());
			pageResources.Add("AlarmType2TextConverter", alarmTypeConverter);
			pageResources.Add("ResourceStringFormatConverter", stringFormatConverter);
			Resources = pageResources;

			var mainGrid = new Grid
			{
				BackgroundColor = GetStaticResource<Color>("Color_Green_Dark"),
				Padding = GetStaticResource<Thickness>("Margin_Default")
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

			// Close button
			var closeImage = new Image
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Source = ImageSource.FromFile("close.png"),
				HeightRequest = 30,
				WidthRequest = 30
			};
			Grid.SetRow(closeImage, 0);
			var closeTap = new TapGestureRecognizer();
			closeTap.Tapped += OnCloseTapped;
			closeImage.GestureRecognizers.Add(closeTap);
			mainGrid.Children.Add(closeImage);

			// Intro text
			var introLabel = new Label
			{
				TextColor = GetStaticResource<Color>("Color_Text_OnGreen"),
				FontSize = GetStaticResource<double>("Textsize_Large"),
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.WordWrap,
				Text = Translate("FirstAiderDoHelp_IntroText"),
				HorizontalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(introLabel, 1);
			mainGrid.Children.Add(introLabel);

			// Distance, time to site and alarm type
			var distanceStack = new StackLayout { Spacing = 0 };
			Grid.SetRow(distanceStack, 3);

			var distanceCaptionLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = GetStaticResource<Color>("Color_Label_OnGreen"),
				FontSize = GetStaticResource<double>("Textsize_Large"),
				Text = Translate("FirstAiderDoHelp_Distance")
			};
			distanceStack.Children.Add(distanceCaptionLabel);

			var distanceGrid = new Grid();
			distanceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
			distanceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			distanceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			distanceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var distanceValueLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = GetStaticResource<Color>("Color_Text_OnGreen"),
				FontSize = GetStaticResource<double>("AskForHelp_Distance_FontSize"),
				FontAttributes = FontAttributes.None
			};
			Grid.SetColumn(distanceValueLabel, 0);
			Grid.SetRow(distanceValueLabel, 0);
			Grid.SetRowSpan(distanceValueLabel, 2);
			distanceValueLabel.SetBinding(Label.TextProperty, new Binding("FirstAiderInfo.SiteDistance", converter: stringFormatConverter, converterParameter: "AskForHelp_DistanceValue"));
			distanceGrid.Children.Add(distanceValueLabel);

			var timeToSiteLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.End,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = GetStaticResource<Color>("Color_Text_OnGreen"),
				FontSize = GetStaticResource<double>("Textsize_Large")
			};
			Grid.SetColumn(timeToSiteLabel, 1);
			Grid.SetRow(timeToSiteLabel, 1);
			timeToSiteLabel.SetBinding(Label.TextProperty, new Binding(TimeToSitePropertyName));
			distanceGrid.Children.Add(timeToSiteLabel);

			distanceStack.Children.Add(distanceGrid);

			var alarmTypeLabel = new Label
			{
				TextColor = GetStaticResource<Color>("Color_Text_OnGreen"),
				FontSize = GetStaticResource<double>("Textsize_Large"),
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalTextAlignment = TextAlignment.Start
			};
			alarmTypeLabel.SetBinding(Label.TextProperty, new Binding("ConfigMgr.AlarmType", converter: alarmTypeConverter));
			distanceStack.Children.Add(alarmTypeLabel);

			mainGrid.Children.Add(distanceStack);

			// Site details
			var siteGrid = new Grid();
			Grid.SetRow(siteGrid, 5);
			siteGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
			siteGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			siteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			siteGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			siteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			siteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			siteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var mapLink = new LinkLabel
			{
				TextColor = GetStaticResource<Color>("Color_Text_Link"),
				FontSize = GetStaticResource<double>("Textsize_Link"),
				HorizontalTextAlignment = TextAlignment.Start,
				Text = Translate("FirstAiderDoHelp_Map")
			};
			Grid.SetRow(mapLink, 0);
			Grid.SetColumn(mapLink, 1);
			mapLink.LabelClicked += OnShowMap;
			siteGrid.Children.Add(mapLink);

			var locationStack = new StackLayout { Spacing = 0 };
			Grid.SetRow(locationStack, 2);
			Grid.SetColumn(locationStack, 1);

			var latitudeLabel = new Label
			{
				TextColor = GetStaticResource<Color>("Color_Text_OnRed"),
				FontSize = GetStaticResource<double>("Textsize_Normal"),
				FontAttributes = FontAttributes.Bold
			};
			latitudeLabel.SetBinding(Label.TextProperty, new Binding("FirstAiderInfo.SiteLocation.LatitudeDisplay"));
			locationStack.Children.Add(latitudeLabel);

			var longitudeLabel = new Label
			{
				TextColor = GetStaticResource<Color>("Color_Text_OnRed"),
				FontSize = GetStaticResource<double>("Textsize_Normal"),
				FontAttributes = FontAttributes.Bold,
				Margin = GetStaticResource<Thickness>("FirstAiderDoHelp_Paragraph")
			};
			longitudeLabel.SetBinding(Label.TextProperty, new Binding("FirstAiderInfo.SiteLocation.LongitudeDisplay"));
			locationStack.Children.Add(longitudeLabel);

			var addressLabel = new Label
			{
				TextColor = GetStaticResource<Color>("Color_Text_OnRed"),
				FontSize = GetStaticResource<double>("Textsize_Normal"),
				FontAttributes = FontAttributes.None,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center
			};
			addressLabel.SetBinding(Label.TextProperty, new Binding("FirstAiderInfo.SiteAddress"));
			locationStack.Children.Add(addressLabel);

			siteGrid.Children.Add(locationStack);

			var accidentSiteStack = new StackLayout();
			Grid.SetRow(accidentSiteStack, 2);
			Grid.SetRowSpan(accidentSiteStack, 3);
			Grid.SetColumn(accidentSiteStack, 0);

			var accidentSiteLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = GetStaticResource<Color>("Color_Label_OnGreen"),
				FontSize = GetStaticResource<double>("Textsize_Large"),
				Text = Translate("AskForHelp_AccidentSite")
			};
			accidentSiteStack.Children.Add(accidentSiteLabel);

			var messageScrollView = new ScrollView
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HeightRequest = 140,
				Padding = GetStaticResource<Thickness>("Margin_Default_Small"),
				BackgroundColor = GetStaticResource<Color>("Color_BG_White")
			};
			messageScrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding(HasSiteMessagePropertyName));

			var messageStack = new StackLayout { Spacing = 2 };

			var messageCaptionLabel = new Label
			{
				Text = Translate("AskForHelp_Message"),
				TextColor = GetStaticResource<Color>("Color_Label_OnWhite"),
				FontSize = GetStaticResource<double>("Textsize_Large"),
				FontAttributes = FontAttributes.Bold
			};
			messageStack.Children.Add(messageCaptionLabel);

			var messageLabel = new Label
			{
				TextColor = GetStaticResource<Color>("Color_Label_OnWhite"),
				FontSize = GetStaticResource<double>("Textsize_Normal"),
				LineBreakMode = LineBreakMode.WordWrap
			};
			messageLabel.SetBinding(Label.TextProperty, new Binding("FirstAiderInfo.SiteMessage"));
			messageStack.Children.Add(messageLabel);

			messageScrollView.Content = messageStack;
			accidentSiteStack.Children.Add(messageScrollView);

			siteGrid.Children.Add(accidentSiteStack);

			// Available tools
			var toolsGrid = new Grid { VerticalOptions = LayoutOptions.StartAndExpand };
			Grid.SetRow(toolsGrid, 4);
			Grid.SetColumn(toolsGrid, 1);
			toolsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			toolsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

			var availableToolsLink = new LinkLabel
			{
				TextColor = GetStaticResource<Color>("Color_Text_Link"),
				FontSize = GetStaticResource<double>("Textsize_Link"),
				HorizontalTextAlignment = TextAlignment.Start,
				Text = Translate("FirstAiderDoHelp_AvailableTools")
			};
			Grid.SetRow(availableToolsLink, 0);
			availableToolsLink.LabelClicked += OnAvailableToolsClicked;
			toolsGrid.Children.Add(availableToolsLink);

			var toolsStack = new StackLayout { Orientation = StackOrientation.Horizontal };
			Grid.SetRow(toolsStack, 1);

			var emergencyBoxImage = new Image { Source = ImageSource.FromFile("Tools_emergency_box_white.png") };
			emergencyBoxImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("FirstAiderInfo.EmergencyBoxAvailable"));
			toolsStack.Children.Add(emergencyBoxImage);

			var oxygenImage = new Image
			{
				Source = ImageSource.FromFile("Tools_oxygen_white.png"),
				HeightRequest = 18
			};
			oxygenImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("FirstAiderInfo.O2Available"));
			toolsStack.Children.Add(oxygenImage);

			var defibrillatorImage = new Image { Source = ImageSource.FromFile("Tools_LANROLIA_white.png") };
			defibrillatorImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("FirstAiderInfo.LANROLIAAvailable"));
			toolsStack.Children.Add(defibrillatorImage);

			toolsGrid.Children.Add(toolsStack);
			siteGrid.Children.Add(toolsGrid);
			mainGrid.Children.Add(siteGrid);

			// Site reached
			var siteReachedLink = new LinkLabel
			{
				TextColor = GetStaticResource<Color>("Color_Text_Link"),
				FontSize = GetStaticResource<double>("Textsize_Link"),
				HorizontalTextAlignment = TextAlignment.Center,
				Text = Translate("FirstAiderDoHelp_SiteReached")
			};
			Grid.SetRow(siteReachedLink, 6);
			siteReachedLink.LabelClicked += OnSiteReached;
			mainGrid.Children.Add(siteReachedLink);

			Content = mainGrid;
		}

		/// <summary>
		/// Looks in the page's own Resources first, then the application's; an unknown key throws
		/// KeyNotFoundException, and a value of the wrong type throws InvalidCastException.
		/// </summary>
		private T GetStaticResource<T>(string key)
		{
			object value;
			if (Resources.TryGetValue(key, out value))
				return (T)value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return (T)value;
			throw new KeyNotFoundException(key);
		}

		private static string Translate(string key)
		{
			return new TranslateExtension { Text = key }.ProvideValue(null);
		}
    }
}
