/*
 * Runs social features against the in-process Nakama server: the leaderboard after a match, friend
 * invites, deletes and blocks, server notifications and local notifications. Other players are
 * separate accounts authenticated through a Nakama Client, while the game under test acts through
 * its own managers. Results are read from the server's state under its lock. Notifications handled
 * on the socket's thread are awaited with Handled, everything else with Until.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EasyMobile;
using Nakama;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class SocialTests : GameTest
{
    /// <summary>
    /// One client for every extra account, pointed at the test server's host and port.
    /// </summary>
    static readonly Client client = new Client("http", Server.Host, Server.Port, "defaultkey");

    /// <summary>
    /// Creates a new device account on each call, from a random GUID.
    /// </summary>
    static ISession Device() => Wait(() => client.AuthenticateDeviceAsync(Guid.NewGuid().ToString()));

    // Socket notifications are handled on the socket's thread: wait without running frames, so the world has one writer.
    // A login that spans NakamaManager's periodic CheckConnect can open a second connection, so tips may come twice.
    static void Handled(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10000), "timed out");

    static string[] Tips() => Doozy.Engine.UI.UIPopup.VisiblePopups.Where(p => p.PopupName == "Tips").Select(p => p.Data.Labels[0].GetComponent<UnityEngine.UI.Text>().text).ToArray();

    static NakamaServer.Account Me()
    {
        lock (Server.State)
        {
            // The account of the game's current session; this throws once the session is null.
            return Server.State.Accounts[NakamaManager.Instance.Session.UserId];
        }
    }

    static int Edge(string from, string to)
    {
        lock (Server.State)
        {
            // Nakama friend state from one user towards another: 0 friend, 1 invite sent, 2 invite
            // received, 3 blocked. -1 means there is no edge.
            return Server.State.Accounts[from].Friends.TryGetValue(to, out var edge) ? edge.State : -1;
        }
    }

    // A game over in endless mode writes the record; the Leaderboard popup lists it under the id from the game config.
    [Fact]
    public void LeaderboardListsRecordAfterGameOver()
    {
        Login();
        Until(() => NakamaManager.Instance.MatchSocket != null);
        Find<UIMain>().ShowModeList();
        Until(() => Find<UIModeListText>() != null);
        UnityEngine.Object.FindObjectsOfType<UIModeListText>().First(t => t.data.modeName == "endless").button.onClick.Invoke();
        Find<UIMain>().Play();
        NakamaFxxker mine = null;
        // The assignment inside the condition captures the owned fighter once it has a score
        // object to kill.
        Until(() => (mine = UnityEngine.Object.FindObjectsOfType<NakamaFxxker>().FirstOrDefault(f => f.unit.isOwner && f.score != null)) != null);
        Player.RunFor(0.2f);
        Find<FxxkerKillZone>().SendMessage("OnTriggerEnter2D", mine.GetComponent<Collider2D>());
        Until(() => Find<UIMain>() != null && GameDataManager.Instance.gameOver != null);
        Find<UIGameOver>().GameOver();
        string name = GameDataManager.Instance.user.Username;
        // Waits until the server's endless leaderboard holds a record for this account before
        // opening the popup.
        Until(() =>
        {
            lock (Server.State)
            {
                return Server.State.Leaderboards["b8d9f500-d8dd-4ac9-854b-ab3be6796fba"].ContainsKey(Me().Id);
            }
        });

        Find<UIMain>().ShowLeaderboard();
        var board = Find<UILeaderboard>();
        var endless = board.allLeaderboardList[0];
        Until(() => endless.myPlayeText.nameText.text == name);
        Assert.Equal("0", endless.myPlayeText.scoreText.text);
        // The player's own row in the ranking is drawn in myColor.
        Assert.Contains(endless.rankListTransform.Cast<Transform>().Select(t => t.GetComponent<UILeaderBoardText>()), r => r.nameText.text == name && r.nameText.color.Equals(r.myColor));
        Assert.Equal(new[] { "b8d9f500-d8dd-4ac9-854b-ab3be6796fba", "fxxker_time" }, board.allLeaderboardList.Select(d => d.getLeaderboardId()));
        // A board named daily has no leaderboard id.
        Assert.Null(new UILeaderboardData { name = "daily" }.getLeaderboardId());
    }

    // An invite waiting at login (-2), an invite accepted live (-3), list, delete and block, checked on the server.
    [Fact]
    public void FriendsAddListDeleteBlock()
    {
        string customId = Guid.NewGuid().ToString();
        // Storing the id under custom_id lets the game's Login reach this account, whose username
        // a invites before login.
        PlayerPrefs.SetString("custom_id", customId);
        var mine = Wait(() => client.AuthenticateCustomAsync(customId));
        ISession a = Device(), b = Device();
        Wait(() => client.AddFriendsAsync(a, null, new[] { mine.Username }));
        Login();
        Until(() => Popup("Tips") == "添加好友");
        Player.SendApplicationMessage("OnApplicationFocus", true);
        // Regaining focus and running half a second still leaves a single tip, so the waiting
        // invite is not shown again.
        Player.RunFor(0.5f);
        Assert.Single(Tips(), "添加好友");

        FriendManager.Instance.AddFriendAsync(b.Username);
        // The game's invite is 1 on its side and 2 on b's. When b accepts, the edge becomes 0 and
        // the tip arrives over the socket.
        Until(() => Edge(mine.UserId, b.UserId) == 1 && Edge(b.UserId, mine.UserId) == 2);
        Wait(() => client.AddFriendsAsync(b, new[] { mine.UserId }));
        Handled(() => Tips().Contains("接受好友请求"));
        Assert.Equal(0, Edge(mine.UserId, b.UserId));

        FriendManager.Instance.DeleteFriendsAsync(new[] { b.UserId }, null);
        FriendManager.Instance.BlockFriendsAsync(new[] { a.UserId }, null);
        // Deleting removes both directions. Blocking a sets 3 on this side and removes a's edge.
        Until(() => Edge(mine.UserId, b.UserId) == -1 && Edge(b.UserId, mine.UserId) == -1 && Edge(mine.UserId, a.UserId) == 3);
        Assert.Equal(-1, Edge(a.UserId, mine.UserId));
        // Repeats block and delete for b, this time by username instead of id.
        FriendManager.Instance.BlockFriendsAsync(null, new[] { b.Username });
        Until(() => Edge(mine.UserId, b.UserId) == 3);
        FriendManager.Instance.DeleteFriendsAsync(null, new[] { b.Username });
        Until(() => Edge(mine.UserId, b.UserId) == -1);

        var log = new StringWriter();
        var console = Console.Out;
        // TextWriter.Synchronized serializes the listing's writes and the repeated ToString reads
        // in the wait.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            FriendManager.Instance.ListFriendAsync();
            Until(() => log.ToString().Contains($"Friend '{a.Username}' state '3'"));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    // Tips with arguments, a Kickout carrying the player's own token (ignored) and one from another login; local notifications.
    [Fact]
    public void NotificationsShowTipsAndKickOut()
    {
        Login();
        var me = Me();
        lock (Server.State)
        {
            // The Kickout carries this session's own token, and code 99 is unknown. The wait below
            // passes only when every tip is the formatted one, so neither may show anything.
            Server.State.Notify(me, NotificationCode.Kickout, NakamaManager.Instance.authToken, new { }, "", false);
            Server.State.Notify(me, 99, "unknown", new { }, "", false);
            Server.State.Notify(me, NotificationCode.Tips, "欢迎{0}回来", new { args = new[] { "勇士" } }, "", false);
        }
        Handled(() => Tips().Length > 0 && Tips().All(t => t == "欢迎勇士回来"));

        // Authenticating the same custom id from another client kicks this login: both tips appear
        // and the session is cleared.
        Wait(() => client.AuthenticateCustomAsync(PlayerPrefs.GetString("custom_id")));
        Handled(() => Tips().Contains("已在其它设备登录") && Tips().Contains("断开连接"));
        Assert.Null(NakamaManager.Instance.Session);

        // A notification scheduled an hour ahead is pending until the app quits, which empties the
        // pending list.
        var id = NotificationsManager.Instance.ScheduleLocalNotification(TimeSpan.FromHours(1), new NotificationContent { title = "t" });
        NotificationRequest[] pending = null;
        NotificationsManager.Instance.GetPendingLocalNotifications(r => pending = r);
        Assert.Contains(pending, r => r.id == id);
        Player.SendApplicationQuit();
        NotificationsManager.Instance.GetPendingLocalNotifications(r => pending = r);
        Assert.Empty(pending);
    }
}
