// Stand-in for Unity's uGUI (UnityEngine.UI) widgets and the EventSystems pointer types: state and events, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    // A click (from the player standing in for the EventSystem) invokes onClick when active and interactable.
    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; } = new UnityEvent();

        /// <summary>
        /// eventData is ignored here, so any pointer button clicks; Unity's Button reacts only to
        /// the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [NonSerialized] public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        [SerializeField] bool _isOn;
        [SerializeField] ToggleGroup _group;

        public ToggleGroup group
        {
            get => _group;
            set { SetToggleGroup(value, true); }
        }

        public bool isOn
        {
            get => _isOn;
            set { Set(value); }
        }

        // As Unity: a toggle turned on turns its group's others off; a group that may not be
        // empty keeps its last toggle on.
        void Set(bool value)
        {
            if (_isOn == value)
                return;
            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && isActiveAndEnabled)
            {
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this);
                }
            }
            onValueChanged.Invoke(_isOn);
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (_group != null)
                _group.UnregisterToggle(this);
            if (setMemberValue)
                _group = newGroup;
            if (newGroup != null && isActiveAndEnabled)
            {
                newGroup.RegisterToggle(this);
                if (isOn)
                    newGroup.NotifyToggleOn(this);
            }
        }

        void OnEnable() => SetToggleGroup(_group, false);
        void OnDisable() => SetToggleGroup(null, false);

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                isOn = !isOn;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        /// <summary>
        /// Unlike Unity, which throws when the toggle is not registered in the group, this stub
        /// turns the others off without checking.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in toggles.ToArray())
            {
                if (t != toggle)
                    t.isOn = false;
            }
        }

        // By reference: a destroyed toggle compares equal to any other destroyed one.
        public void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Exists(t => ReferenceEquals(t, toggle)))
                toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => toggles.RemoveAll(t => ReferenceEquals(t, toggle));

        public bool AnyTogglesOn() => toggles.Exists(t => t.isOn);
    }

    public class InputField : Selectable
    {
        [SerializeField] string _text = "";

        public string text
        {
            get => _text;
            // Unity's setter also applies the character limit and content-type validation and
            // raises onValueChanged; this one only stores the text.
            set => _text = value ?? "";
        }
    }
}
