// Replaces Doozy UI's popups: UIPopupManager, UIPopup, its content references and UIButton.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Doozy.Engine.UI
{
    public static class UIPopupManager
    {
        static readonly Dictionary<string, GameObject> popups = new Dictionary<string, GameObject>();

        // Queued popups show one at a time, the first in the list being on screen.
        internal static readonly List<UIPopup> PopupQueue = new List<UIPopup>();

        // Stands for Doozy's popup database: the prefab (with a UIPopup) shown under popupName.
        public static void RegisterPopup(string popupName, GameObject prefab)
        {
            popups[popupName] = prefab;
        }

        public static UIPopup ShowPopup(string popupName, bool addToPopupQueue = false)
        {
            if (!popups.TryGetValue(popupName, out var prefab))
            {
                Debug.LogWarning("UIPopupManager: no popup named " + popupName);
                return null;
            }
            var popup = UnityEngine.Object.Instantiate(prefab).GetComponent<UIPopup>();
            popup.PopupName = popupName;
            if (addToPopupQueue)
            {
                PopupQueue.Add(popup);
                if (PopupQueue.Count > 1)
                {
                    popup.gameObject.SetActive(false);
                    return popup;
                }
            }
            popup.Show();
            return popup;
        }
    }

    public class UIPopup : MonoBehaviour
    {
        public static readonly List<UIPopup> VisiblePopups = new List<UIPopup>();

        public string PopupName;
        public UIPopupContentReferences Data = new UIPopupContentReferences();
        bool closed;

        public static void HidePopup(string popupName)
        {
            foreach (var popup in VisiblePopups.ToArray())
            {
                if (popup.PopupName == popupName)
                {
                    popup.Hide();
                }
            }
        }

        internal void Show()
        {
            gameObject.SetActive(true);
            VisiblePopups.Add(this);
        }

        // Hiding destroys the popup, as Doozy does by default.
        public void Hide(bool instantAction = false)
        {
            if (closed)
            {
                return;
            }
            // instantAction is ignored, so the popup goes at once, while Doozy plays its hide
            // animation first unless instantAction is true.
            Close();
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            Close();
        }

        void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            VisiblePopups.Remove(this);
            var queue = UIPopupManager.PopupQueue;
            bool wasShown = queue.Count > 0 && queue[0] == this;
            queue.Remove(this);
            if (wasShown && queue.Count > 0)
            {
                queue[0].Show();
            }
        }
    }

    [Serializable]
    public class UIPopupContentReferences
    {
        public List<GameObject> Labels = new List<GameObject>();
        public List<Image> Images = new List<Image>();
        public List<UIButton> Buttons = new List<UIButton>();

        public void SetLabelsTexts(params string[] labels)
        {
            for (int i = 0; i < labels.Length && i < Labels.Count; i++)
            {
                Labels[i].GetComponent<Text>().text = labels[i];
            }
        }

        public void SetImagesSprites(params Sprite[] sprites)
        {
            for (int i = 0; i < sprites.Length && i < Images.Count; i++)
            {
                Images[i].sprite = sprites[i];
            }
        }

        public void SetButtonsCallbacks(params UnityAction[] callbacks)
        {
            for (int i = 0; i < callbacks.Length && i < Buttons.Count; i++)
            {
                Buttons[i].OnClick = callbacks[i];
            }
        }
    }

    // Pressed by ExecuteClick, or through a Button on the same GameObject.
    public class UIButton : MonoBehaviour
    {
        public UnityAction OnClick;

        void Awake()
        {
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(ExecuteClick);
            }
        }

        public void ExecuteClick()
        {
            OnClick?.Invoke();
        }
    }
}
