/*
 * One selectable mode row. Clicking it stores the mode name as selected, raises UpdateMode so
 * listeners refresh, and hides the ModeList popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine;

public class UIModeListText : MonoBehaviour
{
    public Text nameText;
    public Image modeImage;
    public Button button;

    public Image buttonImage;

    public ModeData data;


    private void Awake() {
        button.onClick.AddListener(() => {
            // Clicks made before SetModeData has run are ignored.
            if (data == null) return;
            Singleton<ModeManager>.Instance.selectModeName = data.modeName;
            GameEventMessage.SendEvent("UpdateMode");
            Singleton<UIManager>.Instance.HidePopup("ModeList");
        });

    }

    public void SetModeData(ModeData data) {
        this.data = data;
        nameText.text = GameUtil.GetTranslation(data.displayName);

        // The mode image is optional.
        if (modeImage != null) {
            modeImage.sprite = data.sprite;
        }
    }

}
