/*
 * Switches the I2 Localization language to the given name, then hides the UIPopup on this
 * GameObject.
 */
using UnityEngine;
using Doozy.Engine.UI;
using I2.Loc;

public class UILanguage : MonoBehaviour
{

    public void SetLanguage(string languageName) {
        LocalizationManager.CurrentLanguage = languageName;
        GetComponent<UIPopup>().Hide();
    }
}
