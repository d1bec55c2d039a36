/*
 * Builds the mode selection popup once, in Start. It clears listTransform, places a
 * single-or-multiplayer toggle first, then adds one row for each ModeManager mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Nakama;
using Doozy.Engine.UI;
using Doozy.Engine;
using System.Collections.Concurrent;

public class UIModeList : MonoBehaviour
{

    public UIPopup popup;
    public UIModeListText textPrefab;
    public UIMultiplayText multiplayTextPrefab;
    public Transform listTransform;

    private void Awake() {
        // Replaces any inspector-assigned popup with the one on this GameObject.
        popup = GetComponent<UIPopup>();

    }

    // Start is called before the first frame update
    void Start()
    {
        UpdateModeList();
    }

    private void UpdateModeList() {
        GameUtil.Clear(listTransform);
        UIMultiplayText multiplayText = Instantiate<UIMultiplayText>(multiplayTextPrefab, Vector3.zero, Quaternion.identity, listTransform);
        foreach (ModeData data in Singleton<ModeManager>.Instance.modes) {
            UIModeListText text = Instantiate<UIModeListText>(textPrefab, Vector3.zero, Quaternion.identity, listTransform);
            text.SetModeData(data);
            // Each row's button image is handed to the toggle, so switching play type restyles
            // every row.
            multiplayText.addButonImage(text.buttonImage);
        }
    }



}
