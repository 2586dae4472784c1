// Stands in for the LANROLIA backend's area and defibrillator API: api/areas (event areas and
// facilities with their polygons, organisation units), api/areaAssignments (which user belongs to
// which area), and the paged api/defibrillators the app's database sync reads. Changing them is
// for administrators; the seed file fills them at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using LANROLIA.MobileClient.Generated;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace LANROLIA.Server
{
    internal static class AreaRoutes
    {
        /// <summary>
        /// The app reads answers into a 256000-byte buffer; a page of defibrillators stays below
        /// this, leaving room for the brackets.
        /// </summary>
        private const int c_maxPageBytes = 250000;
        private const int c_defaultTake = 100;
        private const int c_maxTake = 200;

        public static void Map(RouteGroupBuilder open, RouteGroupBuilder secured, ServerState state)
        {
            // Without isoDate every area; with it the areas that have not ended at that time.
            open.MapGet("areas", (string isoDate) =>
            {
                if (!TryParseIsoDate(isoDate, out var since))
                    return Answers.BadRequest("isoDate is not an ISO 8601 time.");
                lock (state.Sync)
                {
                    return Results.Json(state.Areas.Values.Where(a => since == null || a.TimeEnd >= since.Value).ToList(), JsonDefaults.Options);
                }
            });

            open.MapGet("areas/{id:int}", (int id) =>
            {
                lock (state.Sync)
                {
                    return state.Areas.TryGetValue(id, out var area) ? Results.Json(area, JsonDefaults.Options) : Answers.NotFound("Unknown area.");
                }
            });

            secured.MapGet("areas/getAllAreasForCurrentUser", (bool? onlyWithPolygon, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    var areaIds = state.AreaAssignments.Where(a => a.UserId == user.Id).Select(a => a.AreaId).ToHashSet();
                    return Results.Json(state.Areas.Values
                        .Where(a => areaIds.Contains(a.Id) && (onlyWithPolygon != true || Geo.ParsePolygon(a.Polygon) != null))
                        .ToList(), JsonDefaults.Options);
                }
            });

            secured.MapPost("areas", (AreaProxy model) =>
            {
                var error = CheckArea(model?.AreaName, model?.TimeStart ?? default, model?.TimeEnd ?? default, model?.Polygon);
                if (error != null)
                    return Answers.BadRequest(error);
                lock (state.Sync)
                {
                    var area = ToArea(state.NextAreaId++, model.AreaName, model.IsOrganisationUnit, model.Type, model.TimeStart, model.TimeEnd,
                        model.Polygon, model.PhoneNumber, model.DoNotSendSMS, model.SMSPhoneNumbers, model.AdditionalAssignedModules);
                    state.Areas[area.Id] = area;
                    return Answers.Value(area.Id);
                }
            }).RequireAdmin();

            secured.MapPut("areas", (AreaUpdateProxy model) =>
            {
                var error = CheckArea(model?.AreaName, model?.TimeStart ?? default, model?.TimeEnd ?? default, model?.Polygon);
                if (error != null)
                    return Answers.BadRequest(error);
                lock (state.Sync)
                {
                    if (!state.Areas.ContainsKey(model.Id))
                        return Answers.NotFound("Unknown area.");
                    state.Areas[model.Id] = ToArea(model.Id, model.AreaName, model.IsOrganisationUnit, model.Type, model.TimeStart, model.TimeEnd,
                        model.Polygon, model.PhoneNumber, model.DoNotSendSMS, model.SMSPhoneNumbers, model.AdditionalAssignedModules);
                    return Results.Ok();
                }
            }).RequireAdmin();

            secured.MapDelete("areas/{id:int}", (int id) =>
            {
                lock (state.Sync)
                {
                    if (!state.Areas.Remove(id))
                        return Answers.NotFound("Unknown area.");
                    state.AreaAssignments.RemoveAll(a => a.AreaId == id);
                    return Results.Ok();
                }
            }).RequireAdmin();

            secured.MapGet("areaAssignments", (int? areaId) =>
            {
                lock (state.Sync)
                {
                    return Results.Json(state.AreaAssignments.Where(a => areaId == null || a.AreaId == areaId).Select(a => new AreaAssignmentProxy
                    {
                        Id = a.Id,
                        AreaId = a.AreaId,
                        UserId = a.UserId,
                        UserEmail = state.UsersById[a.UserId].Email,
                    }).ToList(), JsonDefaults.Options);
                }
            }).RequireAdmin();

            secured.MapPost("areaAssignments", (AreaAssignmentCreateProxy model) =>
            {
                lock (state.Sync)
                {
                    var user = state.FindUserByEmail(model?.UserEmail);
                    if (user == null || !state.Areas.ContainsKey(model.AreaId))
                        return Answers.BadRequest("Unknown area or user.");
                    if (state.AreaAssignments.Any(a => a.AreaId == model.AreaId && a.UserId == user.Id))
                        return Answers.BadRequest("The user is already assigned to this area.");
                    var assignment = new AreaAssignment { Id = state.NextAreaAssignmentId++, AreaId = model.AreaId, UserId = user.Id };
                    state.AreaAssignments.Add(assignment);
                    return Answers.Value(assignment.Id);
                }
            }).RequireAdmin();

            secured.MapPut("areaAssignments", (AreaAssignmentUpdateProxy model) =>
            {
                lock (state.Sync)
                {
                    var assignment = state.AreaAssignments.FirstOrDefault(a => a.Id == model?.Id);
                    if (assignment == null)
                        return Answers.NotFound("Unknown assignment.");
                    var user = state.FindUserByEmail(model.UserEmail);
                    if (user == null || !state.Areas.ContainsKey(model.AreaId))
                        return Answers.BadRequest("Unknown area or user.");
                    assignment.AreaId = model.AreaId;
                    assignment.UserId = user.Id;
                    return Results.Ok();
                }
            }).RequireAdmin();

            // The area the assignment belongs to comes as the query parameter areaId.
            secured.MapDelete("areaAssignments/{id:int}", (int id, int areaId) =>
            {
                lock (state.Sync)
                {
                    return state.AreaAssignments.RemoveAll(a => a.Id == id && a.AreaId == areaId) > 0 ? Results.Ok() : Answers.NotFound("Unknown assignment.");
                }
            }).RequireAdmin();

            // Paged in the order of the ids. With isoDate only what changed after that time,
            // deletions included (IsDeleted); without it every defibrillator there is. A page may
            // hold fewer than take items (at most 200, and under the app's buffer size): the
            // client goes on from skip + the number received until a page is empty.
            open.MapGet("defibrillators", (int? skip, int? take, string isoDate) =>
            {
                if (!TryParseIsoDate(isoDate, out var since))
                    return Answers.BadRequest("isoDate is not an ISO 8601 time.");
                if (skip < 0)
                    return Answers.BadRequest("skip must not be negative.");
                var pageSize = take == null || take <= 0 ? c_defaultTake : Math.Min(take.Value, c_maxTake);

                lock (state.Sync)
                {
                    var candidates = state.Defibrillators.Values
                        .Where(d => since == null ? !d.Data.IsDeleted : d.LastChanged > since.Value)
                        .Skip(skip ?? 0)
                        .Take(pageSize);

                    var page = new List<DefibrillatorProxy>();
                    var bytes = 2;
                    foreach (var defibrillator in candidates)
                    {
                        bytes += JsonSerializer.SerializeToUtf8Bytes(defibrillator.Data, JsonDefaults.Options).Length + 1;
                        if (bytes > c_maxPageBytes && page.Count > 0)
                            break;
                        page.Add(defibrillator.Data);
                    }
                    return Results.Json(page, JsonDefaults.Options);
                }
            });

            secured.MapPost("defibrillators", (DefibrillatorProxy model) =>
            {
                if (model == null || !Geo.IsValidPosition(model.Position))
                    return Answers.BadRequest("The defibrillator needs a valid position.");
                lock (state.Sync)
                {
                    model.Id = state.NextDefibrillatorId++;
                    Normalize(model);
                    state.Defibrillators[model.Id] = new DefibrillatorRecord { Data = model, LastChanged = DateTime.UtcNow };
                    return Answers.Value(model.Id);
                }
            }).RequireAdmin();

            secured.MapPut("defibrillators", (DefibrillatorProxy model) =>
            {
                if (model == null || !Geo.IsValidPosition(model.Position))
                    return Answers.BadRequest("The defibrillator needs a valid position.");
                lock (state.Sync)
                {
                    if (!state.Defibrillators.TryGetValue(model.Id, out var record) || record.Data.IsDeleted)
                        return Answers.NotFound("Unknown defibrillator.");
                    Normalize(model);
                    state.Defibrillators[model.Id] = new DefibrillatorRecord { Data = model, LastChanged = DateTime.UtcNow };
                    return Results.Ok();
                }
            }).RequireAdmin();

            // Kept as a deletion mark, so a sync since an earlier time learns of it.
            secured.MapDelete("defibrillators/{id:int}", (int id) =>
            {
                lock (state.Sync)
                {
                    if (!state.Defibrillators.TryGetValue(id, out var record) || record.Data.IsDeleted)
                        return Answers.NotFound("Unknown defibrillator.");
                    var deleted = Normalize(new DefibrillatorProxy { Id = id, Position = record.Data.Position });
                    deleted.IsDeleted = true;
                    state.Defibrillators[id] = new DefibrillatorRecord { Data = deleted, LastChanged = DateTime.UtcNow };
                    return Results.Ok();
                }
            }).RequireAdmin();
        }

        /// <summary>
        /// The proxies append isoDate unescaped, so the '+' of a time zone offset arrives as a
        /// space. Empty means no filter. Times without a zone are UTC.
        /// </summary>
        public static bool TryParseIsoDate(string text, out DateTime? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text))
                return true;
            if (!DateTime.TryParse(text.Trim().Replace(' ', '+'), CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        /// <summary>
        /// The app's database reads the note lists without a null check.
        /// </summary>
        internal static DefibrillatorProxy Normalize(DefibrillatorProxy defibrillator)
        {
            defibrillator.IsDeleted = false;
            defibrillator.Notes ??= new List<LanguageTextProxy>();
            defibrillator.PositionDescriptions ??= new List<LanguageTextProxy>();
            return defibrillator;
        }

        private static string CheckArea(string name, DateTime timeStart, DateTime timeEnd, string polygon)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "The area needs a name.";
            if (timeEnd < timeStart)
                return "The area ends before it starts.";
            if (!string.IsNullOrWhiteSpace(polygon) && Geo.ParsePolygon(polygon) == null)
                return "The polygon must be \"lat,lon;lat,lon;...\" with at least three points.";
            return null;
        }

        internal static AreaProxy ToArea(int id, string name, bool isOrganisationUnit, AreaType? type, DateTime timeStart, DateTime timeEnd,
            string polygon, string phoneNumber, bool doNotSendSms, List<string> smsNumbers, List<AreaAdditionalModuleType> modules)
        {
            return new AreaProxy
            {
                Id = id,
                AreaName = name.Trim(),
                IsOrganisationUnit = isOrganisationUnit,
                // Organisation units have no type (the app skips them).
                Type = isOrganisationUnit ? null : type,
                TimeStart = ToUtc(timeStart),
                TimeEnd = ToUtc(timeEnd),
                Polygon = string.IsNullOrWhiteSpace(polygon) ? null : polygon.Trim(),
                PhoneNumber = phoneNumber,
                DoNotSendSMS = doNotSendSms,
                SMSPhoneNumbers = smsNumbers ?? new List<string>(),
                AdditionalAssignedModules = modules ?? new List<AreaAdditionalModuleType>(),
            };
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();
        }
    }
}
