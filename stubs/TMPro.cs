// Stand-in written for this project: replaces the TextMesh Pro package (namespace TMPro): texts, input field and
// dropdown, with the members the scripts in src/ use and the host needs to build and drive widgets.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    /// <summary>Setting text fires onValueChanged when it changes; onEndEdit is fired by whoever ends an edit.</summary>
    public class TMP_InputField : UIBehaviour
    {
        string m_Text = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public string text
        {
            get { return m_Text; }
            set { if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    /// <summary>As in Unity, value is kept within the options (a set is ignored while there are none) and a change fires onValueChanged.</summary>
    public class TMP_Dropdown : UIBehaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions() { options.Clear(); m_Value = 0; }

        public void AddOptions(List<string> textos) { foreach (string t in textos) options.Add(new OptionData(t)); }
    }
}
