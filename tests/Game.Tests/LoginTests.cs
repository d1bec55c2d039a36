using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Doozy.Engine;
using Doozy.Engine.UI;
using NakamaServer;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class LoginTests : GameTest
{
    readonly List<string> events = new List<string>();
    /// <summary>
    /// Held in a field so that Dispose removes the same delegate from the static Message listeners;
    /// left registered, it would keep collecting events from later tests.
    /// </summary>
    readonly Action<GameEventMessage> listener;

    public LoginTests()
    {
        listener = m => events.Add(m.EventName);
        Message.AddListener(listener);
    }

    public override void Dispose()
    {
        Message.RemoveListener(listener);
        base.Dispose();
    }

    static Account ServerAccount()
    {
        // Reads under the Server.State lock and takes the account keyed by the logged-in user's
        // id, so a login must have finished first.
        lock (Server.State) return Server.State.Accounts[GameDataManager.Instance.user.Id];
    }

    [Fact]
    public void CustomIdLoginLoadsAccountAndAsksForAName()
    {
        Login();
        // A fresh account has no name yet, so login raises ChangeName and, as asserted below, no
        // Login event.
        Until(() => events.Contains("ChangeName"));
        Assert.Equal(PlayerPrefs.GetString("custom_id"), ServerAccount().Ids["custom"]);
        Assert.True(NakamaManager.Instance.IsSocketConnected);
        Assert.Same(NakamaManager.Instance.Socket, NakamaManager.Instance.MatchSocket);
        Assert.Equal(300, GameDataManager.Instance.wallet.GoldRx.Value);
        Assert.Equal(new[] { "character_1", "weapon_1" }, GameDataManager.Instance.productData.products);
        Assert.NotNull(NotificationsManager.Instance.OnNotification);
        Assert.DoesNotContain("Login", events);
    }

    [Theory]
    [InlineData("device")]
    [InlineData("google")]
    public void DeviceAndGoogleLoginsUseTheirIds(string kind)
    {
        if (kind == "device")
        {
            Find<UILogin>().LoginWithDevice();
        }
        else
        {
            // Resets two static event fields of GameServices through reflection, as a new player
            // process would start with them empty; statics otherwise carry over from earlier
            // tests.
            foreach (var name in new[] { "UserLoginSucceeded", "UserLoginFailed" })
                typeof(EasyMobile.GameServices).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LoginManager.Instance.Login();
        }
        Until(() => events.Contains("ChangeName"));
        var id = SystemInfo.deviceUniqueIdentifier;
        Assert.Equal(kind == "device" ? id : "local-" + id, ServerAccount().Ids[kind]);
        if (kind == "google")
        {
            LoginManager.Instance.Logout();
            Until(() => events.Contains("Logout"));
            LoginManager.Instance.Login();
            Player.RunFor(1);
            // Logging out and back in raises ChangeName a second time, since the account still has
            // no name.
            Assert.Equal(2, events.Count(e => e == "ChangeName"));
        }
    }

    [Fact]
    public void RefusedLoginShowsTip()
    {
        LoginManager.Instance.LoginWithCustom("");
        Until(() => Popup("Tips") != null);
        Assert.Equal("登录失败", Popup("Tips"));
        Assert.Null(GameDataManager.Instance.user);
    }

    [Fact]
    public void OldVersionShowsConfirmAndStopsLogin()
    {
        // Restarting as version 0.9 makes login stop at the outdated-version confirm. No Tips
        // popup appears, no user is set and no Message events are raised.
        Restart("0.9");
        Find<UILogin>().Login();
        Until(() => Popup("Confirm") != null);
        Player.RunFor(0.5f);
        Assert.Equal("游戏版本过旧", Popup("Confirm"));
        Assert.Null(Popup("Tips"));
        Assert.Null(GameDataManager.Instance.user);
        Assert.Empty(events);
        var confirm = UIPopup.VisiblePopups.Last();
        // The confirm offers only its first button, which requests quitting.
        Assert.False(confirm.Data.Buttons[1].gameObject.activeSelf);
        confirm.Data.Buttons[0].ExecuteClick();
        Assert.True(Player.QuitRequested);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(1, true)]
    public void AnnouncementShowsUntilConfirmed(int button, bool shownAgain)
    {
        Login();
        var desc = GameDataManager.Instance.gameConfig.announcement[0].GetDesc();
        Assert.Equal(desc, Popup("Confirm"));
        Press("Confirm", button);
        Assert.Null(Popup("Confirm"));
        // Button 0 stores 1 under announcement_welcome, so the next login skips the announcement.
        // Button 1 leaves 0, and the announcement shows again after Restart.
        Assert.Equal(shownAgain ? 0 : 1, PlayerPrefs.GetFloat("announcement_welcome"));
        Restart();
        Login();
        Assert.Equal(shownAgain ? desc : null, Popup("Confirm"));
    }

    [Fact]
    public void ChangeNameSavesFirstNameFreeAndChargesRename()
    {
        var ui = Find<UIChangeName>();
        // Before any login, renaming fails with a tip, which button 0 then closes.
        ui.ChangeName();
        Until(() => Popup("Tips") != null);
        Assert.Equal("修改名字失败", Popup("Tips"));
        Press("Tips", 0);
        Login();
        // Switching the panel off and on makes it refill its fields: here a generated name of 4 to
        // 8 characters, with the back button hidden.
        ui.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        var first = ui.nameInput.text;
        Assert.InRange(first.Length, 4, 8);
        Assert.False(ui.backButton.gameObject.activeSelf);
        ui.ChangeName();
        // The first name is free: gold stays at 300 and saving the name raises Login.
        Until(() => events.Contains("Login"));
        Assert.Equal(first, ServerAccount().DisplayName);
        Assert.Equal(300, GameDataManager.Instance.wallet.GoldRx.Value);

        ui.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        Assert.Equal(first, ui.nameInput.text);
        // A rename costs 50. The input is trimmed, so " Renamed " is saved as Renamed and gold
        // drops to 250.
        Assert.Equal("<sprite=2>50", ui.goldText.text);
        ui.nameInput.text = " Renamed ";
        ui.ChangeName();
        Until(() => GameDataManager.Instance.user.DisplayName == "Renamed");
        Assert.Equal(250, GameDataManager.Instance.wallet.GoldRx.Value);
        Assert.Equal("250", Find<UIMain>().GoldText.text);

        ui.ChangeName();
        Player.RunFor(0.5f);
        // Submitting the same name again raises no third Login and shows no tip.
        Assert.Equal(2, events.Count(e => e == "Login"));
        Assert.Null(Popup("Tips"));

        Restart();
        events.Clear();
        Login();
        Until(() => events.Contains("Login"));
        Assert.DoesNotContain("ChangeName", events);
    }

    [Theory]
    [InlineData("  ", "名字不能为空")]
    [InlineData("abc", "名字必须是4-8个字")]
    [InlineData("abcdefghi", "名字必须是4-8个字")]
    public void BadNamesShowTipsAndStayLocal(string name, string tip)
    {
        Login();
        var ui = Find<UIChangeName>();
        ui.nameInput.text = name;
        ui.ChangeName();
        Player.RunFor(0.3f);
        // Blank, 3-letter and 9-letter names fail on the client: a tip shows, the server name
        // stays null and no Login follows.
        Assert.Equal(tip, Popup("Tips"));
        Assert.Null(ServerAccount().DisplayName);
        Assert.DoesNotContain("Login", events);
    }

    [Fact]
    public void LobbyBindsWalletAndModeAndOpensPopups()
    {
        Login();
        var lobby = Find<UIMain>();
        Assert.Equal("300", lobby.GoldText.text);
        Assert.Equal("10", lobby.GemText.text);
        GameDataManager.Instance.wallet.GemRx.Value = 12;
        // The texts are bound to the wallet values, so setting GemRx updates the text without
        // running a frame.
        Assert.Equal("12", lobby.GemText.text);
        Assert.Equal("限时模式", lobby.modeText.text);
        lobby.ShowSetting();
        lobby.ShowLeaderboard();
        lobby.ShowGameList();
        lobby.ShowModeList();
        lobby.ShowGemList();
        Player.RunFor(0.3f);
        // Popups are listed in the order opened; Confirm is left out because the login
        // announcement may still be showing.
        Assert.Equal(new[] { "Setting", "Leaderboard", "GameList", "ModeList", "GemList" },
            UIPopup.VisiblePopups.Select(p => p.PopupName).Where(n => n != "Confirm"));
    }

    [Fact]
    public void ModeListSelectsModeAndKeepsMultiplayerChoice()
    {
        var lobby = Find<UIMain>();
        lobby.ShowModeList();
        Player.Frame();
        var multiplay = Find<UIMultiplayText>();
        // This works without a login: the row's button flips its label between the two modes and
        // turns single play off.
        Assert.Equal("单人模式", multiplay.nameText.text);
        multiplay.button.onClick.Invoke();
        Assert.Equal("多人模式", multiplay.nameText.text);
        Assert.False(MatchCommunicationManager.Instance.isSingleton);
        var endless = UnityEngine.Object.FindObjectsOfType<UIModeListText>().Single(t => t.data.modeName == "endless");
        Assert.Equal("无尽模式", endless.nameText.text);
        endless.button.onClick.Invoke();
        Assert.Equal("无尽模式", lobby.modeText.text);
        Assert.Null(Popup("ModeList"));

        Restart();
        // The multiplayer choice survives a restart through SettingManager, and so does setting it
        // back to single play.
        Assert.False(SettingManager.Instance.GetSingletonPlay());
        SettingManager.Instance.SetSingletonPlay(true);
        Restart();
        Assert.True(MatchCommunicationManager.Instance.isSingleton);
    }
}
