// Stands in for the LANROLIA backend's alarm store: one book for real alarms and one for test
// alarms (their ids overlap), each alarm with at most one engagement per first aider.
using System;
using System.Collections.Generic;
using System.Linq;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.Server
{
    internal class AlarmBook
    {
        private readonly SortedDictionary<int, AlarmRecord> m_alarms = new SortedDictionary<int, AlarmRecord>();
        private readonly Dictionary<int, EngagementRecord> m_engagements = new Dictionary<int, EngagementRecord>();
        private int m_nextAlarmId = 1;
        private int m_nextEngagementId = 1;

        public AlarmBook(bool isTest)
        {
            IsTest = isTest;
        }

        public bool IsTest { get; }

        public AlarmRecord Add(AlarmRecord alarm)
        {
            alarm.Id = m_nextAlarmId++;
            alarm.CreationTime = DateTime.UtcNow;
            alarm.Status = AlarmStatus.Active;
            m_alarms[alarm.Id] = alarm;
            return alarm;
        }

        public AlarmRecord Find(int id)
        {
            m_alarms.TryGetValue(id, out var alarm);
            return alarm;
        }

        public IEnumerable<AlarmRecord> OwnedBy(string userId)
        {
            return m_alarms.Values.Where(a => a.OwnerUserId == userId);
        }

        public EngagementRecord FindEngagement(int id)
        {
            m_engagements.TryGetValue(id, out var engagement);
            return engagement;
        }

        /// <summary>
        /// Creates the user's engagement in the alarm, or changes the one the user already has
        /// (same id). A member the request leaves out (no nickname, no position) keeps its value.
        /// </summary>
        public EngagementRecord Engage(AlarmRecord alarm, UserAccount user, AlarmEngagementProxy request)
        {
            var engagement = alarm.Engagements.FirstOrDefault(e => e.UserId == user.Id);
            if (engagement == null)
            {
                engagement = new EngagementRecord
                {
                    Id = m_nextEngagementId++,
                    AlarmId = alarm.Id,
                    UserId = user.Id,
                    NickName = user.Nickname,
                };
                alarm.Engagements.Add(engagement);
                m_engagements[engagement.Id] = engagement;
            }

            engagement.Status = request.Status;
            engagement.EngagedByDirectMessage = request.EngagedByDirectMessage;
            engagement.TransportationType = request.TransportationType;
            engagement.AvailableTools = request.AvailableTools;
            if (!string.IsNullOrWhiteSpace(request.NickName))
                engagement.NickName = request.NickName;
            if (request.Position != null)
                engagement.Position = new PositionProxy { Latitude = request.Position.Latitude, Longitude = request.Position.Longitude };
            engagement.LastUpdate = DateTime.UtcNow;
            return engagement;
        }

        public static void Update(EngagementRecord engagement, AlarmEngagementUpdateProxy update)
        {
            engagement.Status = update.Status;
            engagement.TransportationType = update.TransportationType;
            engagement.AvailableTools = update.AvailableTools;
            if (update.Position != null)
                engagement.Position = new PositionProxy { Latitude = update.Position.Latitude, Longitude = update.Position.Longitude };
            engagement.LastUpdate = DateTime.UtcNow;
        }

        /// <summary>
        /// Applies the members that are set. A finished alarm stays finished.
        /// </summary>
        public static void Update(AlarmRecord alarm, AlarmType? type, AlarmStatus? status, PositionProxy position, string siteAddress, string alarmMessage)
        {
            if (type.HasValue)
                alarm.Type = type.Value;
            if (position != null)
            {
                alarm.Latitude = position.Latitude;
                alarm.Longitude = position.Longitude;
            }
            if (siteAddress != null)
                alarm.SiteAddress = siteAddress;
            if (alarmMessage != null)
                alarm.AlarmMessage = alarmMessage;
            if (status.HasValue)
                alarm.Status = status.Value;
        }

        public static AlarmProxy ToProxy(AlarmRecord alarm)
        {
            return new AlarmProxy
            {
                Id = alarm.Id,
                CreationTime = alarm.CreationTime,
                Type = alarm.Type,
                Status = alarm.Status,
                Position = new PositionProxy { Latitude = alarm.Latitude, Longitude = alarm.Longitude },
                SiteAddress = alarm.SiteAddress,
                AlarmMessage = alarm.AlarmMessage,
                AlarmRegion = alarm.AlarmRegion,
                MaxSiteDistance = alarm.MaxSiteDistance,
                Nickname = alarm.Nickname,
                PhoneNumber = alarm.PhoneNumber,
                AlarmEngagements = alarm.Engagements.Select(ToProxy).ToList(),
            };
        }

        public static AlarmDtoExProxy ToExtendedProxy(AlarmRecord alarm)
        {
            return new AlarmDtoExProxy
            {
                Id = alarm.Id,
                CreationTime = alarm.CreationTime,
                Type = alarm.Type,
                Status = alarm.Status,
                Position = new PositionProxy { Latitude = alarm.Latitude, Longitude = alarm.Longitude },
                SiteAddress = alarm.SiteAddress,
                AlarmMessage = alarm.AlarmMessage,
                AlarmRegion = alarm.AlarmRegion,
                MaxSiteDistance = alarm.MaxSiteDistance,
                NoOfNotifiedUsers = alarm.NoOfNotifiedUsers,
                AlarmEngagements = alarm.Engagements.Select(e => new AlarmEngagementDtoExProxy
                {
                    Id = e.Id,
                    AlarmId = e.AlarmId,
                    Status = e.Status,
                    EngagedByDirectMessage = e.EngagedByDirectMessage,
                    NickName = e.NickName,
                    TransportationType = e.TransportationType,
                    Position = CopyPosition(e.Position),
                    AvailableTools = e.AvailableTools,
                    // -1 when the first aider never sent a position (e.g. a decline).
                    DistanceToSite = e.Position == null ? -1 :
                        Math.Round(Geo.DistanceInMeters(e.Position.Latitude, e.Position.Longitude, alarm.Latitude, alarm.Longitude), 1),
                }).ToList(),
            };
        }

        public static AlarmEngagementProxy ToProxy(EngagementRecord engagement)
        {
            return new AlarmEngagementProxy
            {
                Id = engagement.Id,
                AlarmId = engagement.AlarmId,
                Status = engagement.Status,
                EngagedByDirectMessage = engagement.EngagedByDirectMessage,
                NickName = engagement.NickName,
                TransportationType = engagement.TransportationType,
                Position = CopyPosition(engagement.Position),
                AvailableTools = engagement.AvailableTools,
            };
        }

        private static PositionProxy CopyPosition(PositionProxy position)
        {
            return position == null ? null : new PositionProxy { Latitude = position.Latitude, Longitude = position.Longitude };
        }
    }
}
