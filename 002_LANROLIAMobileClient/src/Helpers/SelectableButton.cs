/*
 * Builds a Frame holding a horizontal StackLayout of an Image and a Label, and keeps these child
 * views for its whole life. Every property that affects the look funnels into UpdateLook, which
 * recomputes all the visuals from the current values rather than from what changed. A tap travels
 * from the TapGestureRecognizer through TapCommand to OnTapped, which may flip Selected (and so
 * rerun UpdateLook through its change callback) before raising Clicked. IsEnabled has no callback
 * of its own here, so OnPropertyChanged watches it to update the dimming.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// A button of an optional image and a text on a rounded background. As eButton it only raises
    /// Clicked; as eSwitch a tap also flips Selected (unless AutoToggleSelected is false), and the
    /// selected look (SelectedBGColor, SelectedTextColor, SelectedImage) is shown while Selected is
    /// true. A selected value that is not given falls back to the unselected one. Handlers take no
    /// parameters; they read Selected, which is already flipped when Clicked is raised.
    /// A disabled button is dimmed and raises nothing.
    /// </summary>
    [DesignTimeVisible(true)]
    public class SelectableButton : ContentView
    {
        public enum EButtonMode
        {
            eButton,
            eSwitch
        }

        /// <summary>
        /// An Action with no sender or arguments; handlers read the button's properties instead.
        /// </summary>
        public event Action Clicked;

        /// <summary>
        /// Created once in the constructor around OnTapped; it is public so the gesture's binding
        /// can find it by name.
        /// </summary>
        public ICommand TapCommand { get; }

        private readonly Frame m_frame;
        private readonly StackLayout m_stack;
        private readonly Image m_image;
        private readonly Label m_label;

        /// <summary>
        /// Has no change callback because the mode does not affect the look; it is read only when a
        /// tap arrives.
        /// </summary>
        public static readonly BindableProperty ButtonModeProperty =
            BindableProperty.Create(nameof(ButtonMode), typeof(EButtonMode), typeof(SelectableButton), EButtonMode.eButton);

        public EButtonMode ButtonMode
        {
            get { return (EButtonMode)GetValue(ButtonModeProperty); }
            set { SetValue(ButtonModeProperty, value); }
        }

        /// <summary>
        /// OneWay by default: pages bind it to the setting or model it shows, and the handlers
        /// write that source themselves.
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(nameof(Selected), typeof(bool), typeof(SelectableButton), false, propertyChanged: OnLookChanged);

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// With false, an eSwitch tap only raises Clicked, and the handler or the bound source has
        /// to change Selected.
        /// </summary>
        public static readonly BindableProperty AutoToggleSelectedProperty =
            BindableProperty.Create(nameof(AutoToggleSelected), typeof(bool), typeof(SelectableButton), true);

        public bool AutoToggleSelected
        {
            get { return (bool)GetValue(AutoToggleSelectedProperty); }
            set { SetValue(AutoToggleSelectedProperty, value); }
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SelectableButton), string.Empty, propertyChanged: OnLookChanged);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SelectableButton), TextAlignment.Center, propertyChanged: OnLookChanged);

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        /// <summary>
        /// Also the fallback when Selected is true and SelectedImage is null; when both are null
        /// the image is hidden.
        /// </summary>
        public static readonly BindableProperty UnselectedImageProperty =
            BindableProperty.Create(nameof(UnselectedImage), typeof(ImageSource), typeof(SelectableButton), null, propertyChanged: OnLookChanged);

        public ImageSource UnselectedImage
        {
            get { return (ImageSource)GetValue(UnselectedImageProperty); }
            set { SetValue(UnselectedImageProperty, value); }
        }

        public static readonly BindableProperty SelectedImageProperty =
            BindableProperty.Create(nameof(SelectedImage), typeof(ImageSource), typeof(SelectableButton), null, propertyChanged: OnLookChanged);

        public ImageSource SelectedImage
        {
            get { return (ImageSource)GetValue(SelectedImageProperty); }
            set { SetValue(SelectedImageProperty, value); }
        }

        /// <summary>
        /// Space between the image and the text, applied to the text.
        /// </summary>
        public static readonly BindableProperty ImageToTextMarginProperty =
            BindableProperty.Create(nameof(ImageToTextMargin), typeof(Thickness), typeof(SelectableButton), default(Thickness), propertyChanged: OnLookChanged);

        public Thickness ImageToTextMargin
        {
            get { return (Thickness)GetValue(ImageToTextMarginProperty); }
            set { SetValue(ImageToTextMarginProperty, value); }
        }

        /// <summary>
        /// Used as is whenever the selected colour does not apply, so leaving it at Color.Default
        /// gives the frame its default background.
        /// </summary>
        public static readonly BindableProperty UnselectedBGColorProperty =
            BindableProperty.Create(nameof(UnselectedBGColor), typeof(Color), typeof(SelectableButton), Color.Default, propertyChanged: OnLookChanged);

        public Color UnselectedBGColor
        {
            get { return (Color)GetValue(UnselectedBGColorProperty); }
            set { SetValue(UnselectedBGColorProperty, value); }
        }

        public static readonly BindableProperty SelectedBGColorProperty =
            BindableProperty.Create(nameof(SelectedBGColor), typeof(Color), typeof(SelectableButton), Color.Default, propertyChanged: OnLookChanged);

        public Color SelectedBGColor
        {
            get { return (Color)GetValue(SelectedBGColorProperty); }
            set { SetValue(SelectedBGColorProperty, value); }
        }

        public static readonly BindableProperty UnselectedTextColorProperty =
            BindableProperty.Create(nameof(UnselectedTextColor), typeof(Color), typeof(SelectableButton), Color.Default, propertyChanged: OnLookChanged);

        public Color UnselectedTextColor
        {
            get { return (Color)GetValue(UnselectedTextColorProperty); }
            set { SetValue(UnselectedTextColorProperty, value); }
        }

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SelectableButton), Color.Default, propertyChanged: OnLookChanged);

        public Color SelectedTextColor
        {
            get { return (Color)GetValue(SelectedTextColorProperty); }
            set { SetValue(SelectedTextColorProperty, value); }
        }

        public SelectableButton()
        {
            m_image = new Image
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            m_label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            m_stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { m_image, m_label }
            };
            // Draws the rounded background: corner radius 5 and 10 units of padding left and
            // right, none top and bottom.
            m_frame = new Frame
            {
                HasShadow = false,
                CornerRadius = 5,
                Padding = new Thickness(10, 0),
                Content = m_stack
            };
            Content = m_frame;

            TapCommand = new Command(OnTapped);
            var tapGesture = new TapGestureRecognizer()
            {
                BindingContext = this
            };
            // Bound against this button rather than the inherited binding context, as LinkLabel
            // does, so a page's own context does not take the command away.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(TapCommand));
            GestureRecognizers.Add(tapGesture);

            // Property callbacks fire only on change, so this applies the default look once.
            UpdateLook();
        }

        public void OnTapped(object parameter)
        {
            // OnTapped is public, so this check also covers callers that invoke it directly.
            if (!IsEnabled)
            {
                return;
            }

            if (ButtonMode == EButtonMode.eSwitch && AutoToggleSelected)
            {
                // Set the way a renderer sets a value, which keeps a OneWay binding on Selected
                // alive (a plain SetValue would remove it).
                ((IElementController)this).SetValueFromRenderer(SelectedProperty, !Selected);
            }

            // In eButton mode, or when AutoToggleSelected is false, Selected is still unchanged at
            // this point.
            Clicked?.Invoke();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only IsEnabled is handled here; all the other look properties already reach
            // UpdateLook through OnLookChanged.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateLook();
            }
        }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SelectableButton)bindable).UpdateLook();
        }

        private void UpdateLook()
        {
            var selected = Selected;

            // Example: Selected true, SelectedImage null, UnselectedImage set gives the unselected
            // image; with Selected false the SelectedImage is never used.
            var image = selected && SelectedImage != null ? SelectedImage : UnselectedImage;
            m_image.Source = image;
            m_image.IsVisible = image != null;

            m_label.Text = Text;
            m_label.IsVisible = !string.IsNullOrEmpty(Text);
            // The margin is applied only while an image shows, so a text-only button's text is not
            // pushed aside.
            m_label.Margin = image != null ? ImageToTextMargin : default(Thickness);
            // Color.Default marks "not given" for the selected colour, so a selected button
            // without a SelectedTextColor keeps the unselected one.
            m_label.TextColor = selected && SelectedTextColor != Color.Default ? SelectedTextColor : UnselectedTextColor;

            m_frame.BackgroundColor = selected && SelectedBGColor != Color.Default ? SelectedBGColor : UnselectedBGColor;

            // Positions the whole image-and-text stack inside the frame rather than the text
            // inside the label; any value other than Start or End centres it.
            switch (HorizontalTextAlignment)
            {
                case TextAlignment.Start:
                    m_stack.HorizontalOptions = LayoutOptions.Start;
                    break;
                case TextAlignment.End:
                    m_stack.HorizontalOptions = LayoutOptions.End;
                    break;
                default:
                    m_stack.HorizontalOptions = LayoutOptions.Center;
                    break;
            }

            // Half opacity dims the disabled button; it is restored to full when it is enabled
            // again.
            m_frame.Opacity = IsEnabled ? 1.0 : 0.5;
        }
    }
}
