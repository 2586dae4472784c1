// Stands in for the LANROLIA backend's database: the records the server keeps in memory
// (accounts, access tokens, region and test-group subscriptions, alarms with their engagements,
// areas with their assignments, defibrillators). The wire shapes are the app's Generated DTOs.
using System;
using System.Collections.Generic;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.Server
{
    internal class UserAccount
    {
        public string Id { get; set; }
        /// <summary>
        /// A running number; also the id of the user's test group.
        /// </summary>
        public int Number { get; set; }
        public string Email { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
        public bool EmailConfirmed { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Code of the confirmation link last mailed; null once the address is confirmed.
        /// </summary>
        public string ConfirmationCode { get; set; }
        /// <summary>
        /// Code of the password reset link last mailed; null once it was used.
        /// </summary>
        public string ResetCode { get; set; }
        /// <summary>
        /// The push token of the user's device (PUT api/notificationToken); push targets.
        /// </summary>
        public string NotificationToken { get; set; }
    }

    internal class AccessToken
    {
        public string Value { get; set; }
        public string UserId { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    internal class RegionSubscription
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string AlarmRegion { get; set; }
    }

    internal class AlarmRecord
    {
        public int Id { get; set; }
        /// <summary>
        /// Null for an alarm of a user who is not logged in; ValidationKey guards it then.
        /// </summary>
        public string OwnerUserId { get; set; }
        public string ValidationKey { get; set; }
        public DateTime CreationTime { get; set; }
        public AlarmType Type { get; set; }
        public AlarmStatus Status { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string SiteAddress { get; set; }
        public string AlarmMessage { get; set; }
        public string AlarmRegion { get; set; }
        public double MaxSiteDistance { get; set; }
        public string Nickname { get; set; }
        public string PhoneNumber { get; set; }
        public int NoOfNotifiedUsers { get; set; }
        public List<EngagementRecord> Engagements { get; } = new List<EngagementRecord>();
    }

    internal class EngagementRecord
    {
        public int Id { get; set; }
        public int AlarmId { get; set; }
        public string UserId { get; set; }
        public EngagementStatus Status { get; set; }
        public bool EngagedByDirectMessage { get; set; }
        public string NickName { get; set; }
        public TransportationType TransportationType { get; set; }
        public PositionProxy Position { get; set; }
        public EngagementTools AvailableTools { get; set; }
        public DateTime LastUpdate { get; set; }
    }

    internal class TestGroupSubscription
    {
        public int Id { get; set; }
        public string OwnerUserId { get; set; }
        public string SubscriberUserId { get; set; }
        public string NotificationId { get; set; }
    }

    internal class AreaAssignment
    {
        public int Id { get; set; }
        public int AreaId { get; set; }
        public string UserId { get; set; }
    }

    internal class DefibrillatorRecord
    {
        /// <summary>
        /// Replaced as a whole on every change, never changed in place, so an answer being
        /// written outside the lock does not see a half-made change.
        /// </summary>
        public DefibrillatorProxy Data { get; set; }
        public DateTime LastChanged { get; set; }
    }

    /// <summary>
    /// The content of seed.json, read once at start.
    /// </summary>
    internal class SeedData
    {
        /// <summary>
        /// The change time of every seeded area and defibrillator (for the changed-since filters).
        /// </summary>
        public DateTime SeedTime { get; set; }
        public List<SeedUser> Users { get; set; } = new List<SeedUser>();
        public List<AreaProxy> Areas { get; set; } = new List<AreaProxy>();
        public List<AreaAssignmentCreateProxy> AreaAssignments { get; set; } = new List<AreaAssignmentCreateProxy>();
        public List<DefibrillatorProxy> Defibrillators { get; set; } = new List<DefibrillatorProxy>();
    }

    internal class SeedUser
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsAdmin { get; set; }
    }
}
