// Stand-in for the engine's immediate-mode GUI (UnityEngine's GUI, GUILayout and GUIStyle), which is
// not here. There is no renderer: each OnGUI pass is written down as a text screen (labels, [buttons],
// grid cells with the selected one as [*cell*]) and printed when it changes. The action
// `press <text> [n]` presses, in the next pass, the n-th button or grid cell that shows that text.
// As in the engine, layout groups must be balanced in each pass unless GUIUtility.ExitGUI ends it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Color backgroundColor { get; set; }

        static readonly List<string> lines = new List<string>();
        static List<string> controls = new List<string>(), passControls = new List<string>();
        static string shown = "", pressText;
        static int pressNumber, seen, groups;
        static bool pressed;
        internal static bool exited;

        internal static void BeginPass()
        {
            lines.Clear();
            passControls = new List<string>();
            seen = 0;
            groups = 0;
            pressed = exited = false;
        }

        internal static void Begin() => groups++;

        internal static void End()
        {
            if (--groups < 0) { Debug.LogError("GUI Error: a layout group ended that was not begun"); }
        }

        internal static void EndPass()
        {
            controls = passControls;
            if (groups > 0 && !exited) { Debug.LogError("GUI Error: " + groups + " layout groups left open at the end of OnGUI"); }
            if (pressText != null)
            {
                Debug.Log("Nothing to press: " + pressText + " " + pressNumber);
                pressText = null;
            }
            string screen = string.Join("\n", lines);
            if (!pressed && screen != shown)
            {
                shown = screen;
                Console.WriteLine("=== screen ===\n" + screen);
            }
        }

        internal static void Press(string text)
        {
            pressText = text.Trim();
            pressNumber = 1;
            int space = pressText.LastIndexOf(' ');
            if (!controls.Contains(pressText) && space > 0 && int.TryParse(pressText.Substring(space + 1), out int number))
            {
                pressText = pressText.Substring(0, space);
                pressNumber = number;
            }
        }

        internal static void Write(string line) => lines.Add(line);

        internal static bool Hit(string text)
        {
            passControls.Add(text.Trim());
            if (pressText == null || text.Trim() != pressText || ++seen != pressNumber) { return false; }
            pressText = null;
            pressed = true;
            return true;
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The rect is ignored here; an area only writes a separator line and opens a group.
        /// </summary>
        public static void BeginArea(Rect screenRect) { GUI.Write("----"); GUI.Begin(); }
        public static void EndArea() => GUI.End();
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { GUI.Begin(); return scrollPosition; }
        public static void EndScrollView() => GUI.End();
        public static void BeginVertical(string style) => GUI.Begin();
        public static void EndVertical() => GUI.End();
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        /// <summary>
        /// The style is ignored here; only the text goes onto the screen.
        /// </summary>
        public static void Label(string text, GUIStyle style) => GUI.Write(text);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Write("[" + text + "]");
            return GUI.Hit(text);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (GUI.Hit(texts[i])) { selected = i; }
            }
            GUI.Write(string.Join(" ", texts.Select((text, i) => i == selected ? "[*" + text + "*]" : "[" + text + "]")));
            return selected;
        }
    }

    public static class GUIUtility
    {
        /// <summary>Ends the OnGUI pass here; the engine drops the layout groups that are open.</summary>
        public static void ExitGUI()
        {
            GUI.exited = true;
            throw new ExitGUIException();
        }
    }

    public sealed class ExitGUIException : Exception { }

    public sealed class GUILayoutOption { }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState(), onNormal = new GUIStyleState(), hover = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;

        public GUIStyle() { }

        /// <summary>
        /// Copies only fontSize and fontStyle, so normal, active, onNormal and hover stay new empty
        /// states. The engine's GUIStyle(other) copies the whole style, including these states.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle(), label = new GUIStyle();
    }
}
