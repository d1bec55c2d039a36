/*
 * Drives the game's UI, input, camera, timeline and pickup behaviours through the GameTest harness
 * and checks what each one leaves behind. Helpers log in, open the setting screen or start an
 * offline match. Tests then call component methods directly and step time with Player.Frame,
 * Player.RunFor or Until. Several tests build bare GameObjects with Go and wire fields by hand
 * instead of using scene objects. Settings and the finger hint are checked across Restart or a
 * second match, so those tests depend on PlayerPrefs and the harness's server state.
 */
using System;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using Com.LuisPedroFonseca.ProCamera2D.TimelineFunctions;
using CreativeSpore.SmartColliders;
using Doozy.Engine;
using Doozy.Engine.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using Xunit;

public class UiTests : GameTest
{
    /// <summary>
    /// Logs in on every call, so the same helper works again after Restart.
    /// </summary>
    UISetting OpenSetting()
    {
        Login();
        Find<UIMain>().ShowSetting();
        return Find<UISetting>();
    }

    /// <summary>
    /// Needs UIMain on screen. It waits for UIPlay, then runs half a second more before returning.
    /// </summary>
    static void PlayOffline()
    {
        Find<UIMain>().Play();
        Until(() => Find<UIPlay>() != null);
        Player.RunFor(0.5f);
    }

    /// <summary>
    /// Adds the components in the order given and returns the new object.
    /// </summary>
    static GameObject Go(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    [Fact]
    public void SoundAndMusicSwitchesAreKeptAndLabelsFilled()
    {
        var setting = OpenSetting();
        // Both switches start on.
        Assert.True(setting.soundToggle.isOn && setting.musicToggle.isOn);
        Assert.Equal("v1.0.0", setting.VersionParams.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("QQ 12345678 Discord https://discord.gg/example", setting.DiscussParams.GetComponent<UnityEngine.UI.Text>().text);
        setting.soundToggle.isOn = false;
        setting.musicToggle.isOn = false;
        // Switching off stores -80: sound is read back through SettingManager, music straight from
        // PlayerPrefs.
        Assert.Equal(-80, SettingManager.Instance.GetSound());
        Assert.Equal(-80, PlayerPrefs.GetFloat("MusicVolume"));
        // The display name is changed on the server side, so the name shown after Restart has to
        // come from the new login.
        Server.State.Accounts[GameDataManager.Instance.user.Id].DisplayName = "Tester";
        Restart();
        setting = OpenSetting();
        Assert.Equal("Tester", setting.nameText.text);
        // Both off states survived the restart.
        Assert.False(setting.soundToggle.isOn || setting.musicToggle.isOn);
        setting.musicToggle.isOn = true;
        // Turning music back on gives 0 while sound stays at -80, so the two switches are stored
        // separately.
        Assert.Equal(0, SettingManager.Instance.GetMusic());
        Assert.Equal(-80, SettingManager.Instance.GetSound());
    }

    [Fact]
    public void LanguageChoiceIsKeptAndClosesThePopup()
    {
        // CurrentLanguage is global, so the finally resets it to English for the tests that
        // follow.
        try
        {
            OpenSetting().ShowLanguage();
            var language = Find<UILanguage>();
            Assert.NotNull(Popup("Language"));
            language.SetLanguage("Chinese");
            // The popup only closes after a frame has run.
            Player.Frame();
            Assert.Null(Popup("Language"));
            Assert.Equal("Chinese", LocalizationManager.CurrentLanguage);
            // The choice is also saved under the "I2 Language" key, so it holds across launches.
            Assert.Equal("Chinese", PlayerPrefs.GetString("I2 Language"));
        }
        finally
        {
            LocalizationManager.CurrentLanguage = "English";
        }
    }

    [Theory]
    [InlineData(typeof(FixedJoystick), true, 0.5f, 0f)]
    [InlineData(typeof(FloatingJoystick), false, 0f, 50f)]
    [InlineData(typeof(DynamicJoystick), false, 0f, 200f)]
    public void JoysticksFollowThePointer(Type type, bool shownAtRest, float downX, float backgroundX)
    {
        // The background is 200 wide, a radius of 100. With a pointer at x=50, FixedJoystick reads
        // 50/100 = 0.5, while the other two move the background to the pointer and read 0.
        // Dragging to x=300 clamps the direction to 1. FixedJoystick's background stays at 0,
        // FloatingJoystick's stays where it was pressed (50), and DynamicJoystick's follows to 300
        // − 100 = 200.
        var root = Go("Joystick", typeof(RectTransform));
        var background = Go("Background", typeof(RectTransform)).GetComponent<RectTransform>();
        background.transform.SetParent(root.transform, false);
        background.sizeDelta = new Vector2(200, 200);
        var joystick = (Joystick)root.AddComponent(type);
        // background is a non-public instance field of Joystick. It is set by reflection before
        // the first frame runs.
        typeof(Joystick).GetField("background", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(joystick, background);
        Player.Frame();
        Assert.Equal(shownAtRest, background.gameObject.activeSelf);
        joystick.OnPointerDown(new PointerEventData { position = new Vector2(50, 0) });
        Assert.Equal(new Vector2(downX, 0), joystick.Direction);
        joystick.OnDrag(new PointerEventData { position = new Vector2(300, 0) });
        Assert.Equal(new Vector2(1, 0), joystick.Direction);
        Assert.Equal(new Vector2(backgroundX, 0), background.anchoredPosition);
        // Releasing zeroes the direction and restores the visibility seen at rest.
        joystick.OnPointerUp(new PointerEventData());
        Assert.Equal(Vector2.zero, joystick.Direction);
        Assert.Equal(shownAtRest, background.gameObject.activeSelf);
    }

    // The play scene's joystick drives JoystickPlayerExample; its first move hides the finger hint, also in later games.
    [Fact]
    public void PlayJoystickPushesThePlayerAndHidesTheFingerForGood()
    {
        Login();
        PlayOffline();
        var joystick = Find<VariableJoystick>();
        // A Rigidbody ball is wired by hand to the scene's VariableJoystick.
        var example = Go("Ball", typeof(Rigidbody)).AddComponent<JoystickPlayerExample>();
        example.speed = 10;
        example.variableJoystick = joystick;
        example.rb = example.GetComponent<Rigidbody>();
        Assert.NotNull(Find<UIFinger>());
        joystick.OnPointerDown(new PointerEventData { position = new Vector2(270, 600) });
        Player.RunFor(0.1f);
        Assert.Null(Find<UIFinger>());
        // The "finger" pref set to 1 is what keeps the hint away in later matches.
        Assert.Equal(1, PlayerPrefs.GetInt("finger"));
        Assert.True(example.rb.velocity.z > 0 && example.rb.velocity.x == 0);
        joystick.OnPointerUp(new PointerEventData());
        // Leaving and starting again shows the hint stays hidden.
        MatchCommunicationManager.Instance.LeaveGame();
        Until(() => Find<UIMain>() != null);
        PlayOffline();
        Assert.Null(Find<UIFinger>());
    }

    [Fact]
    public void LeavingAMatchIsConfirmed()
    {
        Login();
        PlayOffline();
        // Button 1 runs first and must keep the match open, so Disconnect can be called again.
        // Only button 0 returns to UIMain.
        for (int button = 1; button >= 0; button--)
        {
            Find<UIPlay>().Disconnect();
            Assert.Equal("是否退出比赛", Popup("Confirm"));
            Press("Confirm", button);
            Assert.Null(Popup("Confirm"));
            Player.RunFor(0.5f);
            Assert.Equal(button == 0, Find<UIMain>() != null);
        }
    }

    [Fact]
    public void MasterCameraEntersRoomsByIndexAndId()
    {
        var go = Go("Camera", typeof(ProCamera2D), typeof(ProCamera2DRooms));
        // The camera starts outside both rooms.
        go.transform.position = new Vector3(100, 100, -10);
        var rooms = go.GetComponent<ProCamera2DRooms>();
        rooms.Rooms.Add(new Room { ID = "A", Dimensions = new Rect(0, 0, 10, 10) });
        rooms.Rooms.Add(new Room { ID = "B", Dimensions = new Rect(50, 0, 10, 10) });
        var camera = go.AddComponent<MasterCamera>();
        Player.Frame();
        // The first frame puts the camera at the centre of room A, (5, 5), and keeps z.
        Assert.Equal(new Vector3(5, 5, -10), go.transform.position);
        // Entering by ID selects B, which is index 1.
        camera.EnterRoom("B");
        Assert.Equal(1, rooms.CurrentRoomIndex);
        Assert.Equal(new Vector3(45, 5, -10), go.transform.position);
        // Entering by index is checked only through CurrentRoomIndex.
        camera.EnterRoom(0);
        Assert.Equal(0, rooms.CurrentRoomIndex);
    }

    // A track with an Add clip at t=1 and a Remove clip at t=2, played as the director would.
    [Fact]
    public void TimelineClipsAddThenRemoveTheCameraTarget()
    {
        var camera = new GameObject("Camera").AddComponent<ProCamera2D>();
        var target = new GameObject("Target").transform;
        var track = ScriptableObject.CreateInstance<PC2DAddOrRemoveCameraTargetTrack>();
        var graph = PlayableGraph.Create();
        var clips = new[] { track.CreateClip<PC2DAddOrRemoveCameraTargetClip>(), track.CreateClip<PC2DAddOrRemoveCameraTargetClip>() };
        // The mixer has two inputs, one for each clip.
        var mixer = track.CreateTrackMixer(graph, camera.gameObject, 2);
        for (int i = 0; i < 2; i++)
        {
            // The Add clip starts at t=1 and the Remove clip at t=2.
            clips[i].start = i + 1;
            var asset = (PC2DAddOrRemoveCameraTargetClip)clips[i].asset;
            asset.cameraTarget.defaultValue = target;
            asset.template.action = i == 0 ? PC2DAddOrRemoveCameraTarget.Add : PC2DAddOrRemoveCameraTarget.Remove;
            graph.Connect(asset.CreatePlayable(graph, camera.gameObject), 0, mixer, i);
        }
        // Without an output the graph has no playable to evaluate.
        ScriptPlayableOutput.Create(graph, "Targets").SetSourcePlayable(mixer);
        // Evaluate advances time by the given delta. At t=0.75 no clip has started.
        graph.Evaluate(0.75f);
        Assert.Empty(camera.CameraTargets);
        Assert.Equal("Add Camera Target", clips[0].displayName);
        // t=1.25 falls inside the Add clip.
        graph.Evaluate(0.5f);
        Assert.Equal(target, Assert.Single(camera.CameraTargets).TargetTransform);
        // t=2.25 falls inside the Remove clip.
        graph.Evaluate(1f);
        Assert.Empty(camera.CameraTargets);
    }

    [Theory]
    [InlineData("Player", true)]
    [InlineData("Untagged", false)]
    public void CollectiblesAreTakenByThePlayerOnly(string tag, bool taken)
    {
        var coin = Go("Coin", typeof(PolygonCollider2D), typeof(SpriteRenderer), typeof(AudioSource));
        var audio = coin.GetComponent<AudioSource>();
        // A clip is needed for isPlaying to turn true. 22050 samples at 44100 Hz last 0.5 s.
        audio.clip = AudioClip.Create("ding", 22050, 1, 44100, false);
        coin.AddComponent<CollectibleBehaviour>();
        var other = Go("Other", typeof(PolygonCollider2D));
        other.tag = tag;
        Player.Frame();
        // The trigger handler is invoked directly with a contact whose otherCollider is the tagged
        // object.
        coin.SendMessage("OnSmartTriggerStay2D", new SmartContactPoint { otherCollider = other.GetComponent<Collider2D>() });
        Assert.Equal(taken, audio.isPlaying);
        // A taken coin has its collider and renderer both disabled; otherwise both stay enabled.
        Assert.Equal(!taken, coin.GetComponent<Collider2D>().enabled && coin.GetComponent<Renderer>().enabled);
        Player.RunFor(0.6f);
        // After 0.6 s a taken coin is destroyed, and Unity's null comparison then reports it as
        // null.
        Assert.Equal(taken, coin == null);
    }

    // One more dot every half second, up to three; an unrelated event leaves the popup open.
    [Fact]
    public void NetworkTipsAnimateUntilAClosingEvent()
    {
        UIManager.Instance.ShowNetworkTips("正在寻找对手");
        // Dots appear at 0.5 s and 1.0 s, so at 1.1 s there are two.
        Player.RunFor(1.1f);
        Assert.Equal("正在寻找对手..", Popup("NetworkTips"));
        Player.RunFor(1f);
        // The third dot comes at 1.5 s and the count wraps at 2.0 s, so at 2.1 s there are none.
        Assert.Equal("正在寻找对手", Popup("NetworkTips"));
        GameEventMessage.SendEvent("UpdateMode");
        Assert.NotNull(Popup("NetworkTips"));
        // MatchUpError is an event that closes the popup.
        GameEventMessage.SendEvent("MatchUpError");
        Assert.Null(Popup("NetworkTips"));
    }

    [Fact]
    public void BackKeyAsksBeforeQuitting()
    {
        for (int button = 1; button >= 0; button--)
        {
            // The confirm popup appears only after a frame has handled the key. Button 1 declines
            // and button 0 requests quit.
            Player.PressKey(KeyCode.Escape);
            Player.Frame();
            Assert.Equal("是否退出游戏", Popup("Confirm"));
            Press("Confirm", button);
            Assert.Equal(button == 0, Player.QuitRequested);
        }
    }
}
