// Stand-in for Xam.Plugin.Validators' ValidatorBase<T>: a validator attached to a view checks the view's
// text whenever it (or the rule) changes, tells the result through IsValid and shows its error label
// while the text is not valid. It takes over the view's binding context, so its rule can be bound.
using System;
using Xamarin.Forms;

namespace Xam.Plugin.Validators
{
    public abstract class ValidatorBase<T> : BindableObject where T : VisualElement
    {
        /// <summary>
        /// Whether the text is valid; by default written to the bound source.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidatorBase<T>), false, BindingMode.OneWayToSource);

        public static readonly BindableProperty ErrorLabelProperty =
            BindableProperty.Create(nameof(ErrorLabel), typeof(View), typeof(ValidatorBase<T>), null,
                propertyChanged: (b, o, n) => ((ValidatorBase<T>)b).Validate());

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            protected set => SetValue(IsValidProperty, value);
        }

        /// <summary>
        /// Shown while the text is not valid, hidden otherwise.
        /// </summary>
        public View ErrorLabel
        {
            get => (View)GetValue(ErrorLabelProperty);
            set => SetValue(ErrorLabelProperty, value);
        }

        /// <summary>
        /// The view validated, null while not attached.
        /// </summary>
        public T View { get; private set; }

        internal void Attach(T view)
        {
            Detach();
            View = view;
            view.BindingContextChanged += OnViewBindingContextChanged;
            view.PropertyChanged += OnViewPropertyChanged;
            SetInheritedBindingContext(this, view.BindingContext);
            Validate();
        }

        internal void Detach()
        {
            if (View == null)
            {
                return;
            }
            View.BindingContextChanged -= OnViewBindingContextChanged;
            View.PropertyChanged -= OnViewPropertyChanged;
            View = null;
        }

        /// <summary>
        /// The text of the view to check.
        /// </summary>
        protected abstract string GetText(T view);

        /// <summary>
        /// Whether the text follows the rule.
        /// </summary>
        protected abstract bool Check(string text);

        /// <summary>
        /// Checks the view's text now: sets IsValid and shows or hides the error label.
        /// </summary>
        public void Validate()
        {
            if (View == null)
            {
                return;
            }
            var valid = Check(GetText(View) ?? string.Empty);
            IsValid = valid;
            if (ErrorLabel != null)
            {
                ErrorLabel.IsVisible = !valid;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Validate();
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            SetInheritedBindingContext(this, View?.BindingContext);
        }

        private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TextPropertyName)
            {
                Validate();
            }
        }

        /// <summary>
        /// Name of the view's property that holds the text.
        /// </summary>
        protected virtual string TextPropertyName => "Text";
    }
}
