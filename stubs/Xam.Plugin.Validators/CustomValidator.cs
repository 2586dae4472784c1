// Stand-in for Xam.Plugin.Validators' CustomValidator: the entry's text is valid when the app's function
// says so (every text is valid while there is none). Written in XAML as a markup extension
// ({validators:CustomValidator ValidationFunction=..., ErrorLabel=...}) that gives itself.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xam.Plugin.Validators
{
    public class CustomValidator : EntryValidator, IMarkupExtension<CustomValidator>
    {
        public static readonly BindableProperty ValidationFunctionProperty =
            BindableProperty.Create(nameof(ValidationFunction), typeof(Func<string, bool>), typeof(CustomValidator), null,
                propertyChanged: (b, o, n) => ((CustomValidator)b).Validate());

        public Func<string, bool> ValidationFunction
        {
            get => (Func<string, bool>)GetValue(ValidationFunctionProperty);
            set => SetValue(ValidationFunctionProperty, value);
        }

        protected override bool Check(string text)
        {
            var function = ValidationFunction;
            return function == null || function(text);
        }

        public CustomValidator ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
