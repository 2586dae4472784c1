/*
 * Renders a slide-to-confirm control: a background box, a right-hand label, a fill bar that
 * carries the left label, and a thumb with an offset shadow, stacked in an absolute layout under a
 * near-invisible overlay that receives the pan gesture. Every visual bindable property goes
 * through one static callback to DoOnAnySliderPropertyChanged, which restyles all parts.
 * OnSizeChanged derives the thumb size and slide range, lays the parts out and then snaps the
 * thumb with CorrectThumbPosition. Pan updates go to a rightward or leftward handler chosen by
 * m_leftStart; these drag the thumb and fill bar, snap on release and raise SlideRightCompleted or
 * SlideLeftCompleted. In pulse mode the rightward handler sends the thumb back left, while in
 * static mode it stays on the side reached and SliderIsLeft records that side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using LANROLIA.MobileClient.Helpers;
using System.Threading.Tasks;

namespace MasterDetails.Controls
{
	/// <summary>
	/// Drawing order follows the order of Children: background, right text, fill bar layout, thumb
	/// layout, and finally the gesture overlay, which OnSizeChanged adds on top.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(true)]
	public class SliderControl : AbsoluteLayout
	{
		/// <summary>
		/// In pulse mode a rightward slide fires SlideRightCompleted and the thumb springs back. In
		/// static mode the thumb stays at the right end, and a later leftward slide returns it and
		/// fires SlideLeftCompleted.
		/// </summary>
		public enum ESlideMode
		{
			ePulseMode,
			eStaticMode,
		}

		private ExtendedShapeView m_sliderBackground;

		private PanGestureRecognizer m_panGesture;
		private View m_gestureListener;

		private AbsoluteLayout m_fillbarLayout;
		private ExtendedShapeView m_fillBar;

		private AbsoluteLayout m_thumbLayout;
		private ExtendedShapeView m_thumbShadow;
		private ExtendedShapeView m_thumb;
		private Image m_thumbImage;

		private Image m_slideRightImage;
		private Label m_textRight;

		private Label m_textLeft;

		/// <summary>
		/// True while the thumb rests at the left end. It chooses the pan handler and the snap
		/// target in CorrectThumbPosition, and it is kept in step with SliderIsLeftProperty.
		/// </summary>
		private bool m_leftStart = true;

		/// <summary>
		/// Opacity the background fades to while a drag is in progress, used only when
		/// UseSlidBackgroundEffect is set.
		/// </summary>
		private const double c_fadeEffect = 0.50;
		/// <summary>
		/// Fade duration in milliseconds, for the fade-out at the start of a drag and the fade-back
		/// at its end.
		/// </summary>
		private const uint c_animLength = 50;

		/// <summary>
		/// These are set only in OnSizeChanged and stay zero until the first size change. Example:
		/// Height 60, Width 300, ThumbMargin 10 gives a thumb size of 40, m_maxWidth 280 and
		/// m_maxSlideWidth 240.
		/// </summary>
		private double m_maxWidth;
		private double m_maxSlideWidth;
		private double m_thumbSize;



		#region Bindable Properties

		public static readonly BindableProperty SlideModeProperty =
			 BindableProperty.Create("SlideMode", typeof(ESlideMode), typeof(SliderControl), default(ESlideMode));

		public ESlideMode SlideMode
		{
			get { return (ESlideMode)GetValue( SlideModeProperty ); }
			set
			{
				SetValue( SlideModeProperty, value );
				// Switching to pulse mode through this setter also puts the thumb back on the left
				// end by way of SliderIsLeft.
				if( value == ESlideMode.ePulseMode )
				{
					SliderIsLeft = true;
				}
			}
		}



		/// <summary>
		/// Defaults to true and binds two-way, so a slide by the user that sets it is written back
		/// to a bound source.
		/// </summary>
		public static readonly BindableProperty SliderIsLeftProperty =
			 BindableProperty.Create("SliderIsLeft", typeof(bool), typeof(SliderControl), true, BindingMode.TwoWay, propertyChanged: HandleSliderIsLeftChanged);

		public bool SliderIsLeft
		{
			// The field follows the bindable value, whether code, a binding or the user's slide sets
			// it; a change from outside moves the thumb at once.
			get { return m_leftStart; }
			set { SetValue(SliderIsLeftProperty, value); }
		}

		/// <summary>
		/// Acts only when the new value differs from m_leftStart. The pan handlers update
		/// m_leftStart before they set SliderIsLeft, so their own write leads to no second snap
		/// animation.
		/// </summary>
		private static void HandleSliderIsLeftChanged(BindableObject bindable, object oldValue, object newValue)
		{
			SliderControl sliderControl = (SliderControl)bindable;
			if(sliderControl.m_leftStart != (bool)newValue)
			{
				sliderControl.m_leftStart = (bool)newValue;
				sliderControl.CorrectThumbPosition();
			}
		}



		/// <summary>
		/// Each visual property here uses HandleSliderPropertyChanged, so any single change
		/// restyles every part. UseSlidBackgroundEffect and SlideMode have no callback, because
		/// they are read when a gesture runs.
		/// </summary>
		public static readonly BindableProperty SliderCornerRadiusProperty =
			BindableProperty.Create("SliderCornerRadius", typeof(float), typeof(SliderControl), 10f, propertyChanged: HandleSliderPropertyChanged);

		public float SliderCornerRadius
		{
			get { return (float) GetValue( SliderCornerRadiusProperty ); }
			set { SetValue( SliderCornerRadiusProperty, value ); }
		}


		public static readonly BindableProperty BackgroundStrokeColorProperty =
			BindableProperty.Create("BackgroundStrokeColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color BackgroundStrokeColor
		{
			get { return (Color)GetValue( BackgroundStrokeColorProperty ); }
			set { SetValue( BackgroundStrokeColorProperty, value ); }
		}

		public static readonly BindableProperty BackgroundFillColorProperty =
			BindableProperty.Create("BackgroundFillColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color BackgroundFillColor
		{
			get { return (Color) GetValue( BackgroundFillColorProperty ); }
			set { SetValue( BackgroundFillColorProperty, value ); }
		}


		public static readonly BindableProperty SlideRightImageSourceProperty =
			BindableProperty.Create("SlideRightImageSource", typeof(Xamarin.Forms.ImageSource), typeof(SliderControl), default(Xamarin.Forms.ImageSource), propertyChanged: HandleSliderPropertyChanged);

		[TypeConverterAttribute(typeof(ImageSourceConverter))]
		public Xamarin.Forms.ImageSource SlideRightImageSource
		{
			get { return (Xamarin.Forms.ImageSource)GetValue( SlideRightImageSourceProperty ); }
			set { SetValue( SlideRightImageSourceProperty, value ); }
		}


		public static readonly BindableProperty UseSlidBackgroundEffectProperty =
			BindableProperty.Create("UseSlidBackgroundEffect", typeof(bool), typeof(SliderControl), true);

		public bool UseSlidBackgroundEffect
		{
			get { return (bool)GetValue(UseSlidBackgroundEffectProperty); }
			set { SetValue(UseSlidBackgroundEffectProperty, value); }
		}


		/// <summary>
		/// Both events are raised only after the snap animation and the background fade-back have
		/// finished.
		/// </summary>
		public event EventHandler	SlideRightCompleted;
		public event EventHandler	SlideLeftCompleted;



		/// <summary>
		/// The default is the platform's medium label size, looked up once when the type is
		/// initialised.
		/// </summary>
		public static readonly BindableProperty TextFontSizeProperty =
			BindableProperty.Create("TextFontSize", typeof(double), typeof(SliderControl), Device.GetNamedSize(NamedSize.Medium, typeof(Label)), propertyChanged: HandleSliderPropertyChanged);

		[TypeConverterAttribute(typeof(FontSizeConverter))]
		public double TextFontSize
		{
			get { return (double)GetValue( TextFontSizeProperty ); }
			set { SetValue( TextFontSizeProperty, value ); }
		}


		public static readonly BindableProperty TextLeftProperty =
			BindableProperty.Create("TextLeft", typeof(string), typeof(SliderControl), string.Empty, propertyChanged: HandleSliderPropertyChanged);

		public string TextLeft
		{
			get { return (string)GetValue( TextLeftProperty ); }
			set { SetValue( TextLeftProperty, value ); }
		}


		public static readonly BindableProperty TextLeftColorProperty =
			BindableProperty.Create("TextLeftColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color TextLeftColor
		{
			get { return (Color) GetValue( TextLeftColorProperty ); }
			set { SetValue( TextLeftColorProperty, value ); }
		}


		public static readonly BindableProperty TextRightProperty =
			BindableProperty.Create("TextRight", typeof(string), typeof(SliderControl), string.Empty, propertyChanged: HandleSliderPropertyChanged);

		public string TextRight
		{
			get { return (string)GetValue( TextRightProperty ); }
			set { SetValue( TextRightProperty, value ); }
		}


		public static readonly BindableProperty TextRightColorProperty =
			BindableProperty.Create("TextRightColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color TextRightColor
		{
			get { return (Color)GetValue(TextRightColorProperty); }
			set { SetValue(TextRightColorProperty, value); }
		}


		public static readonly BindableProperty ThumbColorProperty =
			BindableProperty.Create("ThumbColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color ThumbColor
		{
			get { return (Color)GetValue( ThumbColorProperty ); }
			set { SetValue( ThumbColorProperty, value ); }
		}


		public static readonly BindableProperty ThumbRightColorProperty =
			BindableProperty.Create("ThumbRightColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color ThumbRightColor
		{
			get { return (Color)GetValue( ThumbRightColorProperty ); }
			set { SetValue( ThumbRightColorProperty, value ); }
		}


		public static readonly BindableProperty ThumbShadowColorProperty =
			BindableProperty.Create("ThumbShadowColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color ThumbShadowColor
		{
			get { return (Color)GetValue( ThumbShadowColorProperty ); }
			set { SetValue( ThumbShadowColorProperty, value ); }
		}


		/// <summary>
		/// ThumbMargin, ThumbShadowDistance and ThumbImageMargin are read for layout only in
		/// OnSizeChanged and SetFillbarPosition. Changing one therefore restyles the control at
		/// once, but moves parts only at the next size change or drag.
		/// </summary>
		public static readonly BindableProperty ThumbMarginProperty =
			BindableProperty.Create("ThumbMargin", typeof(float), typeof(SliderControl), 10f, propertyChanged: HandleSliderPropertyChanged);

		public float ThumbMargin
		{
			get { return (float)GetValue(ThumbMarginProperty); }
			set { SetValue(ThumbMarginProperty, value); }
		}


		public static readonly BindableProperty ThumbShadowDistanceProperty =
			BindableProperty.Create("ThumbShadowDistance", typeof(float), typeof(SliderControl), 10f, propertyChanged: HandleSliderPropertyChanged);

		public float ThumbShadowDistance
		{
			get { return (float)GetValue( ThumbShadowDistanceProperty ); }
			set { SetValue( ThumbShadowDistanceProperty, value ); }
		}


		public static readonly BindableProperty ThumbImageSourceProperty =
			BindableProperty.Create("ThumbImageSource", typeof(Xamarin.Forms.ImageSource), typeof(SliderControl), default(Xamarin.Forms.ImageSource), propertyChanged: HandleSliderPropertyChanged);

		[TypeConverterAttribute(typeof(ImageSourceConverter))]
		public Xamarin.Forms.ImageSource ThumbImageSource
		{
			get { return (Xamarin.Forms.ImageSource)GetValue( ThumbImageSourceProperty ); }
			set { SetValue( ThumbImageSourceProperty, value ); }
		}


		public static readonly BindableProperty ThumbImageMarginProperty =
			BindableProperty.Create("ThumbImageMargin", typeof(float), typeof(SliderControl), 10f, propertyChanged: HandleSliderPropertyChanged);

		public float ThumbImageMargin
		{
			get { return (float)GetValue(ThumbImageMarginProperty); }
			set { SetValue(ThumbImageMarginProperty, value); }
		}



		public static readonly BindableProperty FillbarColorProperty =
			BindableProperty.Create("FillbarColor", typeof(Xamarin.Forms.Color), typeof(SliderControl), Color.Default, propertyChanged: HandleSliderPropertyChanged);

		public Xamarin.Forms.Color FillbarColor
		{
			get { return (Color)GetValue( FillbarColorProperty ); }
			set { SetValue( FillbarColorProperty, value ); }
		}


		/// <summary>
		/// The constructor subscribes DoOnAnySliderPropertyChanged to this event. Other subscribers
		/// receive the same notice for every visual property change.
		/// </summary>
		public event Action OnAnySliderPropertyChanged;

		#endregion

		/// <summary>
		/// Builds the parts and adds them in drawing order. No styling from the bindable properties
		/// is applied here, so the labels stay black until the first visual property change runs
		/// DoOnAnySliderPropertyChanged.
		/// </summary>
		public SliderControl()
		{
			m_sliderBackground = new ExtendedShapeView();
			this.m_panGesture = new PanGestureRecognizer();
			// A barely opaque overlay that carries the pan recognizer. OnSizeChanged stretches it
			// over the whole control, so a drag anywhere on the control moves the thumb.
			this.m_gestureListener = new ContentView { BackgroundColor = Color.White, Opacity=0.01 };
			this.m_fillbarLayout = new AbsoluteLayout();
			this.m_fillBar = new ExtendedShapeView();
			this.m_thumbLayout = new AbsoluteLayout();
			this.m_thumbShadow = new ExtendedShapeView();
			this.m_thumb = new ExtendedShapeView();
			this.m_textRight = new Label();
			this.m_textLeft = new Label();

			this.m_leftStart = true;

			SizeChanged += OnSizeChanged;
			OnAnySliderPropertyChanged += DoOnAnySliderPropertyChanged;

			m_panGesture.PanUpdated += OnPanGestureUpdated;

			this.m_sliderBackground.ShapeType = ShapeType.Box;
			AbsoluteLayout.SetLayoutFlags( this.m_sliderBackground, AbsoluteLayoutFlags.None);
			this.Children.Add(this.m_sliderBackground);
			
			this.m_textRight.LineBreakMode = LineBreakMode.TailTruncation;
			this.m_textRight.TextColor = Color.Black;
			this.m_textRight.FontAttributes = FontAttributes.None;
			this.m_textRight.VerticalTextAlignment = TextAlignment.Center;
			this.m_textRight.HorizontalTextAlignment = TextAlignment.Center;
			this.Children.Add(this.m_textRight);

			// The left text is a child of the fill bar layout, so it shows and hides with the bar
			// and gets its width from SetFillbarPosition.
			this.Children.Add(this.m_fillbarLayout);
			AbsoluteLayout.SetLayoutFlags( this.m_fillBar, AbsoluteLayoutFlags.None);
			this.m_fillbarLayout.Children.Add(this.m_fillBar);

			this.m_textLeft.LineBreakMode = LineBreakMode.TailTruncation;
			this.m_textLeft.TextColor = Color.Black;
			this.m_textLeft.FontAttributes = FontAttributes.None;
			this.m_textLeft.VerticalTextAlignment = TextAlignment.Center;
			this.m_textLeft.HorizontalTextAlignment = TextAlignment.Start;
			this.m_fillbarLayout.Children.Add(this.m_textLeft);

			this.Children.Add( this.m_thumbLayout );
			this.m_thumbShadow.ShapeType = ShapeType.Box;
			AbsoluteLayout.SetLayoutFlags( this.m_thumbShadow, AbsoluteLayoutFlags.None);
			this.m_thumbLayout.Children.Add(this.m_thumbShadow);

			this.m_thumb.ShapeType = ShapeType.Box;
			AbsoluteLayout.SetLayoutFlags( this.m_thumb, AbsoluteLayoutFlags.None);
			this.m_thumbLayout.Children.Add(this.m_thumb);


			m_gestureListener.GestureRecognizers.Add(m_panGesture);
		}



		private void DoOnAnySliderPropertyChanged()
		{
			this.m_sliderBackground.CornerRadius = this.SliderCornerRadius;
			this.m_sliderBackground.StrokeColor = BackgroundStrokeColor;
			this.m_sliderBackground.BackgroundFillColor = BackgroundFillColor;


			// The slide-right image is created only when a source is set, and it is removed and
			// nulled when the source is cleared. It is inserted right after the right text so it
			// draws above that text and below the fill bar. Its bounds are set only in
			// OnSizeChanged.
			if(SlideRightImageSource == null)
			{
				if(m_slideRightImage != null)
				{
					this.Children.Remove(this.m_slideRightImage);
					this.m_slideRightImage = null;
				}
			}
			else
			{
				if(m_slideRightImage == null)
				{
					m_slideRightImage = new Image();
					this.Children.Insert(this.Children.IndexOf(this.m_textRight) + 1, this.m_slideRightImage);
				}
				this.m_slideRightImage.Source =  SlideRightImageSource;
			}



			this.m_thumbLayout.BackgroundColor = Color.Transparent;
			this.m_thumbShadow.CornerRadius = this.SliderCornerRadius;
			this.m_thumbShadow.BackgroundFillColor = this.ThumbShadowColor;
			this.m_thumbShadow.StrokeColor = Color.Transparent;

			this.m_thumb.CornerRadius = this.SliderCornerRadius;
			// The right-hand colour stays while the thumb rests on the right end.
			this.m_thumb.BackgroundFillColor = (!this.m_leftStart && ThumbRightColor != Color.Default) ? this.ThumbRightColor : this.ThumbColor;
			this.m_thumb.StrokeColor = Color.Transparent;

			// Like the slide-right image, the thumb image is created and removed on demand. It is
			// added last in the thumb layout so it draws over the thumb.
			if(this.ThumbImageSource == null)
			{
				if(m_thumbImage != null)
				{
					this.m_thumbLayout.Children.Remove(this.m_thumbImage);
					this.m_thumbImage = null;
				}
			}
			else
			{
				if(m_thumbImage == null)
				{
					m_thumbImage = new Image();
					this.m_thumbLayout.Children.Add(this.m_thumbImage);
				}
				this.m_thumbImage.Source = this.ThumbImageSource;
			}



			this.m_textRight.Text = TextRight;
			this.m_textRight.TextColor = TextRightColor;
			this.m_textRight.FontSize = TextFontSize;

			this.m_fillBar.CornerRadius = this.SliderCornerRadius;
			this.m_fillBar.BackgroundFillColor = this.FillbarColor;
			this.m_fillBar.StrokeColor = FillbarColor;

			this.m_textLeft.Text = TextLeft;
			this.m_textLeft.TextColor = TextLeftColor;
			this.m_textLeft.FontSize = TextFontSize;

		}



		/// <summary>
		/// Worked example with Height 60, Width 300, ThumbMargin 10 and ThumbShadowDistance 10: the
		/// thumb size is 40 and right = 10+40+10+10 = 70. With a slide-right image, the image sits
		/// at x 70 with width 40, right becomes 120, and the right text spans from 120 with width
		/// 180.
		/// </summary>
		private void OnSizeChanged(object sender, EventArgs e)
		{
			this.m_thumbSize = Height - 2 * ThumbMargin;
			this.m_maxWidth = Width - 2 * ThumbMargin;
			this.m_maxSlideWidth = this.m_maxWidth - this.m_thumbSize;

			AbsoluteLayout.SetLayoutBounds(this.m_sliderBackground, new Rectangle(0, 0, Width, Height));

			// The right text starts behind the thumb, or behind the slide-right image when there is one.
			double right = ThumbMargin + this.m_thumbSize + ThumbShadowDistance + ThumbMargin;
			if(this.m_slideRightImage != null)
			{
				AbsoluteLayout.SetLayoutBounds(this.m_slideRightImage, new Rectangle(right, ThumbMargin, this.m_thumbSize, Height - 2 * ThumbMargin));
				right += this.m_thumbSize + ThumbMargin;
			}
			AbsoluteLayout.SetLayoutBounds(this.m_textRight, new Rectangle(right, ThumbMargin, Width - right, Height - 2* ThumbMargin));


			// The thumb layout is enlarged by ThumbShadowDistance so the shadow, offset down and
			// right and added before the thumb, fits behind it.
			AbsoluteLayout.SetLayoutBounds( this.m_thumbLayout, new Rectangle( ThumbMargin, ThumbMargin, this.m_thumbSize + ThumbShadowDistance, this.m_thumbSize + ThumbShadowDistance) );
			AbsoluteLayout.SetLayoutBounds(this.m_thumbShadow, new Rectangle(ThumbShadowDistance, ThumbShadowDistance, this.m_thumbSize, this.m_thumbSize));
			AbsoluteLayout.SetLayoutBounds(this.m_thumb, new Rectangle(0, 0, this.m_thumbSize, this.m_thumbSize));


			// Proportional bounds (0,0,1,1) with the All flag make the overlay cover the whole
			// control. Adding it after the other children places it above the thumb, so it
			// receives the touches.
			AbsoluteLayout.SetLayoutFlags( m_gestureListener, AbsoluteLayoutFlags.All );
			AbsoluteLayout.SetLayoutBounds( m_gestureListener, new Rectangle( 0, 0, 1, 1 ) );
			this.Children.Add(m_gestureListener);


			if(this.m_thumbImage != null)
			{
				AbsoluteLayout.SetLayoutBounds(this.m_thumbImage, new Rectangle(this.ThumbImageMargin, this.ThumbImageMargin, this.m_thumbSize - 2 * this.ThumbImageMargin, this.m_thumbSize - 2 * this.ThumbImageMargin));
			}


			// Snaps the thumb to the side given by m_leftStart, using the dimensions just
			// computed.
			CorrectThumbPosition();
		}



		/// <summary>
		/// Snaps the thumb to its resting end in 100 ms. The fill bar is hidden and emptied, or
		/// filled to m_maxWidth, before the animation, while the thumb colour changes only after
		/// it. Being async void, callers do not wait for it. Example: with m_maxWidth 280 the
		/// right-side fill bar is 279 wide.
		/// </summary>
		private async void CorrectThumbPosition()
		{
			double posX;
			Color thumbColor;

			if(this.m_leftStart)
			{
				posX = 0;
				this.m_fillbarLayout.IsVisible = false;
				SetFillbarPosition(0);
				thumbColor = this.ThumbColor;
			}
			else
			{

				posX = this.m_maxSlideWidth;
				SetFillbarPosition(this.m_maxWidth);
				this.m_fillbarLayout.IsVisible = true;
				if(ThumbRightColor != Color.Default)
				{
					thumbColor = this.ThumbRightColor;
				}
				else
				{
					thumbColor = this.ThumbColor;
				}
			}

			await Task.WhenAll(
				 m_thumbLayout.TranslateTo( posX, 0, 100, Easing.CubicIn )
			);

			this.m_thumb.BackgroundFillColor = thumbColor;

			// Makes the layout apply the bounds just set on the fill bar and its children.
			UpdateChildrenLayout();
		}



		/// <summary>
		/// Sizes the fill bar from the left inset. Example: a drag at posX 100 with
		/// SliderCornerRadius 10 passes width 110, so the bar is 109 wide from x = ThumbMargin and
		/// reaches 9 under the thumb, which starts at ThumbMargin + 100. The inner parts take
		/// m_fillbarLayout.Height from its current layout.
		/// </summary>
		private void SetFillbarPosition(double width)
		{
			AbsoluteLayout.SetLayoutBounds(m_fillbarLayout, new Rectangle(ThumbMargin, ThumbMargin, width - 1, Height - 2*ThumbMargin));
			AbsoluteLayout.SetLayoutBounds(m_fillBar, new Rectangle(0, 0, width - 1, m_fillbarLayout.Height));
			AbsoluteLayout.SetLayoutBounds(m_textLeft, new Rectangle(0, 0, width - 1, m_fillbarLayout.Height));
		}



		/// <summary>
		/// The handler is chosen on every update. Because a completed static-mode slide flips
		/// m_leftStart, the next gesture goes to the other handler.
		/// </summary>
		private void OnPanGestureUpdated( object sender, PanUpdatedEventArgs e )
		{
			if(m_leftStart)
			{
				HandlePanningRight(e);
			}
			else
			{
				HandlePanningLeft(e);
			}
		}


		/// <summary>
		/// In async void handlers the Started case awaits the fade before showing the fill bar, and
		/// the Running and Completed updates arrive without waiting for it.
		/// </summary>
		private async void HandlePanningRight(PanUpdatedEventArgs e)
		{
			switch(e.StatusType)
			{
				case GestureStatus.Started:
					if(UseSlidBackgroundEffect)
					{
						// Halbtransparent werden
						await m_sliderBackground.FadeTo( c_fadeEffect, c_animLength );
					}
					m_fillbarLayout.IsVisible = true;

					break;
				case GestureStatus.Running:

					// The drag offset is clamped to [0, m_maxSlideWidth]. Example with a range of
					// 240: a TotalX of 300 gives 240 and -20 gives 0.
					double posX = Math.Max(0, e.TotalX);
					if(posX > m_maxSlideWidth)
					{
						posX = m_maxSlideWidth;
					}

					m_thumbLayout.TranslationX = posX;
					SetFillbarPosition( posX + SliderCornerRadius );

					break;
				case GestureStatus.Completed:
					// A slide counts as complete when it ends within 10 of the right end. With
					// m_maxSlideWidth 240, an end at 230 counts and one at 229 does not.
					double posXEnd = m_thumbLayout.TranslationX;

					// In pulse mode the thumb and fill bar are reset whatever the distance,
					// m_leftStart stays true, and the event fires after the return animation only
					// if the right end was reached.
					if(SlideMode == ESlideMode.ePulseMode)
					{
						SetFillbarPosition(0);
						m_fillbarLayout.IsVisible = false;

						await Task.WhenAll(
							m_sliderBackground.FadeTo( 1, c_animLength ),
							m_thumbLayout.TranslateTo( 0, 0, 100, Easing.CubicIn)
						);

						if(posXEnd >= (m_maxSlideWidth - 10))
						{
							SlideRightCompleted?.Invoke(this, EventArgs.Empty);
						}

					}
					else
					{
						double posXEndTarget = 0;
						bool slideCompleted = false;

						if(posXEnd >= m_maxSlideWidth - 10)
						{
							posXEndTarget = this.m_maxSlideWidth;
							m_fillbarLayout.IsVisible = true;
							SetFillbarPosition( m_maxSlideWidth + SliderCornerRadius );

							if(ThumbRightColor != Color.Default)
							{
								m_thumb.BackgroundFillColor = this.ThumbRightColor;
							}
							// m_leftStart is set before SliderIsLeft so the change callback sees
							// no difference and starts no CorrectThumbPosition animation on top of
							// the one below.
							m_leftStart = false;
							SliderIsLeft = false;

							slideCompleted = true;
						}
						else
						{
							posXEndTarget = 0;
							m_fillbarLayout.IsVisible = false;
							SetFillbarPosition( 0 );
						}

						await Task.WhenAll(
							m_sliderBackground.FadeTo( 1, c_animLength ),
							m_thumbLayout.TranslateTo( posXEndTarget, 0, 100, Easing.CubicIn)
						);

						if(slideCompleted)
						{
							SlideRightCompleted?.Invoke(this, EventArgs.Empty);
						}
					}

					break;

			}
		}


		/// <summary>
		/// Handles a drag back from the right end. It does not check SlideMode and reaches the left
		/// end only when released near it.
		/// </summary>
		private async void HandlePanningLeft(PanUpdatedEventArgs e)
		{
			switch(e.StatusType)
			{
				case GestureStatus.Started:
					if(UseSlidBackgroundEffect)
					{
						// Halbtransparent werden
						await m_sliderBackground.FadeTo( c_fadeEffect, c_animLength );
					}
					m_fillbarLayout.IsVisible = true;

					break;
				case GestureStatus.Running:

					// TotalX is negative when moving left, so the thumb position is counted back
					// from the right end. Example: 240 + (-100) = 140, clamped to [0,
					// m_maxSlideWidth].
					double posX = Math.Max(0, m_maxSlideWidth + e.TotalX);

					if(posX > m_maxSlideWidth)
					{
						posX = m_maxSlideWidth;
					}

					m_thumbLayout.TranslationX = posX;
					SetFillbarPosition( posX + SliderCornerRadius );

					break;
				case GestureStatus.Completed:

					double currentThumbPosX = m_thumbLayout.TranslationX;

					double posXEndTarget = 0;
					bool slideCompleted = false;

					// A release within 10 of the left end returns the thumb left, restores
					// ThumbColor and raises SlideLeftCompleted. Any other release snaps it back
					// right with a full-width fill bar.
					if(currentThumbPosX <= 10)
					{
						posXEndTarget = 0;
						// This follows the same order as the rightward handler, so the
						// SliderIsLeft callback finds nothing changed.
						m_leftStart = true;
						SliderIsLeft = true;
						m_fillbarLayout.IsVisible = false;
						SetFillbarPosition( 0 );

						m_thumb.BackgroundFillColor = this.ThumbColor;

						slideCompleted = true;

					}
					else
					{
						posXEndTarget = this.m_maxSlideWidth;
						m_fillbarLayout.IsVisible = true;
						SetFillbarPosition( this.m_maxWidth );
					}


					await Task.WhenAll(
						m_sliderBackground.FadeTo( 1, c_animLength ),
						m_thumbLayout.TranslateTo( posXEndTarget, 0, 100, Easing.CubicIn)
					);

					if(slideCompleted)
					{
						SlideLeftCompleted?.Invoke(this, EventArgs.Empty);
					}

					break;

			}
		}




		/// <summary>
		/// One callback shared by all visual properties. It ignores the old and new values and
		/// restyles the whole control through the instance event.
		/// </summary>
		private static void HandleSliderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			SliderControl sliderControl = (SliderControl)bindable;
			sliderControl.OnAnySliderPropertyChanged?.Invoke();
		}

	}
}
