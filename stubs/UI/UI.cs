// Stand-in of the Unity engine for this build (not Unity's code): UnityEngine.UI components (hold values, draw nothing).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Base of drawn UI elements; subclasses fill a VertexHelper in OnPopulateMesh.
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        protected static Texture2D s_WhiteTexture => Texture2D.whiteTexture;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        static Material s_DefaultMaterial;
        // Without a material of its own a Graphic uses the canvas default material, as in Unity.
        public virtual Material material { get => m_Material != null ? m_Material : s_DefaultMaterial ??= new Material(); set => m_Material = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Texture mainTexture => s_WhiteTexture;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// This does nothing here, so OnPopulateMesh is never called for a rebuild; Unity schedules
        /// a mesh rebuild for the next canvas update.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
        // Tweens the drawn tint in Unity; here the tint is not drawn, so nothing to do.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public override Texture mainTexture => sprite != null ? sprite.texture : base.mainTexture;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture != null ? texture : base.mainTexture;
    }

    // Text label; preferred size is estimated from the characters (half width for Latin, full for others).
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public virtual float preferredWidth
        {
            get
            {
                float max = 0;
                foreach (var line in m_Text.Split('\n'))
                {
                    float w = 0;
                    foreach (var c in line) w += c < 0x2000 ? 0.5f : 1f;
                    max = Math.Max(max, w);
                }
                return max * fontSize;
            }
        }
        public virtual float preferredHeight => m_Text.Length == 0 ? 0 : m_Text.Split('\n').Length * fontSize * lineSpacing;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    // Something the EventSystem can select. Its state follows interactable and the current selection.
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] ColorBlock m_Colors = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
        };
        [NonSerialized] bool hasSelection;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        // False when this or a parent CanvasGroup blocks interaction.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // The walk reaches the root on every call; Unity stops at a CanvasGroup whose
            // ignoreParentGroups is set, which this build doesn't model.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }

        /// <summary>
        /// Only Disabled, Selected or Normal come out here; pointer hover and press, which give
        /// Highlighted and Pressed in Unity, are not tracked.
        /// </summary>
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : hasSelection ? SelectionState.Selected : SelectionState.Normal;

        void OnSetProperty() { if (IsActive()) DoStateTransition(currentSelectionState, false); }

        protected override void OnEnable()
        {
            base.OnEnable();
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject) hasSelection = true;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            hasSelection = false;
            base.OnDisable();
        }

        // Unity tints or swaps the target graphic here; nothing is drawn in this build.
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; DoStateTransition(currentSelectionState, false); }
    }

    // Submitting (or clicking) an active, interactable button invokes onClick.
    public class Button : Selectable, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent(); // run-time listeners are not cloned
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Unity also moves the button into the pressed state for a moment on submit; here only
            // the listeners run.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        // Layout is not computed in this build.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect { }
    public class Outline : Shadow { }

    // Collects vertices and triangles that a Graphic builds.
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();
        public int currentVertCount => verts.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) => verts.Add(v);
        public void AddVert(Vector3 position, Color color, Vector2 uv0) => verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            foreach (var v in verts) AddVert(v);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
    }
}

namespace UnityEngine
{
    // One vertex of a UI mesh.
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
        public Vector2 uv0;
        public static UIVertex simpleVert = new UIVertex { color = Color.white };
    }
}
