// Stand-in for Xam.Plugin.Validators' Validation: the attached property Validator that puts a validator
// on an entry.
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Xam.Plugin.Validators
{
    public static class Validation
    {
        public static readonly BindableProperty ValidatorProperty =
            BindableProperty.CreateAttached("Validator", typeof(ValidatorBase<Entry>), typeof(Validation), null,
                propertyChanged: OnValidatorChanged);

        /// <summary>
        /// Whether the app has set validation up.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Sets validation up for the app: registers the attached property before any page reads it.
        /// </summary>
        public static void Init()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Validation).TypeHandle);
            IsInitialized = true;
        }

        public static ValidatorBase<Entry> GetValidator(BindableObject view)
        {
            return (ValidatorBase<Entry>)view.GetValue(ValidatorProperty);
        }

        public static void SetValidator(BindableObject view, ValidatorBase<Entry> value)
        {
            view.SetValue(ValidatorProperty, value);
        }

        private static void OnValidatorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Entry entry))
            {
                return;
            }
            (oldValue as ValidatorBase<Entry>)?.Detach();
            (newValue as ValidatorBase<Entry>)?.Attach(entry);
        }
    }
}
