/*
 * A Button that flips a bindable boolean on each click and raises Toggled with the new value. It
 * moves to the "ToggledOn" or "ToggledOff" visual state when the value changes or the button gets
 * a parent.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Controls
{
    [DesignTimeVisible(true)]
    public class ToggleButton : Button
    {
        public event EventHandler<ToggledEventArgs> Toggled;

        public ToggleButton()
        {
            // The flip goes through the IsToggled setter, so the visual state is updated before
            // Toggled fires; setting IsToggled from code or a binding changes the state without
            // raising Toggled.
            Clicked += (sender, args) =>
            {
                IsToggled = !IsToggled;
                Toggled?.Invoke(this, new ToggledEventArgs(IsToggled));
            };
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Each time the button gets a parent, it is put in the visual state that IsToggled holds.
            VisualStateManager.GoToState(this, IsToggled ? "ToggledOn" : "ToggledOff");
        }

        /// <summary>
        /// The default is false, and the callback runs only when the value changes, so the initial
        /// state is applied in OnParentSet.
        /// </summary>
        public static BindableProperty
            IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(ToggleButton), false, BindingMode.OneWay, propertyChanged: OnIsToggledChanged);

        private static void OnIsToggledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (ToggleButton)bindable;
            var isToggled = (bool)newValue;
            VisualStateManager.GoToState(button, isToggled ? "ToggledOn" : "ToggledOff");
        }
    }
}
