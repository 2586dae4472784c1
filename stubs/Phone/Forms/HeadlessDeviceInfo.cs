// Stand-in for a Xamarin.Forms platform's DeviceInfo: a phone in portrait with the screen of PhoneScreen.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    internal class HeadlessDeviceInfo : DeviceInfo
    {
        public const double Scaling = 2.0;

        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(PhoneScreen.Width * Scaling, PhoneScreen.Height * Scaling);

        public override Size ScaledScreenSize => new Size(PhoneScreen.Width, PhoneScreen.Height);

        public override double ScalingFactor => Scaling;
    }
}
