/*
 * Drives the name entry panel. On enable it either prepares a first-time entry with a random name
 * or prefills the current name and shows the rename cost in gold. ChangeName validates the trimmed
 * input before saving it and raising the login event.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIChangeName : MonoBehaviour {
    public InputField nameInput;
    public Button backButton;
    public Text enterText;
    public TextMeshProUGUI goldText;

    private void Start()
    {

    }

    private void OnEnable()
    {
        if (GameDataManager.Instance.user == null || string.IsNullOrEmpty(GameDataManager.Instance.user.DisplayName))
        {
            backButton.gameObject.SetActive(false);
            enterText.gameObject.SetActive(true);
            goldText.gameObject.SetActive(false);
            RandomName();
        }
        else
        {
            backButton.gameObject.SetActive(true);
            enterText.gameObject.SetActive(false);
            goldText.gameObject.SetActive(true);
            // <sprite=2> is a TextMeshPro inline sprite tag placed before the configured cost.
            goldText.text = GameUtil.GetTranslation("<sprite=2>{0}",
                    GameDataManager.Instance.gameConfig.change_name_gold);
            nameInput.text = GameDataManager.Instance.user.DisplayName;
        }
    }

    private void OnDisable()
    {

    }

    public async void ChangeName()
    {
        string name = nameInput.text.Trim();
        // An unchanged name returns silently. The null-conditional lets this check run before a
        // user exists, and an empty input then falls through to the empty check.
        if (name.Equals(GameDataManager.Instance.user?.DisplayName))
        {
            return;
        }
        else if (string.IsNullOrEmpty(name))
        {
            UIManager.Instance.ShowTips("名字不能为空");
            return;
        }
        else if (name.Length < 4 || name.Length > 8)
        {
            UIManager.Instance.ShowTips("名字必须是4-8个字");
            return;
        }

        try
        {
            await GameDataManager.Instance.SetDisplayName(name);
            // The event is sent only after SetDisplayName completes; a thrown error skips it and
            // shows a tip instead.
            Doozy.Engine.GameEventMessage.SendEvent(LoginManager.Instance.loginEvent);
        }
        catch (Exception e)
        {
            UIManager.Instance.ShowTips("修改名字失败");
            Debug.LogError(e);
        }
    }

    public void RandomName()
    {
        nameInput.text = NameUtils.GenerateName();
    }
}
