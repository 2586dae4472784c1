// Stands in for the LANROLIA backend's data store and identity system: every record lives in
// memory behind one lock; passwords are kept as salted PBKDF2 hashes, bearer tokens are random
// and opaque. Mail the real server would send is printed on the console instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using LANROLIA.MobileClient.Generated;
using Microsoft.AspNetCore.Http;

namespace LANROLIA.Server
{
    internal partial class ServerState
    {
        private const int c_passwordIterations = 10000;

        public ServerState(ServerSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Taken by every handler around its reads and changes.
        /// </summary>
        public object Sync { get; } = new object();

        public ServerSettings Settings { get; }

        public PushOutbox Outbox { get; } = new PushOutbox();

        public AlarmBook Alarms { get; } = new AlarmBook(false);

        public AlarmBook TestAlarms { get; } = new AlarmBook(true);

        public Dictionary<string, UserAccount> UsersById { get; } = new Dictionary<string, UserAccount>();

        public List<RegionSubscription> RegionSubscriptions { get; } = new List<RegionSubscription>();

        public List<TestGroupSubscription> TestGroupSubscriptions { get; } = new List<TestGroupSubscription>();

        public SortedDictionary<int, AreaProxy> Areas { get; } = new SortedDictionary<int, AreaProxy>();

        public List<AreaAssignment> AreaAssignments { get; } = new List<AreaAssignment>();

        public SortedDictionary<int, DefibrillatorRecord> Defibrillators { get; } = new SortedDictionary<int, DefibrillatorRecord>();

        public int NextRegionSubscriptionId { get; set; } = 1;
        public int NextTestGroupSubscriptionId { get; set; } = 1;
        public int NextAreaId { get; set; } = 1;
        public int NextAreaAssignmentId { get; set; } = 1;
        public int NextDefibrillatorId { get; set; } = 1;

        private readonly Dictionary<string, UserAccount> m_usersByEmail = new Dictionary<string, UserAccount>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, AccessToken> m_tokens = new Dictionary<string, AccessToken>(StringComparer.Ordinal);

        #region Users

        public UserAccount FindUserByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;
            m_usersByEmail.TryGetValue(email.Trim(), out var user);
            return user;
        }

        /// <summary>
        /// Finds a user by id, else by e-mail address.
        /// </summary>
        public UserAccount FindUser(string idOrEmail)
        {
            if (string.IsNullOrWhiteSpace(idOrEmail))
                return null;
            if (UsersById.TryGetValue(idOrEmail.Trim(), out var user))
                return user;
            return FindUserByEmail(idOrEmail);
        }

        public UserAccount AddUser(string email, string password, string nickname, string homeCountry, string phoneNumber)
        {
            email = email.Trim();
            var user = new UserAccount
            {
                Id = Guid.NewGuid().ToString(),
                Number = UsersById.Count + 1,
                Email = email,
                Nickname = string.IsNullOrWhiteSpace(nickname) ? email.Split('@')[0] : nickname.Trim(),
                HomeCountryISO2Char = NormalizeCountry(homeCountry),
                PhoneNumber = phoneNumber,
            };
            SetPassword(user, password);
            UsersById[user.Id] = user;
            m_usersByEmail[email] = user;
            return user;
        }

        public void ChangeEmail(UserAccount user, string newEmail)
        {
            m_usersByEmail.Remove(user.Email);
            user.Email = newEmail.Trim();
            m_usersByEmail[user.Email] = user;
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            var at = email.IndexOf('@');
            return at > 0 && at == email.LastIndexOf('@') && email.IndexOf('.', at) > at + 1 &&
                   !email.EndsWith(".") && !email.Any(char.IsWhiteSpace);
        }

        /// <summary>
        /// The password rule of the server: at least six characters.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            return !string.IsNullOrEmpty(password) && password.Length >= 6;
        }

        /// <summary>
        /// Two letters, stored upper case; null or empty stays as it is; anything else is invalid
        /// (returns null through the out parameter's false result).
        /// </summary>
        public static bool TryNormalizeCountry(string country, out string normalized)
        {
            normalized = country;
            if (string.IsNullOrEmpty(country))
                return true;
            country = country.Trim();
            if (country.Length != 2 || !country.All(char.IsAsciiLetter))
                return false;
            normalized = country.ToUpperInvariant();
            return true;
        }

        private static string NormalizeCountry(string country)
        {
            return TryNormalizeCountry(country, out var normalized) ? normalized : null;
        }

        public void SetPassword(UserAccount user, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            user.PasswordSalt = Convert.ToBase64String(salt);
            user.PasswordHash = Convert.ToBase64String(HashPassword(password, salt));
        }

        public bool CheckPassword(UserAccount user, string password)
        {
            if (password == null || user.PasswordSalt == null)
                return false;
            var hash = HashPassword(password, Convert.FromBase64String(user.PasswordSalt));
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(user.PasswordHash));
        }

        private static byte[] HashPassword(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, c_passwordIterations, HashAlgorithmName.SHA256, 32);
        }

        /// <summary>
        /// Random, URL-safe text for tokens, link codes and generated passwords.
        /// </summary>
        public static string NewCode(int bytes = 32)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Disabling ends the user's sessions and drops what would reach the user's device.
        /// </summary>
        public void DisableUser(UserAccount user)
        {
            user.IsDisabled = true;
            user.NotificationToken = null;
            RevokeTokens(user.Id);
            RegionSubscriptions.RemoveAll(s => s.UserId == user.Id);
            TestGroupSubscriptions.RemoveAll(s => s.SubscriberUserId == user.Id || s.OwnerUserId == user.Id);
        }

        #endregion

        #region Tokens

        public AccessToken IssueToken(UserAccount user)
        {
            var token = new AccessToken
            {
                Value = NewCode(),
                UserId = user.Id,
                ExpiresUtc = DateTime.UtcNow.AddHours(Settings.TokenLifetimeHours),
            };
            m_tokens[token.Value] = token;
            return token;
        }

        public void RevokeTokens(string userId)
        {
            foreach (var key in m_tokens.Where(t => t.Value.UserId == userId).Select(t => t.Key).ToList())
            {
                m_tokens.Remove(key);
            }
        }

        /// <summary>
        /// The bearer token of the request, if it is one this server issued.
        /// </summary>
        public AccessToken FindToken(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            const string prefix = "Bearer ";
            if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;

            lock (Sync)
            {
                if (!m_tokens.TryGetValue(header.Substring(prefix.Length).Trim(), out var token))
                    return null;
                if (token.ExpiresUtc < DateTime.UtcNow)
                {
                    m_tokens.Remove(token.Value);
                    return null;
                }
                return token;
            }
        }

        /// <summary>
        /// The user of a valid bearer token; null without one, or when the user is disabled.
        /// </summary>
        public UserAccount Authenticate(HttpContext context)
        {
            var token = FindToken(context);
            if (token == null)
                return null;
            lock (Sync)
            {
                return UsersById.TryGetValue(token.UserId, out var user) && !user.IsDisabled ? user : null;
            }
        }

        #endregion

        /// <summary>
        /// No mail leaves this server: what would be mailed is printed as one line.
        /// </summary>
        public static void Mail(UserAccount user, string what, string link)
        {
            Console.WriteLine($"[mail] to {user.Email}: {what}: {link}");
        }

        #region Seed

        public void LoadSeed(string path)
        {
            if (!File.Exists(path))
            {
                Console.WriteLine($"[seed] no seed file at {path}: starting empty");
                return;
            }

            var seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), JsonDefaults.Options);
            var seedTime = seed.SeedTime == default ? DateTime.UtcNow : seed.SeedTime.ToUniversalTime();

            foreach (var seedUser in seed.Users)
            {
                var user = AddUser(seedUser.Email, seedUser.Password, seedUser.Nickname, seedUser.HomeCountryISO2Char, seedUser.PhoneNumber);
                user.EmailConfirmed = true;
                user.IsAdmin = seedUser.IsAdmin;
            }
            foreach (var a in seed.Areas)
            {
                var area = AreaRoutes.ToArea(NextAreaId++, a.AreaName, a.IsOrganisationUnit, a.Type, a.TimeStart, a.TimeEnd,
                    a.Polygon, a.PhoneNumber, a.DoNotSendSMS, a.SMSPhoneNumbers, a.AdditionalAssignedModules);
                Areas[area.Id] = area;
            }
            foreach (var assignment in seed.AreaAssignments)
            {
                var user = FindUserByEmail(assignment.UserEmail);
                if (user != null && Areas.ContainsKey(assignment.AreaId))
                {
                    AreaAssignments.Add(new AreaAssignment { Id = NextAreaAssignmentId++, AreaId = assignment.AreaId, UserId = user.Id });
                }
            }
            foreach (var defibrillator in seed.Defibrillators)
            {
                defibrillator.Id = NextDefibrillatorId++;
                AreaRoutes.Normalize(defibrillator);
                Defibrillators[defibrillator.Id] = new DefibrillatorRecord { Data = defibrillator, LastChanged = seedTime };
            }
            Console.WriteLine($"[seed] {seed.Users.Count} users, {Areas.Count} areas, {Defibrillators.Count} defibrillators from {path}");
        }

        #endregion
    }
}
