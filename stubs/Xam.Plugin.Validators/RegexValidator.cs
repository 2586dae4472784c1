// Stand-in for Xam.Plugin.Validators' RegexValidator: the entry's text is valid when it matches the
// regular expression (every text is valid while there is none).
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Xam.Plugin.Validators
{
    public class RegexValidator : EntryValidator
    {
        public static readonly BindableProperty RegexProperty =
            BindableProperty.Create(nameof(Regex), typeof(string), typeof(RegexValidator), null,
                propertyChanged: (b, o, n) => ((RegexValidator)b).Validate());

        private static readonly TimeSpan s_matchTimeout = TimeSpan.FromSeconds(1);

        public string Regex
        {
            get => (string)GetValue(RegexProperty);
            set => SetValue(RegexProperty, value);
        }

        protected override bool Check(string text)
        {
            var pattern = Regex;
            return string.IsNullOrEmpty(pattern) || System.Text.RegularExpressions.Regex.IsMatch(text, pattern, RegexOptions.None, s_matchTimeout);
        }
    }
}
