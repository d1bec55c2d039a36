/*
 * Settings panel: mirrors stored music and sound levels onto two toggles and writes changes back
 * through SettingManager. It also fills localization parameters from the game config and app
 * version, and redeems a typed code through a server RPC whose JSON reply is added to the wallet.
 */
using UnityEngine;
using UnityEngine.UI;
using Nakama;
using I2.Loc;
using System;

public class UISetting : MonoBehaviour
{
    public Toggle musicToggle;
    public Toggle soundToggle;

    public Image musicIcon;
    public Image soundIcon;

    public Sprite musicOnSprite;
    public Sprite musicOffSprite;
    public Sprite soundOnSprite;
    public Sprite soundOffSprite;

    public InputField codeInput;
    public Button enterButton;
    public Text nameText;

    public LocalizationParamsManager DiscussParams;
    public LocalizationParamsManager VersionParams;

    private void Awake()
    {
        float sound = Singleton<SettingManager>.Instance.GetSound();
        // A stored level above -70 counts as on; SetSound and SetMusic store only 0 or -80, so
        // after any toggle the level is 0 (on) or -80 (off).
        soundToggle.isOn = sound > -70;

        float music = Singleton<SettingManager>.Instance.GetMusic();
        musicToggle.isOn = music > -70;

        // Listeners are attached after isOn is set, so these initial values do not call SetSound
        // or SetMusic.
        soundToggle.onValueChanged.AddListener(SetSound);
        musicToggle.onValueChanged.AddListener(SetMusic);
        DiscussParams.SetParameterValue("QQ", Singleton<GameDataManager>.Instance.gameConfig.discuss.qq);
        DiscussParams.SetParameterValue("DISCORD", Singleton<GameDataManager>.Instance.gameConfig.discuss.discord);
        VersionParams.SetParameterValue("VERSION", Application.version);

        enterButton.onClick.AddListener(CheckCode);
        nameText.text = Singleton<GameDataManager>.Instance.user.DisplayName ?? "";
    }

    public async void CheckCode()
    {
        // Codes are trimmed and upper-cased before the check, so " abc " is sent as ABC.
        string code = codeInput.text.Trim().ToUpper();
        if (string.IsNullOrEmpty(code))
        {
            Singleton<UIManager>.Instance.ShowTips("暗号不能为空");
            return;
        }

        try
        {
            IApiRpc response = await Singleton<NakamaManager>.Instance.RpcAsync(Singleton<GameDataManager>.Instance.gameName + ".enter_code", "{\"code\":\"" + code + "\"}");
            print(response.Payload);
            GameCodeData gameCodeData = JsonUtility.FromJson<GameCodeData>(response.Payload);
            // Each currency is added to the local wallet and announced only when the reply grants
            // a nonzero amount.
            if (gameCodeData.gold != 0)
            {
                Singleton<GameDataManager>.Instance.wallet.GoldRx.Value += gameCodeData.gold;
                Singleton<UIManager>.Instance.ShowTips("获得{0}金币", gameCodeData.gold.ToString());
            }

            if (gameCodeData.gem != 0)
            {
                Singleton<GameDataManager>.Instance.wallet.GemRx.Value += gameCodeData.gem;
                Singleton<UIManager>.Instance.ShowTips("获得{0}钻石", gameCodeData.gem.ToString());
            }
        }
        catch (Exception exp)
        {
            // Any RPC or parse failure is logged and reported with one generic tip.
            Debug.LogError(exp);
            Singleton<UIManager>.Instance.ShowTips("暗号错误或已使用");
        }
    }

    public void SetMusic(bool isOn)
    {
        musicIcon.sprite = isOn ? musicOnSprite : musicOffSprite;
        Singleton<SettingManager>.Instance.SetMusic(isOn ? 0 : -80f);
    }

    public void SetSound(bool isOn)
    {
        soundIcon.sprite = isOn ? soundOnSprite : soundOffSprite;
        Singleton<SettingManager>.Instance.SetSound(isOn ? 0 : -80f);
    }

    public void ShowLanguage()
    {
        Singleton<UIManager>.Instance.ShowPopup("Language");
    }
}

/// <summary>
/// Shape of the enter_code reply; JsonUtility maps keys by field name and leaves missing keys at 0,
/// which CheckCode treats as nothing granted.
/// </summary>
public class GameCodeData
{
    public double gold;
    public double gem;
    public int count;
}
