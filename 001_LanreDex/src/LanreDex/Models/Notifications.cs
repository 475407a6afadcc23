/*
 * Re-exposes the inherited push notification history fields under longer read-only names; each
 * property returns its base member unchanged.
 */
using Norrivio.Chargers.BackendCommon;
using System;

namespace LanreDex.Models
{
    public class Notifications: PushNotificationHistoryData
    {
        public bool? IsDeleted { get => Deleted; }
        public long LongId { get => Id; }
        public string NotificationMessage { get => Message; }
        public long NotificationSenderId { get => SenderId; }
        public DateTime? NotificationSentDate { get => SentDate; }
        public string NotificationSubject { get => Subject; }
    }
}
