using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Generated;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using EAlarmType = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager.EAlarmType;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Conversions between the server's model (Generated), the app's own model and the forms in
    /// which an alarm travels: the push data message and the bytes handed from the push service
    /// to the activity.
    /// </summary>
    public static class ModelHelpers
    {
        private static ILogger ClassLog => Log.ForContext(typeof(ModelHelpers));

        /// <summary>
        /// Type names are written so that a derived payload (FirstAiderPayload) comes back as
        /// itself; only types of the app's own assemblies are accepted when reading.
        /// </summary>
        private static readonly JsonSerializerSettings s_serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects,
            SerializationBinder = new OwnTypesBinder(),
        };

        /// <summary>
        /// The tools the first aider said he has with him, as the server's flag value.
        /// </summary>
        public static EngagementTools GetEngagementTools(FirstAiderInfo info)
        {
            var tools = EngagementTools.NoTool;
            if (info == null)
            {
                return tools;
            }
            if (info.EmergencyBoxAvailable)
            {
                tools |= EngagementTools.EmergencyBox;
            }
            if (info.O2Available)
            {
                tools |= EngagementTools.O2;
            }
            if (info.LANROLIAAvailable)
            {
                tools |= EngagementTools.LANROLIA;
            }
            return tools;
        }

        /// <summary>
        /// The app's alarm type for the server's; a value the app does not know gives NoAlarm.
        /// </summary>
        public static EAlarmType GetClientAlarmType(this AlarmType alarmType)
        {
            switch (alarmType)
            {
                case AlarmType.Heart:
                    return EAlarmType.eHeartProblems;
                case AlarmType.Traffic:
                    return EAlarmType.eTrafficAccident;
                case AlarmType.Dive:
                    return EAlarmType.eDiveAccident;
                case AlarmType.Emergency:
                    return EAlarmType.eEmergency;
                default:
                    return EAlarmType.NoAlarm;
            }
        }

        /// <summary>
        /// Fills the payload from a push data message whose keys are the payload's property
        /// names. Id, Type, Latitude and Longitude must be there; the other keys may be missing
        /// (false, 0, null). Returns false if a required key is missing or a value cannot be read;
        /// the values read until then stay set.
        /// </summary>
        public static bool FromMessage(AlarmPayload payload, Dictionary<string, string> message)
        {
            if (payload == null || message == null)
            {
                return false;
            }

            try
            {
                payload.Id = int.Parse(Required(message, nameof(AlarmPayload.Id)), NumberStyles.Integer, CultureInfo.InvariantCulture);

                var typeText = Required(message, nameof(AlarmPayload.Type));
                if (!Enum.TryParse(typeText, true, out AlarmType type) || !Enum.IsDefined(typeof(AlarmType), type))
                {
                    throw new FormatException($"Unknown alarm type '{typeText}'");
                }
                payload.Type = type;

                payload.Latitude = ParseDouble(Required(message, nameof(AlarmPayload.Latitude)));
                payload.Longitude = ParseDouble(Required(message, nameof(AlarmPayload.Longitude)));

                if (message.TryGetValue(nameof(AlarmPayload.MaxSiteDistance), out var maxSiteDistance))
                {
                    payload.MaxSiteDistance = ParseDouble(maxSiteDistance);
                }
                if (message.TryGetValue(nameof(AlarmPayload.IsTestAlarm), out var isTestAlarm))
                {
                    payload.IsTestAlarm = bool.Parse(isTestAlarm);
                }
                if (message.TryGetValue(nameof(AlarmPayload.IsDirectMessage), out var isDirectMessage))
                {
                    payload.IsDirectMessage = bool.Parse(isDirectMessage);
                }
                if (message.TryGetValue(nameof(AlarmPayload.SiteAddress), out var siteAddress))
                {
                    payload.SiteAddress = siteAddress;
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is KeyNotFoundException)
            {
                ClassLog.Error(e, "Push message could not be read as alarm payload");
                return false;
            }
        }

        /// <summary>
        /// Serializes an object (e.g. a FirstAiderPayload for an intent extra) to bytes; read it
        /// back with ByteArrayToObject. JSON is used, as BinaryFormatter is not available on
        /// current .NET.
        /// </summary>
        public static byte[] SerializableObjectToByteArray(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, s_serializerSettings));
        }

        /// <summary>
        /// Reads an object written by SerializableObjectToByteArray, as the type it was written
        /// as. Null or empty bytes give null.
        /// </summary>
        public static object ByteArrayToObject(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data), s_serializerSettings);
        }

        /// <summary>
        /// As ByteArrayToObject, but null when the bytes hold no T.
        /// </summary>
        public static T ByteArrayToObject<T>(byte[] data) where T : class
        {
            return ByteArrayToObject(data) as T;
        }

        private static string Required(Dictionary<string, string> message, string key)
        {
            if (!message.TryGetValue(key, out var value) || value == null)
            {
                throw new KeyNotFoundException($"Push message has no '{key}'");
            }
            return value;
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resolves only types of the LANROLIA assemblies, so bytes from elsewhere cannot make the
        /// reader create other types.
        /// </summary>
        private class OwnTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName == null || !assemblyName.StartsWith("LANROLIA.", StringComparison.Ordinal))
                {
                    throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not allowed");
                }
                return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
