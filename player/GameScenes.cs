// The scenes, prefabs and popups as the Unity editor would have saved them, built by code for the
// Unity stand-in. Missing art is a blank placeholder sprite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using Doozy.Engine.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class GameScenes
{
    public const string MainScene = "FxxkerMaster";
    public const string PlayScene = "Fxxker_Nakama";

    /// <summary>
    /// Every builder below assigns this sprite, so Register creates it before anything else.
    /// </summary>
    static Sprite blank;

    // The Joystick Pack component of the play scene's joystick (the player's --joystick option).
    public static Type JoystickKind = typeof(VariableJoystick);

    /// <summary>
    /// Registers the scenes, the Resources prefabs and the popups; the game reaches the server at
    /// host:port.
    /// </summary>
    public static void Register(string host, int port)
    {
        blank = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        var products = new[]
        {
            Product("character_1", ProductCategory.Character, "Prefabs/Characters/Kight"),
            Product("character_2", ProductCategory.Character, "Prefabs/Characters/Ninja"),
            Product("character_3", ProductCategory.Character, "Prefabs/Characters/King"),
            Product("weapon_1", ProductCategory.Weapon, "Prefabs/Weapon/Hammer"),
            Product("weapon_2", ProductCategory.Weapon, "Prefabs/Weapon/Sword"),
        };
        foreach (var product in products)
        {
            // Each prefab is registered under the same prefabPath its ProductData holds;
            // characters and weapons get different builders.
            Player.RegisterResource(product.prefabPath, product.category == ProductCategory.Character ? CharacterPrefab(product.id) : WeaponPrefab(product.id));
        }
        // The fighter is a Resources prefab as well, at the root path "NakamaFxxkerPlayer".
        Player.RegisterResource("NakamaFxxkerPlayer", FighterPrefab());
        // The mode names "endless" and "time" are used again as the leaderboard names in
        // RegisterPopups.
        var modes = new List<ModeData>
        {
            Mode("endless", "无尽模式", Player.BuildAsset(() => Node("EndlessMode", null, typeof(EndlessMode)))),
            Mode("time", "限时模式", Player.BuildAsset(() => Node("TimeMode", null, typeof(TimeMode)))),
        };
        // Popups are registered before either scene is, so both scenes share the same popup
        // prefabs.
        RegisterPopups();
        // The lambda carries host, port, products and modes into the main scene's builder.
        Player.RegisterScene(MainScene, () => BuildMain(host, port, products, modes));
        Player.RegisterScene(PlayScene, BuildPlay);
    }

    static void BuildMain(string host, int port, ProductData[] products, List<ModeData> modes)
    {
        var master = Node("Master", null, typeof(DontDestroyOnLoadBehaviour));
        var config = Node("Config", master.transform, typeof(GameConfig));
        config.AddComponent<PlatformConfig>().androidPlatform = AndroidPlatform.Googleplay;
        config.AddComponent<FxxkerConfig>().products = products;
        // One entry serves as both main and debug server, so either setting reaches host:port;
        // "defaultkey" is Nakama's stock server key.
        var server = new NakamaConfigData { host = host, port = port, server_key = "defaultkey" };
        var nakama = config.AddComponent<NakamaConfig>();
        nakama.mainServerConfig = server;
        nakama.debugServerConfig = server;
        config.AddComponent<LoginConfig>();
        config.AddComponent<ModeConfig>().modes = modes;
        config.AddComponent<AdvertisingConfig>();
        config.AddComponent<InAppPurchasingConfig>();
        config.AddComponent<SettingConfig>().audioMixer = new AudioMixer("MusicVolume", "UIVolume");
        config.AddComponent<ShareConfig>().Logo = new Texture2D(16, 16);
        config.AddComponent<RunInBackgroundConfig>().runInBackground = true;
        config.AddComponent<TargetFrameRateConfig>();
        // Placed in the scene, so any of these that derive from Singleton is found by Instance
        // instead of being created on its own object.
        Node("Managers", master.transform, typeof(NakamaManager), typeof(GameDataManager), typeof(LoginManager),
            typeof(ShopManager), typeof(ModeManager), typeof(SettingManager), typeof(MatchCommunicationManager),
            typeof(MatchmakingManager), typeof(UnitsManager), typeof(FxxkerPlayManager), typeof(UIManager),
            typeof(AdvertisingManager), typeof(InAppPurchasingManager), typeof(NotificationsManager),
            typeof(ShareManager), typeof(FriendManager), typeof(ChatManager), typeof(FxxkerManager));
        Node("UnityMainThreadDispatcher", master.transform, typeof(UnityMainThreadDispatcher));

        // Each view is a direct child of an object named Canvas; the view command finds views by
        // that parent name.
        var canvas = UI("Canvas", null).transform;
        var login = UI("Login", canvas).AddComponent<UILogin>();
        login.loginButton = ButtonNode("LoginButton", login.transform);
        login.loginText = Label("LoginText", login.loginButton.transform);

        var changeName = UI("ChangeName", canvas).AddComponent<UIChangeName>();
        changeName.nameInput = UI("NameInput", changeName.transform).AddComponent<InputField>();
        changeName.backButton = ButtonNode("BackButton", changeName.transform);
        changeName.enterText = Label("EnterText", changeName.transform, "进入游戏");
        changeName.goldText = TmpLabel("GoldText", changeName.transform);

        var lobby = UI("Lobby", canvas).AddComponent<UIMain>();
        lobby.GoldText = Label("GoldText", lobby.transform);
        lobby.GemText = Label("GemText", lobby.transform);
        lobby.modeText = Label("ModeText", lobby.transform);
        lobby.modeImage = ImageNode("ModeImage", lobby.transform);
        lobby.singleSprite = blank;
        lobby.multiplaySprite = blank;
        var modeTitle = Label("ModeTitle", lobby.transform, "模式");
        modeTitle.gameObject.AddComponent<Localize>().LocalizeEvent.AddListener(lobby.OnModeModifyLocalization);

        var shop = UI("Shop", canvas).AddComponent<UIShop>();
        shop.GoldText = Label("GoldText", shop.transform);
        shop.GemText = Label("GemText", shop.transform);
        // The order follows ProductCategory: Character is index 0, Weapon is index 1.
        shop.categoryGrids = new[] { UI("Characters", shop.transform).AddComponent<ToggleGroup>(), UI("Weapons", shop.transform).AddComponent<ToggleGroup>() };
        shop.iconPrefab = Player.BuildAsset(() => IconPrefab().gameObject).GetComponent<UIProductIcon>();
        shop.buyButton = ButtonNode("BuyButton", shop.transform);
        // amountText sits under the buy button, not under the shop.
        shop.amountText = TmpLabel("AmountText", shop.buyButton.transform);
        Node("ShopPreview", shop.transform, typeof(FxxkeShopCreator));

        var gameOver = UI("GameOver", canvas).AddComponent<UIGameOver>();
        gameOver.titleText = Label("TitleText", gameOver.transform);
        gameOver.numberText = Label("NumberText", gameOver.transform);
        gameOver.subText1 = Label("SubText1", gameOver.transform);
        gameOver.subText2 = Label("SubText2", gameOver.transform);
        gameOver.goldText = TmpLabel("GoldText", gameOver.transform);
        gameOver.goldWatchAdText = TmpLabel("GoldWatchAdText", gameOver.transform);
        gameOver.goldLimitText = Label("GoldLimitText", gameOver.transform);
        gameOver.shareButton = ButtonNode("ShareButton", gameOver.transform);
        gameOver.goldWatchAdButton = ButtonNode("GoldWatchAdButton", gameOver.transform);
    }

    static void BuildPlay()
    {
        var camera = Node("Main Camera", null, typeof(Camera), typeof(ProCamera2D), typeof(ProCamera2DPixelPerfect), typeof(ProCamera2DRooms), typeof(MasterCamera));
        // Camera.main finds a camera by the "MainCamera" tag.
        camera.tag = "MainCamera";
        // At z -10 the camera sees the scene at z 0 ten units ahead.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<ProCamera2DPixelPerfect>().PixelsPerUnit = 32;
        // Rect(0, 0, 40, 24) gives one room 40 units by 24.
        camera.GetComponent<ProCamera2DRooms>().Rooms.Add(new Room { ID = "Arena", Dimensions = new Rect(0, 0, 40, 24) });
        // Four spawn points, mirrored left to right, one for each of a mode's maxPlayers of 4.
        var points = new[] { new Vector3(-12, 0, 0), new Vector3(-4, 4, 0), new Vector3(4, 4, 0), new Vector3(12, 0, 0) };
        foreach (var point in points)
        {
            var spawn = Node("SpawnPoint", null, typeof(SpawnPoint), typeof(SpriteRenderer));
            spawn.transform.position = point;
        }
        var killZone = Node("KillZone", null, typeof(FxxkerKillZone), typeof(PolygonCollider2D));
        // The kill zone sits 15 units below the origin, under every spawn point.
        killZone.transform.position = new Vector3(0, -15, 0);

        var canvas = UI("Canvas", null).transform;
        var joystick = UI("Joystick", canvas);
        joystick.GetComponent<RectTransform>().anchoredPosition = new Vector2(270, 400);
        var background = UI("Background", joystick.transform).GetComponent<RectTransform>();
        background.sizeDelta = new Vector2(256, 256);
        var handle = UI("Handle", background.transform).GetComponent<RectTransform>();
        // The game's scripts read a VariableJoystick, so it rides along with any other kind, after it.
        foreach (var kind in new[] { JoystickKind, typeof(VariableJoystick) }.Distinct())
        {
            var component = joystick.AddComponent(kind);
            // SetField walks base types, so fields declared on a base class are set as well.
            SetField(component, "background", background);
            SetField(component, "handle", handle);
        }
        UI("Finger", canvas).AddComponent<UIFinger>();

        var leaderBoard = UI("LeaderBoard", canvas).AddComponent<GameLeaderBoard>();
        // The row prefab is a built asset; MyPlayerText is a live row inside the board.
        leaderBoard.textPrefab = Player.BuildAsset(() => LeaderBoardRow<GameLeaderBoardText>("LeaderBoardText", null).gameObject).GetComponent<GameLeaderBoardText>();
        leaderBoard.myPlayeText = LeaderBoardRow<GameLeaderBoardText>("MyPlayerText", leaderBoard.transform);
        leaderBoard.rankListTransform = UI("RankList", leaderBoard.transform).transform;

        var revive = UI("Revive", canvas).AddComponent<UIRevive>();
        revive.adsButton = ButtonNode("AdsButton", revive.transform);
        revive.goldButton = ButtonNode("GoldButton", revive.transform);
        revive.goldText = Label("GoldText", revive.goldButton.transform);
        revive.numberText = TmpLabel("NumberText", revive.transform);

        // pingText is a direct child of Canvas, not of the Play view.
        UI("Play", canvas).AddComponent<UIPlay>().pingText = Label("PingText", canvas);
        // This label belongs to no view; only its "CountdownText" tag marks it.
        Label("CountdownText", canvas).gameObject.tag = "CountdownText";
    }

    static void RegisterPopups()
    {
        // Popup arguments count labels, buttons and images: Tips has one label and one button.
        Popup("Tips", 1, 1, 0);
        Popup("NetworkTips", 1, 1, 0, typeof(UINetworkTips));
        // Confirm has two buttons, which the popup command reaches as 0 and 1.
        Popup("Confirm", 1, 2, 0);
        Popup("GameList", 0, 1, 0, typeof(UIGameList));

        var product = Popup("Product", 0, 1, 1, typeof(UIShowProduct)).GetComponent<UIShowProduct>();
        // Images[0] needs the image count of 1 given above; with 0 this line throws.
        product.product = product.GetComponent<UIPopup>().Data.Images[0];
        product.effect = ImageNode("Effect", product.transform);
        product.shareButton = ButtonNode("ShareButton", product.transform);

        // Screenshot has three labels, one button and two images.
        Popup("Screenshot", 3, 1, 2, typeof(UIScreenshot));

        var setting = Popup("Setting", 0, 1, 0, typeof(UISetting)).GetComponent<UISetting>();
        setting.musicToggle = UI("MusicToggle", setting.transform).AddComponent<Toggle>();
        setting.soundToggle = UI("SoundToggle", setting.transform).AddComponent<Toggle>();
        setting.musicIcon = ImageNode("MusicIcon", setting.transform);
        setting.soundIcon = ImageNode("SoundIcon", setting.transform);
        // All four sprites are the one blank sprite, so on and off look alike.
        setting.musicOnSprite = setting.musicOffSprite = setting.soundOnSprite = setting.soundOffSprite = blank;
        setting.codeInput = UI("CodeInput", setting.transform).AddComponent<InputField>();
        setting.enterButton = ButtonNode("EnterButton", setting.transform);
        setting.nameText = Label("NameText", setting.transform);
        // The {[NAME]} parts are I2 Localization parameters that LocalizationParamsManager fills
        // in.
        setting.DiscussParams = ParamsLabel("DiscussText", setting.transform, "QQ {[QQ]} Discord {[DISCORD]}");
        setting.VersionParams = ParamsLabel("VersionText", setting.transform, "v{[VERSION]}");

        var leaderboard = Popup("Leaderboard", 0, 1, 0, typeof(UILeaderboard)).GetComponent<UILeaderboard>();
        // One row prefab serves both boards; each board gets its own MyPlayerText and rank list.
        var rowPrefab = Player.BuildAsset(() => LeaderBoardRow<UILeaderBoardText>("LeaderBoardText", null).gameObject).GetComponent<UILeaderBoardText>();
        foreach (var name in new[] { "endless", "time" })
        {
            leaderboard.allLeaderboardList.Add(new UILeaderboardData
            {
                name = name,
                textPrefab = rowPrefab,
                myPlayeText = LeaderBoardRow<UILeaderBoardText>("MyPlayerText", leaderboard.transform),
                rankListTransform = UI(name, leaderboard.transform).transform,
            });
        }

        var modeList = Popup("ModeList", 0, 1, 0, typeof(UIModeList)).GetComponent<UIModeList>();
        modeList.listTransform = UI("List", modeList.transform).transform;
        modeList.textPrefab = Player.BuildAsset(() =>
        {
            var text = UI("ModeListText", null).AddComponent<UIModeListText>();
            text.nameText = Label("NameText", text.transform);
            text.modeImage = ImageNode("ModeImage", text.transform);
            text.button = ButtonNode("Button", text.transform);
            text.buttonImage = text.button.gameObject.AddComponent<Image>();
            return text.gameObject;
        }).GetComponent<UIModeListText>();
        modeList.multiplayTextPrefab = Player.BuildAsset(() =>
        {
            var text = UI("MultiplayText", null).AddComponent<UIMultiplayText>();
            text.singleSprite = text.multiplaySprite = blank;
            text.nameText = Label("NameText", text.transform);
            text.button = ButtonNode("Button", text.transform);
            text.images = new List<Image>();
            return text.gameObject;
        }).GetComponent<UIMultiplayText>();

        var gemList = Popup("GemList", 0, 1, 0, typeof(UIGemList)).GetComponent<UIGemList>();
        gemList.gemButton = ButtonNode("GemButton", gemList.transform);
        gemList.gemText = TmpLabel("GemText", gemList.gemButton.transform);
        gemList.gemtCountText = Label("GemCountText", gemList.transform);

        Popup("Language", 0, 1, 0, typeof(UILanguage));
    }

    /// <summary>
    /// A popup prefab with its labels, buttons and images, registered under its name.
    /// </summary>
    static GameObject Popup(string name, int labels, int buttons, int images, params Type[] components)
    {
        // Children are named Label0, Button0, Image0 and on, in the order Data lists them.
        var prefab = Player.BuildAsset(() =>
        {
            var root = UI(name, null);
            var data = root.AddComponent<UIPopup>().Data;
            for (int i = 0; i < labels; i++)
            {
                data.Labels.Add(Label("Label" + i, root.transform).gameObject);
            }
            for (int i = 0; i < buttons; i++)
            {
                var button = ButtonNode("Button" + i, root.transform).gameObject;
                // The order of Data.Buttons is the index the popup command uses.
                data.Buttons.Add(button.AddComponent<UIButton>());
                button.AddComponent<HidesPopup>();
            }
            for (int i = 0; i < images; i++)
            {
                data.Images.Add(ImageNode("Image" + i, root.transform));
            }
            // Extra components are added after Data is filled.
            foreach (var type in components)
            {
                root.AddComponent(type);
            }
            return root;
        });
        UIPopupManager.RegisterPopup(name, prefab);
        return prefab;
    }

    static GameObject FighterPrefab()
    {
        return Player.BuildAsset(() =>
        {
            // Unit and NakamaFxxker must share the object with SmoothSyncNakama, which finds both
            // with GetComponent.
            var fighter = Node("NakamaFxxkerPlayer", null, typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(SpriteRenderer),
                typeof(Fxxker), typeof(NakamaFxxker), typeof(Unit), typeof(Smooth.SmoothSyncNakama));
            fighter.tag = "Player";
            fighter.GetComponent<NakamaFxxker>().canReviveCount = 1;
            fighter.GetComponent<Rigidbody2D>().mass = 2;
            return fighter;
        });
    }

    static GameObject CharacterPrefab(string id)
    {
        return Player.BuildAsset(() =>
        {
            var character = Node(id, null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(Fxxker));
            character.GetComponent<SpriteRenderer>().sprite = blank;
            character.GetComponent<Rigidbody2D>().mass = 2;
            // A triangle one unit wide and tall: base corners at y -0.5, apex at (0, 0.5).
            character.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0, 0.5f) };
            // The Rigidbody2D is added before the joint, which needs one on its object.
            var hinge = Node("Hinge", character.transform, typeof(Rigidbody2D), typeof(HingeJoint2D)).GetComponent<HingeJoint2D>();
            // Only the torque limit is set; motorSpeed stays 0.
            hinge.motor = new JointMotor2D { maxMotorTorque = 1000 };
            Node("Hair", character.transform, typeof(SpriteRenderer)).tag = "Hair";
            return character;
        });
    }

    static GameObject WeaponPrefab(string id)
    {
        return Player.BuildAsset(() =>
        {
            // Rigidbody2D comes before SliderJoint2D for the same reason as the hinge.
            var weapon = Node(id, null, typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(SpriteRenderer), typeof(SliderJoint2D));
            weapon.GetComponent<SpriteRenderer>().sprite = blank;
            var slider = weapon.GetComponent<SliderJoint2D>();
            // On a slider joint, maxMotorTorque acts as the motor's force limit.
            slider.motor = new JointMotor2D { maxMotorTorque = 500 };
            // The weapon slides between 0 and 2 units along the joint's axis.
            slider.limits = new JointTranslationLimits2D { min = 0, max = 2 };
            return weapon;
        });
    }

    static UIProductIcon IconPrefab()
    {
        var icon = UI("ProductIcon", null);
        icon.AddComponent<Toggle>();
        var script = icon.AddComponent<UIProductIcon>();
        script.icon = ImageNode("Icon", icon.transform);
        script.selectedImage = ImageNode("Selected", icon.transform);
        script.ownedImage = ImageNode("Lock", icon.transform);
        return script;
    }

    static T LeaderBoardRow<T>(string name, Transform parent) where T : Component
    {
        var row = UI(name, parent);
        var script = row.AddComponent<T>();
        foreach (var field in new[] { "rankText", "nameText", "killText", "scoreText" })
        {
            // Each row type needs these four fields as public fields; GetField returns null for
            // any other, and SetValue then throws.
            typeof(T).GetField(field).SetValue(script, Label(field, row.transform));
        }
        // (1, 0.92, 0.016) is Unity's Color.yellow.
        typeof(T).GetField("myColor").SetValue(script, new Color(1, 0.92f, 0.016f));
        return script;
    }

    static ProductData Product(string id, ProductCategory category, string prefabPath)
    {
        var product = ScriptableObject.CreateInstance<ProductData>();
        product.name = id;
        product.id = id;
        product.category = category;
        product.icon = product.item = blank;
        product.diaplayName = id;
        product.prefabPath = prefabPath;
        return product;
    }

    static ModeData Mode(string modeName, string displayName, GameObject prefab)
    {
        // The prefab's only script, EndlessMode or TimeMode, must derive from Mode for this lookup
        // to find it; 4 matches the four spawn points.
        prefab.GetComponent<Mode>().maxPlayers = 4;
        return new ModeData
        {
            modeName = modeName,
            displayName = displayName,
            sprite = blank,
            prefab = prefab,
            playSceneData = new[] { new PlaySceneData { sceneName = PlayScene } },
        };
    }

    static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        // With false the new object keeps its local position, rotation and scale instead of being
        // adjusted to the parent's world transform.
        go.transform.SetParent(parent, false);
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static GameObject UI(string name, Transform parent)
    {
        var go = Node(name, parent);
        // In Unity a RectTransform replaces the Transform, so UI nodes get it before any UI
        // component.
        go.AddComponent<RectTransform>();
        return go;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = UI(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static TextMeshProUGUI TmpLabel(string name, Transform parent)
    {
        return UI(name, parent).AddComponent<TextMeshProUGUI>();
    }

    static Image ImageNode(string name, Transform parent)
    {
        var image = UI(name, parent).AddComponent<Image>();
        image.sprite = blank;
        return image;
    }

    static Button ButtonNode(string name, Transform parent)
    {
        var button = UI(name, parent);
        button.AddComponent<Image>().sprite = blank;
        return button.AddComponent<Button>();
    }

    static LocalizationParamsManager ParamsLabel(string name, Transform parent, string term)
    {
        // The raw term is also the label's starting text.
        var label = Label(name, parent, term).gameObject;
        label.AddComponent<Localize>();
        return label.AddComponent<LocalizationParamsManager>();
    }

    // The designer's default for a popup button: it hides its own popup; SetButtonsCallbacks replaces it.
    class HidesPopup : MonoBehaviour
    {
        void Awake() => GetComponent<UIButton>().OnClick = () => gameObject.GetComponentInParent<UIPopup>().Hide();
    }

    /// <summary>
    /// Sets a [SerializeField] private field, as the editor's inspector does.
    /// </summary>
    static void SetField(object target, string field, object value)
    {
        // Each level is searched with DeclaredOnly, because a private field of a base class is
        // reachable only through its declaring type; a name found nowhere is skipped without
        // error.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
    }
}
