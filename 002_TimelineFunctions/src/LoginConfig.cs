/*
 * Sets LoginManager's Doozy event names and installs its login callbacks and a disconnect
 * forwarder. A successful login runs awaited steps in order: open the socket, load account data,
 * load notifications, then join the match server. It ends by sending the change-name event if the
 * user has no display name, otherwise the login event. Any exception in that chain is logged.
 */
using Doozy.Engine;
using System;
using UnityEngine;

public class LoginConfig : ConfigBehaviour {

    public string loginEvent = "Login";
    public string logoutEvent = "Logout";
    public string changeNameEvent = "ChangeName";

    public override void Configure() {
        // Added once at configuration; forwards a session disconnect to LoginManager.OnLogouted
        // when that is set.
        Singleton<NakamaManager>.Instance.OnSessionDisConnected += () => {
            if (Singleton<LoginManager>.Instance.OnLogouted != null) {
                Singleton<LoginManager>.Instance.OnLogouted();
            }
        };
        Singleton<LoginManager>.Instance.loginEvent = loginEvent;
        Singleton<LoginManager>.Instance.logoutEvent = logoutEvent;
        Singleton<LoginManager>.Instance.changeNameEvent = changeNameEvent;
        Singleton<LoginManager>.Instance.OnLoginSucceeded = OnLoginSucceeded;
        Singleton<LoginManager>.Instance.OnLoginFailed = OnLoginFailed;
    }

    private async void OnLoginSucceeded() {
        // Added on each successful login; on disconnect it shows a tip, calls
        // GameDataManager.OnLogouted and sends the logout event.
        Singleton<NakamaManager>.Instance.OnSessionDisConnected += () => {
            Debug.Log("SendEvent:logoutEvent");
            Singleton<UIManager>.Instance.ShowTips("断开连接");
            Singleton<GameDataManager>.Instance.OnLogouted();
            GameEventMessage.SendEvent(Singleton<LoginManager>.Instance.logoutEvent);
        };
        try {
            await Singleton<NakamaManager>.Instance.createWebSocket();
            await Singleton<GameDataManager>.Instance.OnLoginSucceeded();
            //先获取处理账户数据，再通知ui改变
            await Singleton<NotificationsManager>.Instance.OnLoginSucceeded();
            // The username is read only after the account-data step has completed.
            await Singleton<NakamaManager>.Instance.ConectMatchServer(Singleton<GameDataManager>.Instance.user.Username);
            if (string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.user.DisplayName)) {
                GameEventMessage.SendEvent(Singleton<LoginManager>.Instance.changeNameEvent);
            }
            else {
                GameEventMessage.SendEvent(Singleton<LoginManager>.Instance.loginEvent);
            }
        }
        catch (Exception e) {
            Debug.LogError(e);
            // An exception with exactly this message is only logged; any other one also shows the
            // failure tip.
            if (!"版本过旧".Equals(e.Message)) {
                Singleton<UIManager>.Instance.ShowTips("登录失败");
            }
        }
    }

    /// <summary>
    /// LoginManager passes a reason; it goes to the log while the player sees only a generic tip.
    /// </summary>
    private void OnLoginFailed(string reason) {
        Singleton<UIManager>.Instance.ShowTips("登录失败");
        Singleton<LoginManager>.Instance.Log("登录失败：" + reason);
    }
}
