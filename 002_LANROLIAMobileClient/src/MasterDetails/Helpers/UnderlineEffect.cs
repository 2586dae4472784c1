/*
 * A routing effect that each platform resolves by the name passed to base.
 */
using Xamarin.Forms;

namespace MasterDetails.Helpers
{
    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect()
            : base("Xamarin.UnderlineEffect")
        {
        }
    }
}
