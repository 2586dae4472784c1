// Stands in for the LANROLIA backend's account API (ASP.NET Identity behind Web API): the
// form-encoded password login at the root (POST Token) and api/account/*. The links the real
// server would mail (confirm the e-mail address, reset the password) are printed on the console
// and served under /account/.
using System;
using System.Collections.Generic;
using System.Linq;
using LANROLIA.MobileClient.Generated;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;

namespace LANROLIA.Server
{
    internal static class AccountRoutes
    {
        // LoginProxy matches these two texts exactly (LoginIncorrect, EmailNotConfirmed).
        public const string c_loginIncorrect = "The user name or password is incorrect.";
        public const string c_emailNotConfirmed = "Email is not confirmed";
        public const string c_userDisabled = "The user account is disabled.";

        public static void Map(WebApplication app, RouteGroupBuilder open, RouteGroupBuilder secured, ServerState state)
        {
            app.MapPost("Token", async (HttpContext context) =>
            {
                if (!context.Request.HasFormContentType)
                    return TokenError("invalid_request", "The request must be sent form-url-encoded.");

                var form = await context.Request.ReadFormAsync();
                if (form["grant_type"] != "password")
                    return TokenError("unsupported_grant_type", "Only the password grant is supported.");

                lock (state.Sync)
                {
                    var user = state.FindUserByEmail(form["username"]);
                    if (user == null || !state.CheckPassword(user, form["password"]))
                        return TokenError("invalid_grant", c_loginIncorrect);
                    if (user.IsDisabled)
                        return TokenError("invalid_grant", c_userDisabled);
                    if (!user.EmailConfirmed)
                        return TokenError("invalid_grant", c_emailNotConfirmed);

                    var token = state.IssueToken(user);
                    Console.WriteLine($"[account] {user.Email} logged in");
                    return Results.Json(new Dictionary<string, object>
                    {
                        ["access_token"] = token.Value,
                        ["token_type"] = "bearer",
                        ["expires_in"] = (long)(token.ExpiresUtc - DateTime.UtcNow).TotalSeconds,
                        ["userName"] = user.Email,
                    }, JsonDefaults.Options);
                }
            });

            open.MapPost("account/register", (RegisterBindingModelProxy model, HttpContext context) =>
            {
                if (model == null || !ServerState.IsValidEmail(model.Email))
                    return Answers.BadRequest("A valid e-mail address is required.");
                if (!ServerState.IsValidPassword(model.Password))
                    return Answers.BadRequest("The password must be at least 6 characters long.");
                if (model.ConfirmPassword != null && model.ConfirmPassword != model.Password)
                    return Answers.BadRequest("The password and confirmation password do not match.");
                if (!ServerState.TryNormalizeCountry(model.HomeCountryISO2Char, out _))
                    return Answers.BadRequest("The home country must be a two-letter ISO code.");

                lock (state.Sync)
                {
                    if (state.FindUserByEmail(model.Email) != null)
                        return Answers.BadRequest($"The e-mail address {model.Email} is already taken.");

                    var user = state.AddUser(model.Email, model.Password, model.Nickname, model.HomeCountryISO2Char, model.PhoneNumber);
                    Console.WriteLine($"[account] {user.Email} registered");
                    SendConfirmation(user, context);
                    return Results.Ok();
                }
            });

            open.MapPost("account/confirmationEmail", (ConfirmationEmailBindingModelProxy model, HttpContext context) =>
            {
                lock (state.Sync)
                {
                    // The answer does not tell whether the address is known.
                    var user = state.FindUserByEmail(model?.Email);
                    if (user != null && !user.EmailConfirmed && !user.IsDisabled)
                        SendConfirmation(user, context);
                    return Results.Ok();
                }
            });

            open.MapPost("account/forgotPassword", (ForgotPasswordBindingModelProxy model, HttpContext context) =>
            {
                lock (state.Sync)
                {
                    // The answer does not tell whether the address is known.
                    var user = state.FindUserByEmail(model?.Email);
                    if (user != null && !user.IsDisabled)
                    {
                        user.ResetCode = ServerState.NewCode();
                        ServerState.Mail(user, "reset your password", LinkBase(context) +
                            $"account/resetPassword?userId={Uri.EscapeDataString(user.Id)}&code={user.ResetCode}");
                    }
                    return Results.Ok();
                }
            });

            // The links of the mails.
            app.MapGet("account/confirmEmail", (string userId, string code) =>
            {
                lock (state.Sync)
                {
                    var user = state.FindUser(userId);
                    if (user == null || user.ConfirmationCode == null || user.ConfirmationCode != code)
                        return Results.Text("This confirmation link is not valid (any more).", statusCode: StatusCodes.Status400BadRequest);

                    user.EmailConfirmed = true;
                    user.ConfirmationCode = null;
                    Console.WriteLine($"[account] {user.Email} confirmed");
                    return Results.Text($"The e-mail address {user.Email} is confirmed. You can log in now.");
                }
            });

            app.MapGet("account/resetPassword", (string userId, string code) =>
            {
                lock (state.Sync)
                {
                    var user = state.FindUser(userId);
                    if (user == null || user.ResetCode == null || user.ResetCode != code)
                        return Results.Text("This reset link is not valid (any more).", statusCode: StatusCodes.Status400BadRequest);

                    var newPassword = ServerState.NewCode(9);
                    state.SetPassword(user, newPassword);
                    user.ResetCode = null;
                    state.RevokeTokens(user.Id);
                    Console.WriteLine($"[account] new password for {user.Email}: {newPassword}");
                    return Results.Text($"The new password of {user.Email} is: {newPassword}");
                }
            });

            secured.MapPost("account/changePassword", (ChangePasswordBindingModelProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    if (model == null || !state.CheckPassword(user, model.OldPassword))
                        return Answers.BadRequest("Incorrect password.");
                    if (!ServerState.IsValidPassword(model.NewPassword))
                        return Answers.BadRequest("The password must be at least 6 characters long.");
                    state.SetPassword(user, model.NewPassword);
                    return Results.Ok();
                }
            });

            secured.MapPost("account/update", (UpdateBindingModelProxy model, HttpContext context) =>
            {
                var user = context.CurrentUser();
                if (model == null)
                    return Answers.BadRequest("Nothing to update.");
                lock (state.Sync)
                {
                    return UpdateProfile(user, model.Nickname, model.HomeCountryISO2Char, model.PhoneNumber);
                }
            });

            secured.MapGet("account/info", (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(new InfoBindingModelProxy
                    {
                        Email = user.Email,
                        Nickname = user.Nickname,
                        HomeCountryISO2Char = user.HomeCountryISO2Char,
                        PhoneNumber = user.PhoneNumber,
                    }, JsonDefaults.Options);
                }
            });

            secured.MapGet("account/checkStatus", (HttpContext context) =>
            {
                var user = context.CurrentUser();
                lock (state.Sync)
                {
                    return Results.Json(new StatusDTOProxy { IsEnabled = !user.IsDisabled, EmailConfirmed = user.EmailConfirmed }, JsonDefaults.Options);
                }
            });

            secured.MapGet("account/getMinimumClientVersion", () =>
                Results.Json(new MinimumClientVersionDTOProxy { MinimumClientVersion = state.Settings.MinimumClientVersion }, JsonDefaults.Options));

            // The app sends its access token as UserId (it keeps the token in LoggedInUserID), so
            // the caller is found by the bearer token; UserId may be that token, the caller's id or
            // e-mail address, or empty. Another user may only be disabled by an administrator.
            secured.MapPost("account/disable", (UserIdBindingModelProxy model, HttpContext context) =>
            {
                var caller = context.CurrentUser();
                var callerToken = state.FindToken(context)?.Value;
                lock (state.Sync)
                {
                    var target = caller;
                    var userId = model?.UserId;
                    if (!string.IsNullOrEmpty(userId) && userId != callerToken && userId != caller.Id &&
                        !string.Equals(userId, caller.Email, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!caller.IsAdmin)
                            return Answers.Forbidden("Only an administrator may disable another user.");
                        target = state.FindUser(userId);
                        if (target == null)
                            return Answers.NotFound("Unknown user.");
                    }
                    state.DisableUser(target);
                    Console.WriteLine($"[account] {target.Email} disabled");
                    return Results.Ok();
                }
            });

            // Administration.
            secured.MapPost("account/enable", (UserIdBindingModelProxy model) =>
            {
                lock (state.Sync)
                {
                    var target = state.FindUser(model?.UserId);
                    if (target == null)
                        return Answers.NotFound("Unknown user.");
                    target.IsDisabled = false;
                    return Results.Ok();
                }
            }).RequireAdmin();

            secured.MapPost("account/setUserPassword", (SetUserPasswordBindingModelProxy model) =>
            {
                lock (state.Sync)
                {
                    var target = state.FindUser(model?.UserId) ?? state.FindUserByEmail(model?.Email);
                    if (target == null)
                        return Answers.NotFound("Unknown user.");
                    if (!ServerState.IsValidPassword(model.NewPassword))
                        return Answers.BadRequest("The password must be at least 6 characters long.");
                    state.SetPassword(target, model.NewPassword);
                    state.RevokeTokens(target.Id);
                    return Results.Ok();
                }
            }).RequireAdmin();

            secured.MapPost("account/updateUser", (UpdateUserBindingModelProxy model) =>
            {
                lock (state.Sync)
                {
                    var target = state.FindUser(model?.UserId);
                    if (target == null)
                        return Answers.NotFound("Unknown user.");
                    if (model.Email != null && !string.Equals(model.Email, target.Email, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ServerState.IsValidEmail(model.Email))
                            return Answers.BadRequest("A valid e-mail address is required.");
                        if (state.FindUserByEmail(model.Email) != null)
                            return Answers.BadRequest($"The e-mail address {model.Email} is already taken.");
                    }
                    var result = UpdateProfile(target, model.Nickname, model.HomeCountryISO2Char, model.PhoneNumber);
                    if (model.Email != null && ServerState.IsValidEmail(model.Email) && result is Ok)
                        state.ChangeEmail(target, model.Email);
                    return result;
                }
            }).RequireAdmin();

            secured.MapGet("account/userInfos", () =>
            {
                lock (state.Sync)
                {
                    return Results.Json(state.UsersById.Values.OrderBy(u => u.Email, StringComparer.OrdinalIgnoreCase).Select(u => new UserInfoBindingModelProxy
                    {
                        UserId = u.Id,
                        Email = u.Email,
                        Nickname = u.Nickname,
                        HomeCountryISO2Char = u.HomeCountryISO2Char,
                        PhoneNumber = u.PhoneNumber,
                        EmailConfirmed = u.EmailConfirmed,
                        IsDisabled = u.IsDisabled,
                    }).ToList(), JsonDefaults.Options);
                }
            }).RequireAdmin();

            void SendConfirmation(UserAccount user, HttpContext context)
            {
                user.ConfirmationCode = ServerState.NewCode();
                ServerState.Mail(user, "confirm your e-mail address", LinkBase(context) +
                    $"account/confirmEmail?userId={Uri.EscapeDataString(user.Id)}&code={user.ConfirmationCode}");
            }
        }

        /// <summary>
        /// Null members keep the stored value.
        /// </summary>
        private static IResult UpdateProfile(UserAccount user, string nickname, string homeCountry, string phoneNumber)
        {
            if (nickname != null && string.IsNullOrWhiteSpace(nickname))
                return Answers.BadRequest("The nickname must not be empty.");
            if (!ServerState.TryNormalizeCountry(homeCountry, out var country))
                return Answers.BadRequest("The home country must be a two-letter ISO code.");

            if (nickname != null)
                user.Nickname = nickname.Trim();
            if (homeCountry != null)
                user.HomeCountryISO2Char = country;
            if (phoneNumber != null)
                user.PhoneNumber = phoneNumber;
            return Results.Ok();
        }

        /// <summary>
        /// The OAuth error answer; LoginProxy needs error_description in it.
        /// </summary>
        private static IResult TokenError(string error, string description)
        {
            return Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description },
                JsonDefaults.Options, statusCode: StatusCodes.Status400BadRequest);
        }

        /// <summary>
        /// The address this request reached the server under, ending in "/": the mailed links
        /// work from wherever the app reached the server.
        /// </summary>
        private static string LinkBase(HttpContext context)
        {
            return $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}/";
        }
    }
}
