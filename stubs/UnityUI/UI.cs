// Stand-in for UnityEngine.UI's graphics and controls (Unity UI, not available here): state only.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps UI control state and runs only the logic the games rely on: buttons fire onClick when
    /// enabled, active and interactable under every enclosing canvas group; sliders clamp and
    /// report changes; the grid places active children in cells on enable, on each late update and
    /// whenever its size or spacing is set.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };

        public Graphic targetGraphic { get; set; }

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        void Awake()
        {
            if (targetGraphic == null)
            {
                targetGraphic = GetComponent<Graphic>();
            }
        }

        public virtual bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Unity also drops clicks from any button but the left one; these events carry no button,
        /// so every click counts here.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (enabled && gameObject.activeInHierarchy && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }

        public virtual float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (v != m_Value)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class AspectRatioFitter : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : UIBehaviour
    {
        Vector2 m_CellSize = new Vector2(100f, 100f);
        Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize { get => m_CellSize; set { m_CellSize = value; Layout(); } }

        public Vector2 spacing { get => m_Spacing; set { m_Spacing = value; Layout(); } }

        void OnEnable()
        {
            Layout();
        }

        void LateUpdate()
        {
            Layout();
        }

        // Start corner upper left, horizontal axis: rows left to right, as many columns as fit the width.
        void Layout()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            Rect r = rt.rect;
            int columns = Mathf.Max(1, Mathf.FloorToInt((r.width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            int i = 0;
            foreach (Transform child in rt)
            {
                RectTransform c = child as RectTransform;
                if (c == null || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                float x = r.xMin + (i % columns) * (m_CellSize.x + m_Spacing.x) + c.pivot.x * m_CellSize.x;
                float y = r.yMax - (i / columns) * (m_CellSize.y + m_Spacing.y) - (1f - c.pivot.y) * m_CellSize.y;
                c.sizeDelta = m_CellSize;
                c.localPosition = new Vector3(x, y, c.localPosition.z);
                i++;
            }
        }
    }
}
