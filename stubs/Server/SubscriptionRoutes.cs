// Stands in for the LANROLIA backend's push registration API: the device's push token per user
// (api/notificationToken), the alarm-region subscriptions (api/alarmRegionSubscriptions) and
// the test groups (api/testGroup, api/testGroupSubscriptions).
using System;
using System.Linq;
using LANROLIA.MobileClient.Generated;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace LANROLIA.Server
{
    internal static class SubscriptionRoutes
    {
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder secured, ServerState state)
        {
            // The body is a JSON string. A token belongs to one device, so another user who had
            // it loses it; the user's test-group subscriptions move from the old token to the new.
            secured.MapPut("notificationToken", ([FromBody] string token, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    token = string.IsNullOrWhiteSpace(token) ? null : token.Trim();
                    if (token != null)
                    {
                        foreach (var other in state.UsersById.Values.Where(u => u != user && u.NotificationToken == token))
                        {
                            other.NotificationToken = null;
                        }
                        foreach (var subscription in state.TestGroupSubscriptions.Where(s => s.SubscriberUserId == user.Id &&
                                     (string.IsNullOrEmpty(s.NotificationId) || s.NotificationId == user.NotificationToken)))
                        {
                            subscription.NotificationId = token;
                        }
                    }
                    user.NotificationToken = token;
                    Console.WriteLine($"[push] token of {user.Email}: {token ?? "(none)"}");
                    return Results.Ok();
                }
            });

            secured.MapGet("alarmRegionSubscriptions", (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(state.RegionSubscriptions.Where(s => s.UserId == user.Id)
                        .Select(s => new AlarmRegionSubscriptionProxy { Id = s.Id, AlarmRegion = s.AlarmRegion }).ToList(), JsonDefaults.Options);
                }
            });

            // A user has one region: a new subscription replaces the earlier one (the app's
            // unsubscribe often goes out without a token).
            secured.MapPost("alarmRegionSubscriptions", (AlarmRegionSubscriptionCreateProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                if (model == null || string.IsNullOrWhiteSpace(model.AlarmRegion))
                    return Answers.BadRequest("An alarm region is required.");
                lock (state.Sync)
                {
                    state.RegionSubscriptions.RemoveAll(s => s.UserId == user.Id);
                    var subscription = new RegionSubscription
                    {
                        Id = state.NextRegionSubscriptionId++,
                        UserId = user.Id,
                        AlarmRegion = model.AlarmRegion.Trim().ToUpperInvariant(),
                    };
                    state.RegionSubscriptions.Add(subscription);
                    Console.WriteLine($"[push] {user.Email} subscribed to alarm region {subscription.AlarmRegion}");
                    return Answers.Value(subscription.Id);
                }
            });

            // Also accepted without a token: the app's logout clears the token before it sends
            // this. With a token, only the owner (or an administrator) may delete.
            open.MapDelete("alarmRegionSubscriptions/{id:int}", (int id, HttpContext context) =>
            {
                var caller = state.Authenticate(context);
                lock (state.Sync)
                {
                    var subscription = state.RegionSubscriptions.FirstOrDefault(s => s.Id == id);
                    if (subscription == null)
                        return Answers.Value(false);
                    if (caller != null && caller.Id != subscription.UserId && !caller.IsAdmin)
                        return Answers.Forbidden("This subscription belongs to another user.");
                    state.RegionSubscriptions.Remove(subscription);
                    return Answers.Value(true);
                }
            });

            secured.MapGet("testGroup", (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(new TestGroupProxy
                    {
                        // One group per user; it has the owner's number.
                        Id = user.Number,
                        OwnerEmail = user.Email,
                        Subscriptions = state.TestGroupSubscriptions.Where(s => s.OwnerUserId == user.Id).Select(s =>
                        {
                            var subscriber = state.UsersById[s.SubscriberUserId];
                            return new TestGroupSubscriptionInfoProxy { Id = s.Id, SubscriberEmail = subscriber.Email, Nickname = subscriber.Nickname };
                        }).ToList(),
                    }, JsonDefaults.Options);
                }
            });

            secured.MapGet("testGroupSubscriptions", (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(state.TestGroupSubscriptions.Where(s => s.SubscriberUserId == user.Id).Select(s =>
                    {
                        var owner = state.UsersById[s.OwnerUserId];
                        return new TestGroupSubscriptionProxy { Id = s.Id, OwnerEmail = owner.Email, Nickname = owner.Nickname, NotificationId = s.NotificationId };
                    }).ToList(), JsonDefaults.Options);
                }
            });

            // Joins the test group of the user with OwnerEmail; its test alarms then go to
            // NotificationId (else to the subscriber's current push token).
            secured.MapPost("testGroupSubscriptions", (TestGroupSubscriptionProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    var owner = state.FindUserByEmail(model?.OwnerEmail);
                    if (owner == null || owner.IsDisabled)
                        return Answers.BadRequest("There is no user with this e-mail address.");
                    if (owner == user)
                        return Answers.BadRequest("You cannot join your own test group.");
                    if (state.TestGroupSubscriptions.Any(s => s.OwnerUserId == owner.Id && s.SubscriberUserId == user.Id))
                        return Answers.BadRequest("You have already joined this test group.");

                    var subscription = new TestGroupSubscription
                    {
                        Id = state.NextTestGroupSubscriptionId++,
                        OwnerUserId = owner.Id,
                        SubscriberUserId = user.Id,
                        NotificationId = string.IsNullOrWhiteSpace(model.NotificationId) ? user.NotificationToken : model.NotificationId.Trim(),
                    };
                    state.TestGroupSubscriptions.Add(subscription);
                    Console.WriteLine($"[push] {user.Email} joined the test group of {owner.Email}");
                    return Answers.Value(subscription.Id);
                }
            });

            // The subscriber leaves, or the group's owner removes the subscriber.
            secured.MapDelete("testGroupSubscriptions/{id:int}", (int id, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    var subscription = state.TestGroupSubscriptions.FirstOrDefault(s => s.Id == id);
                    if (subscription == null)
                        return Answers.Value(false);
                    if (subscription.SubscriberUserId != user.Id && subscription.OwnerUserId != user.Id)
                        return Answers.Forbidden("Only the subscriber or the group's owner may end this subscription.");
                    state.TestGroupSubscriptions.Remove(subscription);
                    return Answers.Value(true);
                }
            });
        }
    }
}
