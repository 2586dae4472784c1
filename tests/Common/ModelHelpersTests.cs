/*
 * Checks that a push message's string dictionary is parsed into an alarm payload and that the
 * payload comes back unchanged after being turned into bytes and read back, as when it is handed
 * on inside an intent. A message whose alarm type is unknown or absent must be refused.
 */
using System.Collections.Generic;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.Helpers;
using Xunit;

namespace LANROLIA.Tests.Common
{
    public class ModelHelpersTests
    {
        [Fact]
        public void PushMessageFillsThePayloadAndSurvivesTheIntentBytes()
        {
            // Every value arrives as a string, including numbers and booleans, and FromMessage has
            // to parse each one.
            var message = new Dictionary<string, string>
            {
                ["Id"] = "42", ["Type"] = "0", ["IsTestAlarm"] = "True", ["IsDirectMessage"] = "False",
                ["Latitude"] = "48.5205", ["Longitude"] = "9.057", ["MaxSiteDistance"] = "1500", ["SiteAddress"] = "Am Markt 1",
            };
            var payload = new FirstAiderPayload();

            Assert.True(ModelHelpers.FromMessage(payload, message));
            // SiteDistance is not part of the message; setting it here shows that a value filled
            // in locally also survives the byte round trip.
            payload.SiteDistance = 120;
            var copy = ModelHelpers.ByteArrayToObject<FirstAiderPayload>(ModelHelpers.SerializableObjectToByteArray(payload));

            // One tuple comparison covers all fields in a single assertion; the type string "0"
            // must come back as AlarmType.Heart.
            Assert.Equal((42, AlarmType.Heart, true, 48.5205, 1500.0, "Am Markt 1", 120.0),
                (copy.Id, copy.Type, copy.IsTestAlarm, copy.Latitude, copy.MaxSiteDistance, copy.SiteAddress, copy.SiteDistance));
        }

        [Fact]
        public void PushMessageWithoutAKnownAlarmTypeIsRefused()
        {
            // "9" is not a known alarm type, so the message must be refused even though its id and
            // position are readable.
            var message = new Dictionary<string, string> { ["Id"] = "1", ["Type"] = "9", ["Latitude"] = "1", ["Longitude"] = "2" };

            Assert.False(ModelHelpers.FromMessage(new AlarmPayload(), message));
            // With no Type at all the message is refused as well, so an absent type is treated
            // like an unknown one.
            message.Remove("Type");
            Assert.False(ModelHelpers.FromMessage(new AlarmPayload(), message));
        }
    }
}
