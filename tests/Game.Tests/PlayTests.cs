/*
 * Drives offline matches started from the lobby and checks both what the player sees and what the
 * in-process server records. PlayTest's Play logs in, picks a mode, presses play and waits for the
 * arena. Its helpers then act on the scene by handing collision, trigger and click callbacks
 * straight to components, so nothing is moved or tapped. Fighters, and the properties built on it,
 * search the scene again on every read, so they follow spawns and destroys. Each test starts one
 * match this way, acts, and then compares the client UI and wallet with the server's account
 * state.
 */
using System;
using System.IO;
using System.Linq;
using Doozy.Engine;
using Doozy.Engine.UI;
using NakamaServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Offline play started from the lobby, and what a player does in it.
public abstract class PlayTest : GameTest
{
    protected static NakamaFxxker[] Fighters => Object.FindObjectsOfType<NakamaFxxker>();
    /// <summary>
    /// Throws if no fighter is owned by this client, because First has no default.
    /// </summary>
    protected static NakamaFxxker Me => Fighters.First(f => f.unit.isOwner);
    protected static NakamaFxxker[] Bots => Fighters.Where(f => f.isBot).ToArray();
    /// <summary>
    /// The logged-in user's account on the server, so client values can be checked against what the
    /// server stored.
    /// </summary>
    protected static Account Account => Server.State.Accounts[GameDataManager.Instance.user.Id];
    protected static double Gold => GameDataManager.Instance.wallet.GoldRx.Value;

    protected void Play(string mode, Action beforePlay = null)
    {
        Login();
        ModeManager.Instance.selectModeName = mode;
        beforePlay?.Invoke();
        Find<UIMain>().Play();
        // && binds tighter than ||. Without a hook this waits for four fighters; with a hook it
        // also stops as soon as a TimeMode exists.
        Until(() => Fighters.Length == 4 || Find<TimeMode>() != null && beforePlay != null);
        Player.Frame();
    }

    protected static void SetScore(NakamaFxxker f, int score, int kill = 0) => f.unit.SendMatchStateMessage(new MatchMessageSetScore { score = score, kill = kill });

    /// <summary>
    /// Delivers the contact in both directions, once to a's weapon and once to b, so each side's
    /// handler receives the other's collider.
    /// </summary>
    protected static void Hit(NakamaFxxker a, NakamaFxxker b)
    {
        a.fxxker.weapon.SendMessage("OnCollisionEnter2D", new Collision2D(b.GetComponent<Collider2D>()));
        b.SendMessage("OnCollisionEnter2D", new Collision2D(a.fxxker.weapon.GetComponent<Collider2D>()));
    }

    protected static void Kill(NakamaFxxker f) => Find<FxxkerKillZone>().SendMessage("OnTriggerEnter2D", f.GetComponent<Collider2D>());

    /// <summary>
    /// Ends the match by killing the owned fighter, then returns the game-over screen once it
    /// appears.
    /// </summary>
    protected static UIGameOver EndGame()
    {
        Kill(Me);
        Until(() => Find<UIGameOver>() != null);
        return Find<UIGameOver>();
    }

    /// <summary>
    /// Calls the click handler directly; the cast throws for a Selectable that does not implement
    /// IPointerClickHandler.
    /// </summary>
    protected static void Click(Selectable button) => ((IPointerClickHandler)button).OnPointerClick(new PointerEventData());
}

public class PlayTests : PlayTest
{
    [Fact]
    public void PlayFillsTheArenaWithBotsThatFightAndARankedBoard()
    {
        Play("time");
        // Play waited for four fighters, so that is three bots plus the owned fighter, which has
        // no bot component.
        Assert.Equal(3, Bots.Length);
        Assert.Null(Me.GetComponent<BotFxxker>());
        Find<VariableJoystick>().OnPointerDown(new PointerEventData { position = new Vector2(398, 400) });
        Player.RunFor(0.5f);
        // Pressing the joystick steers the owned fighter, but every fighter, bots included, must
        // have a direction and a running hinge motor after half a second.
        Assert.All(Fighters, f => Assert.True(f.inputDirection != Vector2.zero && f.fxxker.hingJoint.useMotor));
        Assert.Equal((new Vector2(1, 0), 800f), (Me.inputDirection, Me.fxxker.hingJoint.motor.motorSpeed));
        var board = Find<GameLeaderBoard>();
        Assert.Equal(Me.displayName, board.myPlayeText.nameText.text);
        // Both sides are sorted, so the board's rank order does not matter here.
        Assert.Equal(Fighters.Select(f => f.displayName).OrderBy(n => n), board.textList.Select(t => t.nameText.text).OrderBy(n => n));
        Object.Destroy(Bots[0].gameObject);
        // Object.Destroy takes effect at the end of the frame, so a frame runs before the count
        // drops to three.
        Player.Frame();
        Assert.Equal(3, Fighters.Length);
        board.UpdateAllPlayersScore();
        Assert.Equal("", board.textList[3].nameText.text);
        // The fourth board row was cleared when the bot left; a replacement bot must bring the
        // count back to three.
        Player.RunFor(0.5f);
        Assert.Equal(3, Bots.Length);
    }

    [Fact]
    public void KillCreditsTheLastTwoAttackersWhoGrow()
    {
        Play("time");
        var (a, v) = (Bots[0], Bots[1]);
        // Gives v a score worth sharing. a touches v first and Me touches it last, so Me is
        // credited 30 and a is credited 20, each with one kill.
        SetScore(v, 100);
        Hit(a, v);
        Hit(Me, v);
        Kill(v);
        Assert.Equal((30, 1, 20, 1), (Me.score.score, Me.score.kill, a.score.score, a.score.kill));
        // The killed bot has respawned once, and its last-toucher id is back to 0.
        Assert.Equal((1, 0L), (v.spawnCount, v.lastTouchUnitId));
        Player.RunFor(0.5f);
        // Growth is gradual: at 0.5 s the scale is still below 1.029, short of the final
        // sqrt(1.06) ≈ 1.0296 reached after another 0.6 s.
        Assert.InRange(Me.fxxker.currentScale, 1.001f, 1.029f);
        Assert.Equal("30", Find<GameLeaderBoard>().myPlayeText.scoreText.text);
        Player.RunFor(0.6f);
        Assert.Equal(Mathf.Sqrt(1.06f), Me.fxxker.currentScale, 4);
    }

    [Fact]
    public void TimeModeCountsDownOnceASecondBackToTheMenu()
    {
        // Sets totalSecond on the mode's prefab before play starts. Passing a hook also lets Play
        // return once a TimeMode exists.
        Play("time", () => ModeManager.Instance.GetMode("time").prefab.GetComponent<TimeMode>().totalSecond = 3);
        Player.Frame();
        var text = GameObject.FindGameObjectWithTag("CountdownText").GetComponent<Text>();
        // With 3 seconds in total, the text reads 2 after this frame, is still 2 at 0.9 s and
        // reads 1 by 1.1 s, so it steps once per second.
        Assert.Equal((true, "2"), (text.enabled, text.text));
        Player.RunFor(0.9f);
        Assert.Equal("2", text.text);
        Player.RunFor(0.2f);
        Assert.Equal("1", text.text);
        Until(() => Find<UIGameOver>() != null, 3);
        Assert.Equal("time", GameDataManager.Instance.gameOver.game_type);
    }

    [Fact]
    public void EndlessKillEndsThePlayersGame()
    {
        Play("endless");
        Assert.False(GameObject.FindGameObjectWithTag("CountdownText").GetComponent<Text>().enabled);
        SetScore(Me, 40, 2);
        EndGame();
        var over = GameDataManager.Instance.gameOver;
        // The game-over record takes the score and kills sent by match message; no ad was chosen,
        // so needWatchAd is false.
        Assert.Equal(("endless", 40, 2, false), (over.game_type, over.score, over.kill, over.needWatchAd));
    }

    [Fact]
    public void ReviveByGoldChargesThePriceAndRespawns()
    {
        Play("endless");
        var revive = Find<UIRevive>();
        // The revive price is 20. Both the client and server wallets go from 300 to 280.
        Assert.Equal(("20", true), (revive.goldText.text, revive.goldButton.interactable));
        Click(revive.goldButton);
        Until(() => Gold == 280);
        Assert.Equal(280, Account.Wallet["fxxker_gold"]);
        Assert.Equal((1, 0), (Me.spawnCount, Me.canReviveCount));
    }

    [Fact]
    public void ReviveByGoldRefusedByTheServerShowsATip()
    {
        Play("endless");
        // Only the server wallet drops below the 20 price, so the client still allows the click
        // and the server refuses the charge.
        Account.Wallet["fxxker_gold"] = 10;
        Click(Find<UIRevive>().goldButton);
        Until(() => Popup("Tips") != null);
        Assert.Equal("扣除金币失败", Popup("Tips"));
        Assert.Equal(0, Me.spawnCount);
    }

    [Fact]
    public void ReviveByAdPlaysTheAdAfterTheGameForTripleGold()
    {
        Play("endless");
        SetScore(Me, 50);
        Click(Find<UIRevive>().adsButton);
        // The tip is checked right after the click, so it is shown synchronously; the respawn
        // comes later.
        Assert.Equal("广告将在此局游戏结束后播放", Popup("Tips"));
        Until(() => Me.spawnCount == 1);
        EndGame().ShowGameResult();
        Assert.True(GameDataManager.Instance.gameOver.needWatchAd);
        // 315 = 300 + 15, which is three times the 5 gold that score 50 earns at the rate shown
        // below, where 100 earns 10.
        Until(() => Gold == 315);
        Assert.Equal(315, Account.Wallet["fxxker_gold"]);
    }

    [Fact]
    public void GameOverShowsTheResultAndGivesGoldAndScoreProducts()
    {
        Play("endless");
        SetScore(Me, 100, 3);
        var over = EndGame();
        over.ShowGameResult();
        Until(() => over.gameData != null);
        Assert.Equal(new[] { "得分", "100", "击杀3", "最高分100", "<sprite=2>+10", "<sprite=48> <sprite=2>+30", "今日金币10/500" },
            new[] { over.titleText.text, over.numberText.text, over.subText1.text, over.subText2.text, over.goldText.text, over.goldWatchAdText.text, over.goldLimitText.text });
        bool exited = false;
        // |= keeps the flag set once any ExitGame event has arrived, whatever events follow.
        Action<GameEventMessage> listener = m => exited |= m.EventName == "ExitGame";
        Message.AddListener(listener);
        over.GameOver();
        Until(() => exited);
        Message.RemoveListener(listener);
        // 300 plus the 10 earned. The settlement also grants character_3 on both client and
        // server.
        Assert.Equal((310, 310.0), (Gold, Account.Wallet["fxxker_gold"]));
        Assert.Contains("character_3", GameDataManager.Instance.productData.products);
        Assert.Contains("character_3", Server.State.ReadProducts(Account, "product"));
        Assert.NotNull(Popup("Product"));

        exited = false;
        Message.AddListener(listener);
        // Once logged out there is no session, so a second settlement still exits the game but
        // answers with the failure tip.
        LoginManager.Instance.Logout();
        Until(() => NakamaManager.Instance.Session == null);
        over.GameOver();
        Until(() => exited);
        Message.RemoveListener(listener);
        Assert.Equal("游戏结算失败", Popup("Tips"));
    }

    [Fact]
    public void TouchSavesTheMomentThatShareShowsWithAQrCode()
    {
        Play("endless");
        Player.RunFor(1);
        var name = Me.displayName;
        // Touching a bot saves a screenshot of that moment as Share_GameMoment.png under DataPath.
        Hit(Me, Bots[0]);
        Until(() => ShareManager.Instance.gameMomentScreenshotFilePath != null);
        Assert.True(File.Exists(Path.Combine(DataPath, "Share_GameMoment.png")));
        var over = EndGame();
        over.ShowGameResult();
        Until(() => over.shareButton.interactable);
        over.ShareGameResult();
        var popup = UIPopup.VisiblePopups.Last(p => p.PopupName == "Screenshot");
        // Shows the name captured before the match ended and zero scores, since none was set.
        Assert.Equal(new[] { name, "得分0", "最高分0" }, popup.Data.Labels.Select(l => l.GetComponent<Text>().text));
        var qr = popup.Data.Images[1].sprite.texture;
        // Builds one byte per pixel from the red channel, row by row: index i maps to x = i %
        // width and y = i / width. On a 100-pixel-wide code, i = 250 reads (50, 2).
        var gray = new byte[qr.width * qr.height];
        for (int i = 0; i < gray.Length; i++)
        {
            gray[i] = (byte)(qr.GetPixel(i % qr.width, i / qr.width).r * 255);
        }
        // code?.Text turns a null decode result into a failed assertion rather than an exception.
        var code = new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(gray, qr.width, qr.height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
        Assert.Equal("https://example.com/share", code?.Text);
    }

    [Fact]
    public void ShareWithoutATouchAnswersATip()
    {
        Play("endless");
        var over = EndGame();
        over.ShowGameResult();
        Until(() => over.gameData != null);
        // Nothing was saved without a touch, so the button stays disabled, yet ShareGameResult
        // still answers with a tip.
        Assert.False(over.shareButton.interactable);
        over.ShareGameResult();
        Assert.Equal("碰都没碰到还好意思去分享", Popup("Tips"));
    }
}
