/*
 * Shows exactly one Xamarin.Forms Shape as the view's content. A change of ShapeType throws the
 * shape away and builds a new one; a change of colour, stroke width or corner radius only restyles
 * the current shape. BuildShape always calls UpdateLook and then SizeCircle, so a new shape picks
 * up every current property. Circles are squared on every layout pass through OnSizeAllocated.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// A filled and outlined shape drawn in shared code with Xamarin.Forms shapes: a box with
    /// rounded corners (CornerRadius), a circle (Circle, CircleIndicator: the largest circle that fits,
    /// centred), an ellipse filling the view (Oval), a triangle or a diamond. The other ShapeType
    /// values draw as box. Colours left at Color.Default are not drawn.
    /// </summary>
    [DesignTimeVisible(true)]
    public class ExtendedShapeView : ContentView
    {
        /// <summary>
        /// Replaced as a whole by BuildShape; UpdateLook and SizeCircle only ever touch the current
        /// instance.
        /// </summary>
        private Shape m_shape;

        /// <summary>
        /// Goes to OnShapeTypeChanged, which rebuilds the shape, unlike the other properties, which
        /// only restyle it.
        /// </summary>
        public static readonly BindableProperty ShapeTypeProperty =
            BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ExtendedShapeView), ShapeType.Box, propertyChanged: OnShapeTypeChanged);

        public ShapeType ShapeType
        {
            get { return (ShapeType)GetValue(ShapeTypeProperty); }
            set { SetValue(ShapeTypeProperty, value); }
        }

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(ExtendedShapeView), Color.Default, propertyChanged: OnLookChanged);

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        /// <summary>
        /// Passed straight to StrokeThickness, so the default of 0 draws no outline even when
        /// StrokeColor is set.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(ExtendedShapeView), 0f, propertyChanged: OnLookChanged);

        public float StrokeWidth
        {
            get { return (float)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }

        public static readonly BindableProperty BackgroundFillColorProperty =
            BindableProperty.Create(nameof(BackgroundFillColor), typeof(Color), typeof(ExtendedShapeView), Color.Default, propertyChanged: OnLookChanged);

        public Color BackgroundFillColor
        {
            get { return (Color)GetValue(BackgroundFillColorProperty); }
            set { SetValue(BackgroundFillColorProperty, value); }
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ExtendedShapeView), 0f, propertyChanged: OnLookChanged);

        /// <summary>
        /// Corner radius of the box shape.
        /// </summary>
        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public ExtendedShapeView()
        {
            // No padding, so the shape gets the view's full allocated size.
            Padding = 0;
            BuildShape();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after the base layout so the circle is squared from the size actually
            // allocated.
            SizeCircle(width, height);
        }

        private static void OnShapeTypeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ExtendedShapeView)bindable).BuildShape();
        }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ExtendedShapeView)bindable).UpdateLook();
        }

        private void BuildShape()
        {
            switch (ShapeType)
            {
                case ShapeType.Circle:
                case ShapeType.CircleIndicator:
                    // Centred so that the square size set by SizeCircle sits in the middle of a
                    // non-square view.
                    m_shape = new Ellipse
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    break;
                case ShapeType.Oval:
                    // Keeps the default fill layout options, so the ellipse stretches to the
                    // view's width and height.
                    m_shape = new Ellipse();
                    break;
                case ShapeType.Triangle:
                    m_shape = new Polygon
                    {
                        Points = new PointCollection { new Point(0.5, 0), new Point(1, 1), new Point(0, 1) },
                        Aspect = Stretch.Fill
                    };
                    break;
                case ShapeType.Diamond:
                    m_shape = new Polygon
                    {
                        Points = new PointCollection { new Point(0.5, 0), new Point(1, 0.5), new Point(0.5, 1), new Point(0, 0.5) },
                        Aspect = Stretch.Fill
                    };
                    break;
                default:
                    m_shape = new Xamarin.Forms.Shapes.Rectangle();
                    break;
            }

            Content = m_shape;
            UpdateLook();
            // Width and Height are still negative before the first layout, so SizeCircle returns
            // and OnSizeAllocated sizes the circle later; after a later type change the new
            // ellipse is sized at once.
            SizeCircle(Width, Height);
        }

        private void UpdateLook()
        {
            // Returns when a look property changes before any shape exists.
            if (m_shape == null)
            {
                return;
            }

            // Color.Default means "not set" and gives a null brush, so nothing is painted.
            m_shape.Fill = BackgroundFillColor == Color.Default ? null : new SolidColorBrush(BackgroundFillColor);
            m_shape.Stroke = StrokeColor == Color.Default ? null : new SolidColorBrush(StrokeColor);
            m_shape.StrokeThickness = StrokeWidth;

            if (m_shape is Xamarin.Forms.Shapes.Rectangle box)
            {
                box.RadiusX = CornerRadius;
                box.RadiusY = CornerRadius;
            }
        }

        /// <summary>
        /// A circle takes the smaller side of the view; the other shapes fill it.
        /// </summary>
        private void SizeCircle(double width, double height)
        {
            if ((ShapeType != ShapeType.Circle && ShapeType != ShapeType.CircleIndicator) || width <= 0 || height <= 0)
            {
                return;
            }

            // For a 200 by 120 view the circle is 120 by 120, centred by its layout options.
            var diameter = Math.Min(width, height);
            m_shape.WidthRequest = diameter;
            m_shape.HeightRequest = diameter;
        }
    }
}
