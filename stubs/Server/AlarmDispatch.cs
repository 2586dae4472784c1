// Stands in for the LANROLIA backend's alarm dispatch to Firebase Cloud Messaging: who gets a
// new alarm, and the data message (keys = the app's AlarmPayload property names) each gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.Server
{
    internal partial class ServerState
    {
        /// <summary>
        /// The region an alarm goes to: the one it names, else the creator's alarm-region
        /// subscription, else the creator's home country. Null when none is known (an alarm of a
        /// logged-out user without a region): then every region's subscribers get it, and their
        /// apps keep it only within MaxSiteDistance of the site.
        /// </summary>
        public string ResolveAlarmRegion(string requestedRegion, UserAccount creator)
        {
            if (!string.IsNullOrWhiteSpace(requestedRegion))
                return requestedRegion.Trim().ToUpperInvariant();
            if (creator == null)
                return null;
            var subscription = RegionSubscriptions.FirstOrDefault(s => s.UserId == creator.Id);
            if (subscription != null)
                return subscription.AlarmRegion;
            return string.IsNullOrEmpty(creator.HomeCountryISO2Char) ? null : creator.HomeCountryISO2Char;
        }

        /// <summary>
        /// Queues the alarm's data message for every device that must get it, the creator's own
        /// left out. A real alarm goes as a direct message to the users assigned to an area that
        /// is running now and contains the site, and to the users subscribed to the alarm's
        /// region. A test alarm goes to the subscribers of the creator's test group.
        /// </summary>
        public void DispatchAlarm(AlarmRecord alarm, bool isTest)
        {
            // token -> direct message?
            var recipients = new Dictionary<string, bool>(StringComparer.Ordinal);
            var creatorToken = alarm.OwnerUserId != null && UsersById.TryGetValue(alarm.OwnerUserId, out var creator) ? creator.NotificationToken : null;

            void AddRecipient(UserAccount user, string token, bool direct)
            {
                if (user == null || user.IsDisabled || user.Id == alarm.OwnerUserId || string.IsNullOrEmpty(token) || token == creatorToken)
                    return;
                if (!recipients.ContainsKey(token))
                    recipients[token] = direct;
            }

            if (isTest)
            {
                foreach (var subscription in TestGroupSubscriptions.Where(s => s.OwnerUserId == alarm.OwnerUserId))
                {
                    UsersById.TryGetValue(subscription.SubscriberUserId, out var subscriber);
                    AddRecipient(subscriber, string.IsNullOrEmpty(subscription.NotificationId) ? subscriber?.NotificationToken : subscription.NotificationId, false);
                }
            }
            else
            {
                var now = DateTime.UtcNow;
                foreach (var area in Areas.Values.Where(a => !a.IsOrganisationUnit && a.TimeStart <= now && a.TimeEnd >= now))
                {
                    if (!Geo.IsInside(alarm.Latitude, alarm.Longitude, Geo.ParsePolygon(area.Polygon)))
                        continue;
                    foreach (var assignment in AreaAssignments.Where(a => a.AreaId == area.Id))
                    {
                        UsersById.TryGetValue(assignment.UserId, out var user);
                        AddRecipient(user, user?.NotificationToken, true);
                    }
                }
                foreach (var subscription in RegionSubscriptions.Where(s => alarm.AlarmRegion == null || string.Equals(s.AlarmRegion, alarm.AlarmRegion, StringComparison.OrdinalIgnoreCase)))
                {
                    UsersById.TryGetValue(subscription.UserId, out var user);
                    AddRecipient(user, user?.NotificationToken, false);
                }
            }

            foreach (var recipient in recipients)
            {
                Outbox.Enqueue(recipient.Key, BuildAlarmMessage(alarm, isTest, recipient.Value));
            }
            alarm.NoOfNotifiedUsers = recipients.Count;
            Console.WriteLine($"[push] {(isTest ? "test alarm" : "alarm")} {alarm.Id} (region {alarm.AlarmRegion ?? "any"}) queued for {recipients.Count} device(s)");
        }

        /// <summary>
        /// The FCM data message: string values, numbers in invariant culture, Type as its integer,
        /// bools as "True"/"False".
        /// </summary>
        public static Dictionary<string, string> BuildAlarmMessage(AlarmRecord alarm, bool isTest, bool isDirectMessage)
        {
            return new Dictionary<string, string>
            {
                ["Id"] = alarm.Id.ToString(CultureInfo.InvariantCulture),
                ["Type"] = ((int)alarm.Type).ToString(CultureInfo.InvariantCulture),
                ["IsTestAlarm"] = isTest.ToString(),
                ["IsDirectMessage"] = isDirectMessage.ToString(),
                ["Latitude"] = alarm.Latitude.ToString(CultureInfo.InvariantCulture),
                ["Longitude"] = alarm.Longitude.ToString(CultureInfo.InvariantCulture),
                ["MaxSiteDistance"] = alarm.MaxSiteDistance.ToString(CultureInfo.InvariantCulture),
                ["SiteAddress"] = alarm.SiteAddress ?? string.Empty,
            };
        }
    }
}
