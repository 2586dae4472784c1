namespace LANROLIA.MobileClient.Generated {
    using System;
    using System.Collections.Generic;

    // Data transfer objects of the server API, the counterpart of the proxy services in
    // LANROLIA.MobileClientProxyServices.cs and the style-B service files. They are plain classes:
    // Newtonsoft.Json sends and reads them with default settings, so the JSON names are the
    // property names and enums travel as their integer values. The server stand-in links this
    // file, so both sides share one contract; nothing here may depend on more than System and
    // the enums beside it.

    #region Account

    /// <summary>
    /// Sent as the form fields username and password of the Token call, not as JSON.
    /// </summary>
    public class UserCredentialProxy {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Result of LoginProxy.Login: AccessToken is set on success, Error otherwise.
    /// </summary>
    public class TokenProxy {
        public string AccessToken { get; set; }
        public ServerErrorProxy Error { get; set; }
    }

    public class ServerErrorProxy {
        public ServerErrorType Id { get; set; }
        public string Message { get; set; }
    }

    public class RegisterBindingModelProxy {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class ConfirmationEmailBindingModelProxy {
        public string Email { get; set; }
    }

    public class ForgotPasswordBindingModelProxy {
        public string Email { get; set; }
    }

    public class ChangePasswordBindingModelProxy {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// Changes the caller's own profile. A null member leaves the stored value unchanged.
    /// </summary>
    public class UpdateBindingModelProxy {
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// The caller's own profile as the server keeps it.
    /// </summary>
    public class InfoBindingModelProxy {
        public string Email { get; set; }
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class UserIdBindingModelProxy {
        public string UserId { get; set; }
    }

    /// <summary>
    /// Administration: sets another user's password.
    /// </summary>
    public class SetUserPasswordBindingModelProxy {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// Administration: changes another user's profile. A null member leaves the stored value
    /// unchanged.
    /// </summary>
    public class UpdateUserBindingModelProxy {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// Administration: one entry of the user list.
    /// </summary>
    public class UserInfoBindingModelProxy {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Nickname { get; set; }
        public string HomeCountryISO2Char { get; set; }
        public string PhoneNumber { get; set; }
        public bool EmailConfirmed { get; set; }
        public bool IsDisabled { get; set; }
    }

    public class StatusDTOProxy {
        public bool IsEnabled { get; set; }
        public bool EmailConfirmed { get; set; }
    }

    /// <summary>
    /// MinimumClientVersion is a version text such as "1.0.0" that System.Version can parse.
    /// </summary>
    public class MinimumClientVersionDTOProxy {
        public string MinimumClientVersion { get; set; }
    }

    #endregion

    #region Alarms and engagements

    /// <summary>
    /// A class, not a struct: an engagement update changes the coordinates of the position it
    /// already holds.
    /// </summary>
    public class PositionProxy {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// An alarm as it is created by the caller and read back by the first aiders. MaxSiteDistance
    /// is in metres; CreationTime is UTC.
    /// </summary>
    public class AlarmProxy {
        public int Id { get; set; }
        public DateTime CreationTime { get; set; }
        public AlarmType Type { get; set; }
        public AlarmStatus Status { get; set; }
        public PositionProxy Position { get; set; }
        public string SiteAddress { get; set; }
        public string AlarmMessage { get; set; }
        public string AlarmRegion { get; set; }
        public double MaxSiteDistance { get; set; }
        public string Nickname { get; set; }
        public string PhoneNumber { get; set; }
        public List<AlarmEngagementProxy> AlarmEngagements { get; set; }
    }

    /// <summary>
    /// Changes an alarm the caller created. A null member leaves the stored value unchanged.
    /// </summary>
    public class AlarmUpdateProxy {
        public int Id { get; set; }
        public AlarmType? Type { get; set; }
        public AlarmStatus? Status { get; set; }
        public PositionProxy Position { get; set; }
        public string SiteAddress { get; set; }
        public string AlarmMessage { get; set; }
    }

    /// <summary>
    /// An alarm of a caller who is not logged in. ValidationKey is made by the client and must
    /// be URL-safe, because it is sent unescaped in the query of GetUnregisteredAlarm; together
    /// with the alarm id it guards later reads and updates.
    /// </summary>
    public class AlarmUnregisteredProxy {
        public AlarmType Type { get; set; }
        public PositionProxy Position { get; set; }
        public string SiteAddress { get; set; }
        public string AlarmMessage { get; set; }
        public string AlarmRegion { get; set; }
        public double MaxSiteDistance { get; set; }
        public string PhoneNumber { get; set; }
        public string ValidationKey { get; set; }
    }

    public class AlarmUpdateUnregisteredProxy {
        public int Id { get; set; }
        public string ValidationKey { get; set; }
        public AlarmType? Type { get; set; }
        public AlarmStatus? Status { get; set; }
        public PositionProxy Position { get; set; }
        public string SiteAddress { get; set; }
        public string AlarmMessage { get; set; }
    }

    /// <summary>
    /// An alarm with what its creator needs to follow the first aiders: how many users were
    /// notified and each engagement with its distance to the site.
    /// </summary>
    public class AlarmDtoExProxy {
        public int Id { get; set; }
        public DateTime CreationTime { get; set; }
        public AlarmType Type { get; set; }
        public AlarmStatus Status { get; set; }
        public PositionProxy Position { get; set; }
        public string SiteAddress { get; set; }
        public string AlarmMessage { get; set; }
        public string AlarmRegion { get; set; }
        public double MaxSiteDistance { get; set; }
        public int NoOfNotifiedUsers { get; set; }
        public List<AlarmEngagementDtoExProxy> AlarmEngagements { get; set; }
    }

    /// <summary>
    /// One first aider's engagement in an alarm. The server keeps one per alarm and user.
    /// </summary>
    public class AlarmEngagementProxy {
        public int Id { get; set; }
        public int AlarmId { get; set; }
        public EngagementStatus Status { get; set; }
        public bool EngagedByDirectMessage { get; set; }
        public string NickName { get; set; }
        public TransportationType TransportationType { get; set; }
        public PositionProxy Position { get; set; }
        public EngagementTools AvailableTools { get; set; }
    }

    /// <summary>
    /// DistanceToSite is in metres, from the engagement's last position to the alarm's site.
    /// </summary>
    public class AlarmEngagementDtoExProxy : AlarmEngagementProxy {
        public double DistanceToSite { get; set; }
    }

    public class AlarmEngagementUpdateProxy {
        public int Id { get; set; }
        public EngagementStatus Status { get; set; }
        public TransportationType TransportationType { get; set; }
        public PositionProxy Position { get; set; }
        public EngagementTools AvailableTools { get; set; }
    }

    public class AlarmRegionSubscriptionProxy {
        public int Id { get; set; }
        public string AlarmRegion { get; set; }
    }

    public class AlarmRegionSubscriptionCreateProxy {
        public string AlarmRegion { get; set; }
    }

    #endregion

    #region Test groups

    /// <summary>
    /// The caller's own test group and the users subscribed to it.
    /// </summary>
    public class TestGroupProxy {
        public int Id { get; set; }
        public string OwnerEmail { get; set; }
        public List<TestGroupSubscriptionInfoProxy> Subscriptions { get; set; }
    }

    /// <summary>
    /// A subscriber of the caller's test group; Nickname is the subscriber's.
    /// </summary>
    public class TestGroupSubscriptionInfoProxy {
        public int Id { get; set; }
        public string SubscriberEmail { get; set; }
        public string Nickname { get; set; }
    }

    /// <summary>
    /// The caller's subscription to another user's test group; Nickname is the owner's.
    /// NotificationId is the push token the group's test alarms go to.
    /// </summary>
    public class TestGroupSubscriptionProxy {
        public int Id { get; set; }
        public string OwnerEmail { get; set; }
        public string NotificationId { get; set; }
        public string Nickname { get; set; }
    }

    #endregion

    #region Areas and defibrillators

    /// <summary>
    /// An event area or a facility; organisation units have IsOrganisationUnit set and no Type.
    /// Polygon is "lat,lon;lat,lon;..." with a dot as decimal separator. Times are UTC.
    /// </summary>
    public class AreaProxy {
        public int Id { get; set; }
        public string AreaName { get; set; }
        public bool IsOrganisationUnit { get; set; }
        public AreaType? Type { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }
        public string Polygon { get; set; }
        public string PhoneNumber { get; set; }
        public bool DoNotSendSMS { get; set; }
        public List<string> SMSPhoneNumbers { get; set; }
        public List<AreaAdditionalModuleType> AdditionalAssignedModules { get; set; }
    }

    public class AreaUpdateProxy {
        public int Id { get; set; }
        public string AreaName { get; set; }
        public bool IsOrganisationUnit { get; set; }
        public AreaType? Type { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }
        public string Polygon { get; set; }
        public string PhoneNumber { get; set; }
        public bool DoNotSendSMS { get; set; }
        public List<string> SMSPhoneNumbers { get; set; }
        public List<AreaAdditionalModuleType> AdditionalAssignedModules { get; set; }
    }

    /// <summary>
    /// Assigns a user to an area (the areas returned by GetAllAreasForCurrentUser).
    /// </summary>
    public class AreaAssignmentProxy {
        public int Id { get; set; }
        public int AreaId { get; set; }
        public string UserId { get; set; }
        public string UserEmail { get; set; }
    }

    public class AreaAssignmentCreateProxy {
        public int AreaId { get; set; }
        public string UserEmail { get; set; }
    }

    public class AreaAssignmentUpdateProxy {
        public int Id { get; set; }
        public int AreaId { get; set; }
        public string UserEmail { get; set; }
    }

    /// <summary>
    /// A text in one language, e.g. a defibrillator's note or location description.
    /// </summary>
    public class LanguageTextProxy {
        public string Language { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A defibrillator as the paged sync reads it. IsDeleted marks one the server removed since
    /// the date the client asked from, so the client drops its copy.
    /// </summary>
    public class DefibrillatorProxy {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string OpeningHours { get; set; }
        public PositionProxy Position { get; set; }
        public List<LanguageTextProxy> Notes { get; set; }
        public List<LanguageTextProxy> PositionDescriptions { get; set; }
        public bool IsDeleted { get; set; }
    }

    #endregion
}
