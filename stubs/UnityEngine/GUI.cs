// Stand-in of the Unity engine (UnityEngine.GUILayout): immediate-mode label, text field, button and space.
// The controls drawn on the last OnGUI pass are listed by Engine.Show(); the host clicks buttons by label and
// types into the text field that follows a label.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        static List<string> s_drawing = new List<string>();
        internal static List<string> s_shown = new List<string>();
        static readonly HashSet<string> s_buttons = new HashSet<string>(), s_clicks = new HashSet<string>();
        static HashSet<string> s_drawnButtons = new HashSet<string>(), s_drawnFields = new HashSet<string>();
        static readonly Dictionary<string, string> s_typed = new Dictionary<string, string>();
        static string s_lastLabel = "";

        internal static void Reset()
        {
            s_drawing.Clear(); s_shown.Clear(); s_buttons.Clear(); s_clicks.Clear(); s_typed.Clear();
            s_drawnButtons.Clear(); s_drawnFields.Clear(); s_lastLabel = "";
        }
        internal static void BeginPass() { s_drawing = new List<string>(); s_buttons.Clear(); s_lastLabel = ""; }
        internal static void EndPass()
        {
            s_shown = s_drawing;
            s_drawnButtons = new HashSet<string>(s_buttons);
            s_clicks.Clear();
        }
        static string Key(string label) { return (label ?? "").Trim().TrimEnd(':').Trim(); }
        internal static bool Click(string label)
        {
            if (!s_drawnButtons.Contains(label)) return false;
            s_clicks.Add(label);
            return true;
        }
        internal static bool Type(string label, string text)
        {
            if (!s_drawnFields.Contains(Key(label))) return false;
            s_typed[Key(label)] = text ?? "";
            return true;
        }

        /// <summary>
        /// Options are ignored here, so width and height settings have no effect, unlike Unity,
        /// where they size the control.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options)
        {
            s_lastLabel = text ?? "";
            s_drawing.Add("Label " + s_lastLabel);
        }
        public static string TextField(string text, params GUILayoutOption[] options)
        {
            string key = Key(s_lastLabel), typed;
            if (s_typed.TryGetValue(key, out typed)) { s_typed.Remove(key); text = typed; }
            s_drawnFields.Add(key);
            s_drawing.Add("Field " + key + ": " + text);
            return text;
        }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            s_buttons.Add(text ?? "");
            s_drawing.Add("Button " + text);
            return s_clicks.Remove(text ?? "");
        }
        /// <summary>
        /// This stub leaves no gap and records nothing, unlike Unity, which inserts that many
        /// pixels of space into the layout.
        /// </summary>
        public static void Space(float pixels) { }
    }
}
