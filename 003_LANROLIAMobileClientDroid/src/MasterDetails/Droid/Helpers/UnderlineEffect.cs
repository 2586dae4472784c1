/*
 * A Xamarin.Forms platform effect that underlines a text view's text while attached and removes
 * the underline on detach. The control must be a TextView, or the cast throws.
 */
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MasterDetails.Droid.Helpers
{
    public class UnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var textView = (TextView)Control;        
            textView.PaintFlags |= PaintFlags.UnderlineText;        
        }
        protected override void OnDetached()
        {
            var textView = (TextView)Control;
            textView.PaintFlags &= ~PaintFlags.UnderlineText;        
        }
    }
}
