// Stand-in for EasyMobile's local notifications: scheduled, listed and cancelled in memory; due ones count as delivered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EasyMobile
{
    public enum NotificationRepeat { None, EveryMinute, EveryHour, EveryDay, EveryWeek }

    public class NotificationContent
    {
        public string title;
    }

    public class NotificationRequest
    {
        public string id;
        public NotificationContent content;
        public DateTime nextTriggerDate;
        public NotificationRepeat repeat;
    }

    public static class Notifications
    {
        static readonly List<NotificationRequest> pending = new List<NotificationRequest>();

        public static string ScheduleLocalNotification(DateTime triggerDate, NotificationContent content)
        {
            return Schedule(triggerDate, content, NotificationRepeat.None);
        }

        public static string ScheduleLocalNotification(TimeSpan delay, NotificationContent content)
        {
            return Schedule(DateTime.Now + delay, content, NotificationRepeat.None);
        }

        public static string ScheduleLocalNotification(TimeSpan delay, NotificationContent content, NotificationRepeat repeat)
        {
            return Schedule(DateTime.Now + delay, content, repeat);
        }

        public static void GetPendingLocalNotifications(Action<NotificationRequest[]> callback)
        {
            Deliver();
            callback(pending.ToArray());
        }

        public static void CancelPendingLocalNotification(string id)
        {
            pending.RemoveAll(r => r.id == id);
        }

        public static void CancelAllPendingLocalNotifications()
        {
            pending.Clear();
        }

        // Delivered notifications are not kept: clearing only delivers what is due.
        public static void ClearAllDeliveredNotifications()
        {
            Deliver();
        }

        static string Schedule(DateTime triggerDate, NotificationContent content, NotificationRepeat repeat)
        {
            var request = new NotificationRequest { id = Guid.NewGuid().ToString("N"), content = content, nextTriggerDate = triggerDate, repeat = repeat };
            pending.Add(request);
            return request.id;
        }

        // Due requests are delivered: one-shot ones leave the queue, repeating ones move to their next date.
        static void Deliver()
        {
            var now = DateTime.Now;
            // Due requests are only found when pending notifications are listed or cleared. A due
            // notification is therefore logged at that moment instead of being shown by the system
            // at its trigger time.
            foreach (var r in pending.Where(r => r.nextTriggerDate <= now).ToList())
            {
                Debug.Log("Notification delivered: " + r.content?.title);
                if (r.repeat == NotificationRepeat.None)
                {
                    pending.Remove(r);
                    continue;
                }
                var step = Interval(r.repeat);
                while (r.nextTriggerDate <= now)
                    r.nextTriggerDate += step;
            }
        }

        static TimeSpan Interval(NotificationRepeat repeat)
        {
            switch (repeat)
            {
                case NotificationRepeat.EveryMinute: return TimeSpan.FromMinutes(1);
                case NotificationRepeat.EveryHour: return TimeSpan.FromHours(1);
                case NotificationRepeat.EveryDay: return TimeSpan.FromDays(1);
                default: return TimeSpan.FromDays(7);
            }
        }
    }
}
