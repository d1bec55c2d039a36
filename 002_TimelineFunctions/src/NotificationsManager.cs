using EasyMobile;
using Nakama;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fetches server notifications after login and on regaining focus, routes each through
/// OnNotification, and wraps EasyMobile local notifications.
/// </summary>
public class NotificationsManager : Singleton<NotificationsManager>
{
    public Action<IApiNotification> OnNotification;
    public int listLimit = 100;
    private string cursor;

    /// <summary>
    /// EasyMobile must be initialized before any Notifications call below.
    /// </summary>
    void Awake()
    {
        if (!RuntimeManager.IsInitialized())
        {
            RuntimeManager.Init();
        }
    }

    public async Task OnLoginSucceeded()
    {
        // Reassigned on each login. The socket handler calls through this field, so it always
        // reaches the current delegate.
        OnNotification = notification => OnNormalNotification(notification);
        // A null cursor makes the first fetch after login start from the beginning of the list.
        cursor = null;
        // The backlog is read before live socket notifications are subscribed.
        await ListNotificationsAsync();
        if (NakamaManager.Instance.Socket != null)
        {
            NakamaManager.Instance.Socket.ReceivedNotification += notification => OnNotification(notification);
        }
    }

    void OnNormalNotification(IApiNotification notification)
    {
        Log("OnNormalNotification:" + notification.Code + "," + notification.Subject + "," + notification.Content);
        switch (notification.Code)
        {
            case NotificationCode.Tips:
                var data = JsonUtility.FromJson<TipsContent>(notification.Content);
                UIManager.Instance.ShowTips(notification.Subject, data.args);
                Debug.Log("Tip:" + notification.Subject + "," + notification.Content);
                break;
            case NotificationCode.Kickout:
                // A kickout whose subject matches this session's token is ignored; any other token
                // means another login. Logout only happens in development builds.
                if (!notification.Subject.Equals(NakamaManager.Instance.authToken))
                {
                    UIManager.Instance.ShowTips("已在其它设备登录");
                    Debug.LogWarning("已在其它设备登录");
                    if (GameUtil.IsUnityDevelopmentBuild())
                        LoginManager.Instance.Logout();
                }
                break;
            case NotificationCode.AddFriends:
                UIManager.Instance.ShowTips("添加好友");
                break;
            case NotificationCode.FriendAccept:
                UIManager.Instance.ShowTips("接受好友请求");
                break;
            default: break;
        }
    }

    /// <summary>
    /// Unity calls this on focus changes. Only gaining focus clears delivered notifications and
    /// fetches new ones.
    /// </summary>
    public async void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            ClearAllDeliveredNotifications();
            await ListNotificationsAsync();
        }
    }

    #region comm method

    /// <summary>
    /// Pages until a page comes back empty, keeping the cursor across calls so each fetch continues
    /// after the last one seen. With listLimit 100 and 250 pending, that is pages of 100, 100 and
    /// 50, then an empty page ends the loop. Returns quietly when there is no client or session.
    /// </summary>
    public async Task ListNotificationsAsync()
    {
        int count;
        do
        {
            count = 0;
            if(NakamaManager.Instance.Client == null || NakamaManager.Instance.Session == null)
            {
                return;
            }
            var result = await NakamaManager.Instance.Client.ListNotificationsAsync(NakamaManager.Instance.Session, listLimit, cursor);
            // Next time we retrieve list of notifications, we'll get more recent change than the last fetched ones.
            cursor = result.CacheableCursor;

            foreach (var notification in result.Notifications)
            {
                count++;

                OnNotification(notification);
            }
        } while (count != 0);
    }

    /// <summary>
    /// Schedules a local notification to be sent at specific date.
    /// </summary>
    /// <returns>The notification identifier.</returns>
    /// <param name="triggerDate">The date to send the notification.</param>
    /// <param name="content">Notification content.</param>
    public string ScheduleLocalNotification(DateTime triggerDate, NotificationContent content)
    {
        Log("ScheduleLocalNotification");
        return Notifications.ScheduleLocalNotification(triggerDate, content);
    }

    /// <summary>
    /// Schedules a local notification to be sent at specific amount of time from now.
    /// </summary>
    /// <returns>The notification identifier.</returns>
    /// <param name="delay">The delay time period.</param>
    /// <param name="content">Notification content.</param>
    public string ScheduleLocalNotification(TimeSpan delay, NotificationContent content)
    {
        Log("ScheduleLocalNotification");
        return Notifications.ScheduleLocalNotification(delay, content);
    }

    /// <summary>
    /// Schedules a local notification to be sent at specific amount of time from now, and repeat periodically.
    /// </summary>
    /// <returns>The notification identifier.</returns>
    /// <param name="delay">The amount of time from now to the first time notification is delivered.</param>
    /// <param name="content">Notification content.</param>
    /// <param name="repeat">Repeat interval of the notification.</param>
    public string ScheduleLocalNotification(TimeSpan delay, NotificationContent content, NotificationRepeat repeat)
    {
        Log("ScheduleLocalNotification");
        return Notifications.ScheduleLocalNotification(delay, content, repeat);
    }

    /// <summary>
    /// Gets all pending local notifications in the queue.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void GetPendingLocalNotifications(Action<NotificationRequest[]> callback)
    {
        Log("GetPendingLocalNotifications");
        Notifications.GetPendingLocalNotifications(callback);
    }

    /// <summary>
    /// Cancels a pending local notification.
    /// </summary>
    /// <param name="id">Notification request identifier.</param>
    public void CancelPendingLocalNotification(string id)
    {
        Log("CancelPendingLocalNotification" + id);
        Notifications.CancelPendingLocalNotification(id);
    }

    /// <summary>
    /// Cancels all pending local notifications.
    /// </summary>
    public void CancelAllPendingLocalNotifications()
    {
        Log("CancelAllPendingLocalNotifications");
        Notifications.CancelAllPendingLocalNotifications();
    }

    /// <summary>
    /// Clears all delivered notifications from notification center.
    /// </summary>
    public void ClearAllDeliveredNotifications()
    {
        Notifications.ClearAllDeliveredNotifications();
    }
    #endregion

    /// <summary>
    /// Pending local notifications are cancelled when the app quits.
    /// </summary>
    void OnApplicationQuit()
    {
        CancelAllPendingLocalNotifications();
    }

}
