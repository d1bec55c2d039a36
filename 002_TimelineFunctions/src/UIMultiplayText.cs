/*
 * Toggle between single and multiplayer play. Clicking it flips the SettingManager flag, redraws
 * the label and the sprite of every registered image, and raises UpdateMode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Nakama;
using Doozy.Engine.UI;
using Doozy.Engine;

public class UIMultiplayText : MonoBehaviour
{
    public Sprite singleSprite;
    public Sprite multiplaySprite;

    public Text nameText;
    public Button button;

    public List<Image> images;

    // Start is called before the first frame update
    void Start()
    {
        // When UIModeList creates this object, it registers the images in the same call that
        // instantiates it, so every row is in the list before this first redraw.
        UpdateButtons();
        button.onClick.AddListener(() => {
            bool currentPlay = Singleton<SettingManager>.Instance.GetSingletonPlay();
            Singleton<SettingManager>.Instance.SetSingletonPlay(!currentPlay);
            UpdateButtons();
            GameEventMessage.SendEvent("UpdateMode");
        });
    }

    private void UpdateButtons() {
        bool currentPlay = Singleton<SettingManager>.Instance.GetSingletonPlay();
        
        this.nameText.text = GameUtil.GetTranslation(currentPlay ? "单人模式" : "多人模式");

        foreach (Image image in images) {
            image.sprite = currentPlay ? singleSprite : multiplaySprite;
        }
    }

    public void addButonImage(Image buttonImage) {
        images.Add(buttonImage);
    }

}
