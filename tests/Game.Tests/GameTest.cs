using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using NakamaServer;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The game's world is one static Unity stand-in, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player program does, on a fresh data folder (so a new account), against
/// one server stand-in shared by all tests.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly NakamaStandIn Server = Task.Run(() => NakamaStandIn.StartAsync()).GetAwaiter().GetResult();

    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Start();
    }

    void Start(string version = "1.0.0")
    {
        Player.Reset(DataPath, version: version);
        // Statics that a new player process would start with.
        typeof(GameConfig).GetField("needConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        DontDestroyOnLoadBehaviour.Instance = null;
        GameScenes.Register(Server.Host, Server.Port);
        Player.LoadScene(GameScenes.MainScene);
    }

    /// <summary>
    /// Ends the game as its process would end, closing its socket, and starts it again on the same
    /// data folder.
    /// </summary>
    protected void Restart(string version = "1.0.0")
    {
        Quit();
        Start(version);
    }

    void Quit()
    {
        var nakama = Find<NakamaManager>();
        if (nakama != null && nakama.Socket != null)
        {
            Task.Run(() => nakama.Socket.CloseAsync()).Wait(2000);
        }
    }

    public virtual void Dispose()
    {
        Quit();
        Player.Reset(DataPath);
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>
    /// Waits for a client call made off the main thread, as a second player or a server tool would.
    /// </summary>
    protected static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

    protected static void Wait(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();

    protected static void Until(Func<bool> condition, float seconds = 10)
    {
        Assert.True(Player.RunUntil(condition, seconds), "timed out");
    }

    /// <summary>
    /// Logs in as the login button does, and waits for the account, wallet and products.
    /// </summary>
    protected void Login()
    {
        Find<UILogin>().Login();
        Until(() => GameDataManager.Instance.user != null && GameDataManager.Instance.currentProductData.products.Count > 0
            && NakamaManager.Instance.MatchSocket != null);
        Player.RunFor(0.2f);
    }

    protected static void Press(string popup, int button) =>
        Doozy.Engine.UI.UIPopup.VisiblePopups.FindLast(p => p.PopupName == popup).Data.Buttons[button].ExecuteClick();

    protected static string Popup(string name)
    {
        var popup = Doozy.Engine.UI.UIPopup.VisiblePopups.FindLast(p => p.PopupName == name);
        return popup == null ? null : popup.Data.Labels.Count > 0 ? popup.Data.Labels[0].GetComponent<UnityEngine.UI.Text>().text : "";
    }
}
