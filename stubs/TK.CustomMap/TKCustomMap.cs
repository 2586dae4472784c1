// Stand-in for TK.CustomMap's TKCustomMap: a map view without tiles. It holds the region shown, the pins
// and the routes the app binds, and lets the phone's user do what they would do on a map (long-press a
// place, tap a pin or its callout, move the region).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TK.CustomMap.Overlays;
using Xamarin.Forms;

namespace TK.CustomMap
{
    public class TKCustomMap : View
    {
        public static readonly BindableProperty MapRegionProperty =
            BindableProperty.Create(nameof(MapRegion), typeof(MapSpan), typeof(TKCustomMap), null, BindingMode.TwoWay);

        public static readonly BindableProperty PinsProperty =
            BindableProperty.Create(nameof(Pins), typeof(IEnumerable<TKCustomMapPin>), typeof(TKCustomMap), null);

        public static readonly BindableProperty RoutesProperty =
            BindableProperty.Create(nameof(Routes), typeof(IEnumerable<TKRoute>), typeof(TKCustomMap), null);

        public static readonly BindableProperty MapLongPressCommandProperty =
            BindableProperty.Create(nameof(MapLongPressCommand), typeof(ICommand), typeof(TKCustomMap), null);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(TKCustomMapPin), typeof(TKCustomMap), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(TKCustomMap), false);

        public static readonly BindableProperty IsClusteringEnabledProperty =
            BindableProperty.Create(nameof(IsClusteringEnabled), typeof(bool), typeof(TKCustomMap), false);

        public static readonly BindableProperty IsRegionChangeAnimatedProperty =
            BindableProperty.Create(nameof(IsRegionChangeAnimated), typeof(bool), typeof(TKCustomMap), false);

        /// <summary>
        /// The callout of a pin whose callout is clickable was tapped.
        /// </summary>
        public event EventHandler<TKGenericEventArgs<TKCustomMapPin>> CalloutClicked;

        /// <summary>
        /// The user tapped a pin.
        /// </summary>
        public event EventHandler<TKGenericEventArgs<TKCustomMapPin>> PinSelected;

        public MapSpan MapRegion
        {
            get => (MapSpan)GetValue(MapRegionProperty);
            set => SetValue(MapRegionProperty, value);
        }

        public IEnumerable<TKCustomMapPin> Pins
        {
            get => (IEnumerable<TKCustomMapPin>)GetValue(PinsProperty);
            set => SetValue(PinsProperty, value);
        }

        public IEnumerable<TKRoute> Routes
        {
            get => (IEnumerable<TKRoute>)GetValue(RoutesProperty);
            set => SetValue(RoutesProperty, value);
        }

        /// <summary>
        /// Runs with the position the user long-pressed.
        /// </summary>
        public ICommand MapLongPressCommand
        {
            get => (ICommand)GetValue(MapLongPressCommandProperty);
            set => SetValue(MapLongPressCommandProperty, value);
        }

        public TKCustomMapPin SelectedPin
        {
            get => (TKCustomMapPin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool IsClusteringEnabled
        {
            get => (bool)GetValue(IsClusteringEnabledProperty);
            set => SetValue(IsClusteringEnabledProperty, value);
        }

        public bool IsRegionChangeAnimated
        {
            get => (bool)GetValue(IsRegionChangeAnimatedProperty);
            set => SetValue(IsRegionChangeAnimatedProperty, value);
        }

        /// <summary>
        /// The user long-pressed a place on the map.
        /// </summary>
        public void LongPress(Position position)
        {
            var command = MapLongPressCommand;
            if (command != null && command.CanExecute(position))
            {
                command.Execute(position);
            }
        }

        /// <summary>
        /// The user tapped a pin: it becomes the selected pin.
        /// </summary>
        /// <exception cref="ArgumentException">The pin is not on the map.</exception>
        public void TapPin(TKCustomMapPin pin)
        {
            EnsureOnMap(pin);
            SelectedPin = pin;
            PinSelected?.Invoke(this, new TKGenericEventArgs<TKCustomMapPin>(pin));
        }

        /// <summary>
        /// The user tapped the callout of a pin; only a clickable callout of a pin that shows one reacts.
        /// Returns whether it reacted.
        /// </summary>
        public bool TapCallout(TKCustomMapPin pin)
        {
            EnsureOnMap(pin);
            if (!pin.ShowCallout || !pin.IsCalloutClickable)
            {
                return false;
            }
            CalloutClicked?.Invoke(this, new TKGenericEventArgs<TKCustomMapPin>(pin));
            return true;
        }

        /// <summary>
        /// The user moved or zoomed the map.
        /// </summary>
        public void MoveRegion(MapSpan region)
        {
            MapRegion = region ?? throw new ArgumentNullException(nameof(region));
        }

        private void EnsureOnMap(TKCustomMapPin pin)
        {
            if (pin == null || Pins == null || !Pins.Contains(pin))
            {
                throw new ArgumentException("The pin is not on the map", nameof(pin));
            }
        }
    }
}
