using System;
using LANROLIA.MobileClient.Resources;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Markup extension that looks a text up in AppResources by its key, in XAML either as
    /// {helpers:Translate Key} or {helpers:Translate Text=Key}. Code calls ProvideValue with a
    /// null service provider, which is allowed: the provider is not used.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<string>
    {
        private static readonly ILogger ClassLog = Log.ForContext<TranslateExtension>();

        /// <summary>
        /// The resource key.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Returns the text of the key in AppResources.Culture (the UI culture when unset); an
        /// unknown key returns the key itself so the gap is visible on screen, and no key gives an
        /// empty text.
        /// </summary>
        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }

            var translation = AppResources.ResourceManager.GetString(Text, AppResources.Culture);
            if (translation == null)
            {
                ClassLog.Warning("No text for resource key {Key}", Text);
                return Text;
            }

            return translation;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
