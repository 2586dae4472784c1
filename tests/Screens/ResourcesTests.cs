/*
 * Checks that the app's resource dictionary holds the keys its pages look up, with the expected
 * types. It also checks that every string in AppResources has text and that the two bool
 * converters map their input as the pages need. StaticResource wraps the dictionary lookup so a
 * missing key fails with its name.
 */
using System.Linq;
using System.Reflection;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace LANROLIA.Tests.Screens
{
    [Collection("Server")]
    public class ResourcesTests
    {
        private readonly ServerFixture m_server;

        public ResourcesTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void TheAppResolvesTheResourceLookupsOfThePages()
        {
            Screen.StartApp(m_server);

            // The pages read colours with the indexer and the rest as StaticResource.
            Assert.Equal(Color.FromHex("#479C36"), (Color)Application.Current.Resources["Color_Green_Dark"]);
            Assert.Equal(new Thickness(20), StaticResource("Margin_Default"));
            Assert.IsType<float>(StaticResource("CallHelp_SliderThumbMargin"));
            Assert.IsType<int>(StaticResource("ButtonCornerRadius_Small"));
            Assert.IsType<Style>(StaticResource("MainScreenOptionButton"));
            // The test alarm colour array must hold Color_Cross then Color_Text_Testalarm, in that
            // order.
            Assert.Equal(new[] { (Color)StaticResource("Color_Cross"), (Color)StaticResource("Color_Text_Testalarm") },
                (Color[])StaticResource("ColorArray_BG_TestAlarm"));
            // The translate extension turns the key CallHelp_Title into its English text even with
            // no service provider.
            Assert.Equal("Call for help", ((IMarkupExtension)new TranslateExtension { Text = "CallHelp_Title" }).ProvideValue(null));

            // Lists every public static string property of AppResources that is null or empty; any
            // such name fails the test.
            var keysWithoutText = typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name);
            Assert.Empty(keysWithoutText);
        }

        private static object StaticResource(string key)
        {
            // TryGetValue is used so a missing key fails with the key's name instead of a bare
            // lookup exception.
            Assert.True(Application.Current.Resources.TryGetValue(key, out var value), key + " not found");
            return value;
        }

        [Fact]
        public void BoolConvertersPickTheTrueEntryAndTakeAnythingElseAsFalse()
        {
            var colors = new[] { Color.White, Color.Yellow };
            var toColor = new BoolToColorConverter();
            // The parameter array holds the false entry at index 0 and the true entry at index 1,
            // and null counts as false.
            Assert.Equal(Color.Yellow, toColor.Convert(true, typeof(Color), colors, null));
            Assert.Equal(Color.White, toColor.Convert(null, typeof(Color), colors, null));

            var toText = new Bool2TextConverter();
            // The parameter is a key prefix; the converter appends True or False and looks the
            // text up in AppResources.
            Assert.Equal(AppResources.CallHelp_Mode_True, toText.Convert(true, typeof(string), "CallHelp_Mode_", null));
            Assert.Equal(AppResources.FirstAiderStatus_ReadyToReceiveAlarms_False,
                toText.Convert(null, typeof(string), "FirstAiderStatus_ReadyToReceiveAlarms_", null));
        }
    }
}
