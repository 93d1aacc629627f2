// Stand-in for the engine's uGUI (UnityEngine.UI, UnityEngine.Events) and for TextMeshPro (TMPro),
// which are not here: the components that the scenes bind, with the onClick and onValueChanged events
// that reach the handlers the scene names. A text prints its new text, with its object's name, when it
// has changed at the end of a frame, and a dropdown its options: that is the screen.
// UnityEngine.Rendering only has to exist.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke() => calls.ToList().ForEach(call => call());
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0) => calls.ToList().ForEach(call => call(arg0));

        /// <summary>Sets a control's value and, when it has changed, tells the listeners.</summary>
        internal void Change(ref T0 field, T0 value)
        {
            if (EqualityComparer<T0>.Default.Equals(field, value)) { return; }
            field = value;
            Invoke(value);
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        bool on = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn { get => on; set => onValueChanged.Change(ref on, value); }
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        string current = "", shown = "";

        public string text { get => current; set => current = value; }

        /// <summary>At the end of a frame, as the engine draws it.</summary>
        internal void Show()
        {
            if (current == shown) { return; }
            shown = current;
            Debug.Log(name + ": " + current?.Replace("\n", " | "));
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        string current = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text { get => current; set => onValueChanged.Change(ref current, value); }
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        int current;
        List<OptionData> list = new List<OptionData>();
        string shown = "";
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value { get => current; set => onValueChanged.Change(ref current, value); }

        public List<OptionData> options
        {
            get => list;
            set
            {
                list = value;
                string texts = string.Join(" | ", list.Select((option, i) => i + " " + option.text));
                if (texts == shown) { return; }
                shown = texts;
                Debug.Log(name + " options: " + texts);
            }
        }
    }
}
