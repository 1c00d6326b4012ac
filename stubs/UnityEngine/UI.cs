// Stand-in for the Unity engine's UI (UnityEngine.UI and UnityEngine.Events): the components the
// scripts use, holding their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Driver;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    /// <summary>The scripts only clear it; they add no listener.</summary>
    public class UnityEvent<T0>
    {
        public void RemoveAllListeners() { }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        string value = string.Empty;
        /// <summary>Null is kept as "", as Unity's Text does.</summary>
        public string text { get { return value; } set { this.value = value ?? string.Empty; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public static Selectable current;

        public void Select() { current = this; }
        internal virtual void Press() { }
        internal virtual void Cloned() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void Press() { onClick.Invoke(); }
        internal override void Cloned() { onClick = new ButtonClickedEvent(); }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        public bool isOn;

        /// <summary>
        /// Only flips isOn: onValueChanged is not raised and the other toggles of the group are not
        /// switched off. Unity's Toggle does both.
        /// </summary>
        internal override void Press() { isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        public IEnumerable<Toggle> ActiveToggles()
        {
            return Engine.LiveObjects().Select(g => g.GetComponent<Toggle>()).Where(t => t != null && t.group == this && t.isOn).ToList();
        }
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> stream = new List<UIVertex>();

        public void Clear() { stream.Clear(); }
        public void GetUIVertexStream(List<UIVertex> output)
        {
            output.Clear();
            output.AddRange(stream);
        }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) { stream.AddRange(verts); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
