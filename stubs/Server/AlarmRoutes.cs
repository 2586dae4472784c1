// Stands in for the LANROLIA backend's alarm API: api/alarms and api/alarmEngagement, their test
// twins api/testAlarms and api/testAlarmEngagement (a separate store), and the alarms of users
// who are not logged in (guarded by the validation key their app made).
using System;
using System.Linq;
using LANROLIA.MobileClient.Generated;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace LANROLIA.Server
{
    internal static class AlarmRoutes
    {
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder secured, ServerState state)
        {
            MapBook(secured, "alarms", "alarmEngagement", state, state.Alarms);
            MapBook(secured, "testAlarms", "testAlarmEngagement", state, state.TestAlarms);

            open.MapPost("alarms/addUnregisteredUserAlarm", (AlarmUnregisteredProxy model) =>
            {
                if (model == null || !Geo.IsValidPosition(model.Position))
                    return Answers.BadRequest("The alarm needs a valid position.");
                if (!IsUrlSafe(model.ValidationKey))
                    return Answers.BadRequest("The alarm needs a URL-safe validation key.");

                lock (state.Sync)
                {
                    var alarm = state.Alarms.Add(new AlarmRecord
                    {
                        ValidationKey = model.ValidationKey,
                        Type = model.Type,
                        Latitude = model.Position.Latitude,
                        Longitude = model.Position.Longitude,
                        SiteAddress = model.SiteAddress,
                        AlarmMessage = model.AlarmMessage,
                        AlarmRegion = state.ResolveAlarmRegion(model.AlarmRegion, null),
                        MaxSiteDistance = model.MaxSiteDistance > 0 ? model.MaxSiteDistance : state.Settings.MaxSiteDistance,
                        PhoneNumber = model.PhoneNumber,
                    });
                    Console.WriteLine($"[alarm] alarm {alarm.Id} ({alarm.Type}) raised by a user who is not logged in");
                    state.DispatchAlarm(alarm, false);
                    return Answers.Value(alarm.Id);
                }
            });

            open.MapGet("alarms/getUnregisteredAlarm", (int alarmId, string validationKey) =>
            {
                lock (state.Sync)
                {
                    var alarm = FindUnregistered(state, alarmId, validationKey);
                    if (alarm == null)
                        return Answers.NotFound("Unknown alarm or wrong validation key.");
                    return Results.Json(AlarmBook.ToProxy(alarm), JsonDefaults.Options);
                }
            });

            open.MapPut("alarms/updateUnregisteredUserAlarm", (AlarmUpdateUnregisteredProxy model) =>
            {
                lock (state.Sync)
                {
                    var alarm = model == null ? null : FindUnregistered(state, model.Id, model.ValidationKey);
                    if (alarm == null)
                        return Answers.NotFound("Unknown alarm or wrong validation key.");
                    return Update(alarm, model.Type, model.Status, model.Position, model.SiteAddress, model.AlarmMessage);
                }
            });
        }

        private static void MapBook(RouteGroupBuilder secured, string alarms, string engagements, ServerState state, AlarmBook book)
        {
            var kind = book.IsTest ? "test alarm" : "alarm";

            // The caller's own alarms.
            secured.MapGet(alarms, (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(book.OwnedBy(user.Id).Select(AlarmBook.ToProxy).ToList(), JsonDefaults.Options);
                }
            });

            secured.MapGet(alarms + "/getAllExtended", (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(book.OwnedBy(user.Id).Select(AlarmBook.ToExtendedProxy).ToList(), JsonDefaults.Options);
                }
            });

            // Read by every first aider who engaged (polled while the alarm is active).
            secured.MapGet(alarms + "/{id:int}", (int id) =>
            {
                lock (state.Sync)
                {
                    var alarm = book.Find(id);
                    if (alarm == null)
                        return Answers.NotFound($"Unknown {kind}.");
                    return Results.Json(AlarmBook.ToProxy(alarm), JsonDefaults.Options);
                }
            });

            // The creator's view of the first aiders coming.
            secured.MapGet(alarms + "/getExtendedWithId/{id:int}", (int id, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    var alarm = book.Find(id);
                    if (alarm == null)
                        return Answers.NotFound($"Unknown {kind}.");
                    if (alarm.OwnerUserId != user.Id && !user.IsAdmin)
                        return Answers.Forbidden($"Only the creator may follow this {kind}.");
                    return Results.Json(AlarmBook.ToExtendedProxy(alarm), JsonDefaults.Options);
                }
            });

            // The caller becomes the owner; the alarm starts active and goes out at once.
            secured.MapPost(alarms, (AlarmProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                if (model == null || !Geo.IsValidPosition(model.Position))
                    return Answers.BadRequest("The alarm needs a valid position.");

                lock (state.Sync)
                {
                    var alarm = book.Add(new AlarmRecord
                    {
                        OwnerUserId = user.Id,
                        Type = model.Type,
                        Latitude = model.Position.Latitude,
                        Longitude = model.Position.Longitude,
                        SiteAddress = model.SiteAddress,
                        AlarmMessage = model.AlarmMessage,
                        AlarmRegion = state.ResolveAlarmRegion(model.AlarmRegion, user),
                        MaxSiteDistance = model.MaxSiteDistance > 0 ? model.MaxSiteDistance : state.Settings.MaxSiteDistance,
                        Nickname = string.IsNullOrWhiteSpace(model.Nickname) ? user.Nickname : model.Nickname,
                        PhoneNumber = string.IsNullOrWhiteSpace(model.PhoneNumber) ? user.PhoneNumber : model.PhoneNumber,
                    });
                    Console.WriteLine($"[alarm] {kind} {alarm.Id} ({alarm.Type}) raised by {user.Email}");
                    state.DispatchAlarm(alarm, book.IsTest);
                    return Answers.Value(alarm.Id);
                }
            });

            secured.MapPut(alarms, (AlarmUpdateProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    var alarm = model == null ? null : book.Find(model.Id);
                    if (alarm == null)
                        return Answers.NotFound($"Unknown {kind}.");
                    if (alarm.OwnerUserId != user.Id && !user.IsAdmin)
                        return Answers.Forbidden($"Only the creator may change this {kind}.");
                    return Update(alarm, model.Type, model.Status, model.Position, model.SiteAddress, model.AlarmMessage);
                }
            });

            secured.MapGet(engagements + "/{id:int}", (int id, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    var engagement = book.FindEngagement(id);
                    if (engagement == null)
                        return Answers.NotFound("Unknown engagement.");
                    if (engagement.UserId != user.Id && book.Find(engagement.AlarmId).OwnerUserId != user.Id && !user.IsAdmin)
                        return Answers.Forbidden("This engagement belongs to another user.");
                    return Results.Json(AlarmBook.ToProxy(engagement), JsonDefaults.Options);
                }
            });

            // One engagement per alarm and user: a second post (e.g. a decline after "I help")
            // changes the first and answers its id.
            secured.MapPost(engagements, (AlarmEngagementProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                if (model == null)
                    return Answers.BadRequest("No engagement given.");
                if (model.Position != null && !Geo.IsValidPosition(model.Position))
                    return Answers.BadRequest("The position is not valid.");

                lock (state.Sync)
                {
                    var alarm = book.Find(model.AlarmId);
                    if (alarm == null)
                        return Answers.BadRequest($"Unknown {kind}.");
                    if (alarm.Status != AlarmStatus.Active)
                        return Answers.BadRequest($"The {kind} is finished.");
                    if (alarm.OwnerUserId == user.Id)
                        return Answers.BadRequest($"The creator of the {kind} cannot engage in it.");

                    var engagement = book.Engage(alarm, user, model);
                    Console.WriteLine($"[alarm] {user.Email} on {kind} {alarm.Id}: {engagement.Status}");
                    return Answers.Value(engagement.Id);
                }
            });

            secured.MapPut(engagements, (AlarmEngagementUpdateProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                if (model?.Position != null && !Geo.IsValidPosition(model.Position))
                    return Answers.BadRequest("The position is not valid.");

                lock (state.Sync)
                {
                    var engagement = model == null ? null : book.FindEngagement(model.Id);
                    if (engagement == null)
                        return Answers.NotFound("Unknown engagement.");
                    if (engagement.UserId != user.Id)
                        return Answers.Forbidden("This engagement belongs to another user.");
                    if (book.Find(engagement.AlarmId).Status != AlarmStatus.Active)
                        return Answers.BadRequest($"The {kind} is finished.");

                    AlarmBook.Update(engagement, model);
                    return Results.Ok();
                }
            });
        }

        /// <summary>
        /// Null members keep their value. A finished alarm cannot be changed any more; finishing
        /// it again is accepted.
        /// </summary>
        private static IResult Update(AlarmRecord alarm, AlarmType? type, AlarmStatus? status, PositionProxy position, string siteAddress, string alarmMessage)
        {
            if (position != null && !Geo.IsValidPosition(position))
                return Answers.BadRequest("The position is not valid.");
            if (alarm.Status == AlarmStatus.Finished)
            {
                var onlyFinishing = status == AlarmStatus.Finished && type == null && position == null && siteAddress == null && alarmMessage == null;
                return onlyFinishing ? Results.Ok() : Answers.BadRequest("The alarm is finished.");
            }

            AlarmBook.Update(alarm, type, status, position, siteAddress, alarmMessage);
            if (alarm.Status == AlarmStatus.Finished)
                Console.WriteLine($"[alarm] alarm {alarm.Id} finished");
            return Results.Ok();
        }

        private static AlarmRecord FindUnregistered(ServerState state, int alarmId, string validationKey)
        {
            var alarm = state.Alarms.Find(alarmId);
            if (alarm == null || alarm.OwnerUserId != null || string.IsNullOrEmpty(validationKey) || alarm.ValidationKey != validationKey)
                return null;
            return alarm;
        }

        /// <summary>
        /// Only URI-unreserved characters: the app sends the key unescaped in a query string.
        /// </summary>
        private static bool IsUrlSafe(string key)
        {
            return !string.IsNullOrEmpty(key) && key.Length <= 200 &&
                   key.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '~');
        }
    }
}
