/*
 * Login screen. Start hides the login button on the mainland platform and otherwise shows it with
 * a Google Play label; Login picks the sign-in path by build type.
 */
using UnityEngine;
using UnityEngine.UI;


public class UILogin : MonoBehaviour {

    public Text loginText;

    public Button loginButton;

    // Start is called before the first frame update
    void Start() {
        var manager = Singleton<UIManager>.Instance;
        var gameData = Singleton<GameDataManager>.Instance;
        if (gameData.androidPlatform == AndroidPlatform.mainland) {
            loginButton.gameObject.SetActive(false);
        } else {
            loginText.text = GameUtil.GetTranslation("GooglePlay登录");
            loginButton.gameObject.SetActive(true);
        }
    }

    public void Login() {
        if (GameUtil.IsUnityDevelopmentBuild()) {
            // Development builds log in with a custom id kept in PlayerPrefs. It is created once
            // with a new GUID, so the same machine reuses one account.
            string custom_id = PlayerPrefs.GetString("custom_id");
            if (string.IsNullOrEmpty(custom_id)) {
                custom_id = GameUtil.NewGuid();
                PlayerPrefs.SetString("custom_id", custom_id);
            }
            Singleton<LoginManager>.Instance.LoginWithCustom(custom_id);
        } else {
            Singleton<LoginManager>.Instance.Login();
        }
    }
    
    /// <summary>
    /// 设备游客登录
    /// </summary>
    public void LoginWithDevice() {
        Singleton<LoginManager>.Instance.LoginWithDevice();
    }
    
}
