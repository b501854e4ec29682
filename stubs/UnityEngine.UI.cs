// Stand-in written for this project: replaces Unity's UnityEngine.UI package (Graphic, Image, Slider, Toggle, Button)
// with the members the scripts in src/ use and the host needs to build and drive widgets.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    /// <summary>The value stays within minValue..maxValue; a change fires onValueChanged, as in Unity.</summary>
    public class Slider : UIBehaviour
    {
        float m_MinValue = 0f, m_MaxValue = 1f, m_Value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            float novo = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == novo) return;
            m_Value = novo;
            onValueChanged.Invoke(novo);
        }
    }

    public class Toggle : UIBehaviour
    {
        bool m_IsOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    /// <summary>As the event system does: the topmost (last made) active button under the mouse takes a left press,
    /// and a release over the same button fires onClick. Its rect is sizeDelta around its position, in screen pixels.</summary>
    public class Button : UIBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        static Button pressionado;

        void Update()
        {
            if (Input.GetMouseButtonDown(0)) pressionado = Sob();
            if (Input.GetMouseButtonUp(0) && pressionado == this && Sob() == this) onClick.Invoke();
        }

        static Button Sob()
        {
            Button topo = null;
            foreach (Button b in FindObjectsOfType<Button>())
            {
                Vector3 d = Input.mousePosition - b.transform.position;
                Vector2 m = ((RectTransform)b.transform).sizeDelta / 2;
                if (Mathf.Abs(d.x) <= m.x && Mathf.Abs(d.y) <= m.y) topo = b;
            }
            return topo;
        }
    }
}
