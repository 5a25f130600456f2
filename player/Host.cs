// The host's part: the window, mouse, keyboard, drops and OS dialogs, driven by input lines.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DordaTra.LCC.App;
using DordaTra.LCC.UI;
using Dordatra.Log;
using Com.Dordatra.Monitor;
using TMPro;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DordaTra.Player
{
    /// <summary>
    /// Each command that feeds input runs one or more engine frames afterwards, so its effect is in
    /// place before the next line is read; answer, dump and quit run no frame.
    /// </summary>
    public static class Host
    {
        /// <summary>Runs one input line; false when the program has quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            output.WriteLine("> " + line);
            // The trimmed line is split at its first space only, so rest keeps every later space:
            // "type Form/Name John Smith" gives rest "Form/Name John Smith". A blank line gives
            // the empty command.
            var parts = line.Trim().Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "":
                    break;
                case "frames":
                    // An empty or non-numeric count throws FormatException, and this method does
                    // not catch it.
                    Engine.RunFrames(int.Parse(rest));
                    break;
                case "click":
                    var target = Find(rest, output);
                    // When the path is not found, Find has already printed why, and no frame runs.
                    if (target != null)
                    {
                        EventSystem.Click(target);
                        Engine.RunFrames(1);
                    }
                    break;
                case "mouse":
                    // Repeated spaces give no empty arguments, so "mouse 10  20" still reads x 10
                    // and y 20.
                    Mouse(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "scroll":
                    Input.Scroll(Parse(rest));
                    Engine.RunFrames(1);
                    break;
                case "key":
                    Key(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "type":
                    // The field path ends at the first space; whatever follows, which may hold
                    // spaces or be empty, is the text to type.
                    var typeParts = rest.Split(' ', 2);
                    var field = Find(typeParts[0], output);
                    var input = field != null ? field.GetComponent<InputFieldBase>() : null;
                    if (input != null)
                    {
                        input.HostType(typeParts.Length > 1 ? typeParts[1] : "");
                        Engine.RunFrames(1);
                    }
                    else if (field != null)
                    {
                        output.WriteLine("! no input field at " + typeParts[0]);
                    }
                    break;
                case "drop":
                    DragDropHandler.instance.Drop(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    Engine.RunFrames(2);
                    break;
                case "answer":
                    StandaloneFileBrowser.EnqueueAnswer(rest);
                    break;
                case "dump":
                    Dump(output);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine("! unknown command: " + parts[0]);
                    break;
            }
            // This is read after the command has run, so the caller sees the engine state that the
            // command left.
            return Engine.Running;
        }

        /// <summary>
        /// Arguments are x and y, then optionally a state and a button index; any state other than
        /// "down" releases. "mouse 100 200 down 1" moves to (100, 200) and presses KeyCode.Mouse0 +
        /// 1. Fewer than two arguments throw.
        /// </summary>
        private static void Mouse(string[] args)
        {
            Input.SetMousePosition(new Vector3(Parse(args[0]), Parse(args[1]), 0f));
            if (args.Length > 2)
            {
                int button = args.Length > 3 ? int.Parse(args[3]) : 0;
                Input.SetKey(KeyCode.Mouse0 + button, args[2] == "down");
            }
            Engine.RunFrames(1);
        }

        private static void Key(string[] args)
        {
            // Enum.Parse ignores case, so "escape" names KeyCode.Escape, and an unknown name
            // throws. With a state word, the key is set for one frame. Without one, the key is
            // pressed on one frame and released on the next, so both changes are seen.
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), args[0], true);
            if (args.Length > 1)
            {
                Input.SetKey(key, args[1] == "down");
                Engine.RunFrames(1);
                return;
            }
            Input.SetKey(key, true);
            Engine.RunFrames(1);
            Input.SetKey(key, false);
            Engine.RunFrames(1);
        }

        private static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>A GameObject path such as ToolBarView/m_MeasureBtn: the first name anywhere in the scene, each next one below it.</summary>
        public static GameObject Find(string path, TextWriter output)
        {
            var names = path.Split('/');
            GameObject found = null;
            foreach (var go in Engine.AllGameObjects())
            {
                if (go.activeInHierarchy && go.name == names[0])
                {
                    found = Below(go, names, 1);
                    if (found != null) break;
                }
            }
            if (found == null) output.WriteLine("! no active object at " + path);
            return found;
        }

        /// <summary>
        /// Each next name may sit at any depth below the previous one, because
        /// GetComponentsInChildren walks the whole subtree, skipping inactive objects by default.
        /// If a candidate's deeper names fail, the search moves on to the next candidate, so A/B/C
        /// finds a C under any B below A.
        /// </summary>
        private static GameObject Below(GameObject go, string[] names, int index)
        {
            if (index == names.Length) return go;
            foreach (var t in go.GetComponentsInChildren<Transform>())
            {
                if (t.gameObject != go && t.name == names[index])
                {
                    var found = Below(t.gameObject, names, index + 1);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>The open views with the texts they show, toggles on and slider values, the camera pose, the avatar's, and in debug mode the on-screen log and frame rate.</summary>
        public static void Dump(TextWriter output)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"== dump, frame {Time.frameCount}");
            // FindObjectsOfType returns only active objects, so closed views are left out.
            foreach (var view in UnityEngine.Object.FindObjectsOfType<BaseView>())
            {
                sb.AppendLine("view " + view.name);
                foreach (var text in view.GetComponentsInChildren<TMP_Text>())
                {
                    if (!string.IsNullOrEmpty(text.text)) sb.AppendLine($"  {PathOf(text.transform, view.transform)}: {text.text}");
                }
                foreach (var field in view.GetComponentsInChildren<InputFieldBase>())
                {
                    if (!string.IsNullOrEmpty(field.text)) sb.AppendLine($"  {PathOf(field.transform, view.transform)} [input]: {field.text}");
                }
                foreach (var toggle in view.GetComponentsInChildren<Toggle>())
                {
                    if (toggle.isOn) sb.AppendLine($"  {PathOf(toggle.transform, view.transform)} [on]");
                }
                foreach (var slider in view.GetComponentsInChildren<Slider>())
                {
                    // The format 0.### prints up to three decimals without trailing zeros: 0.33333
                    // gives 0.333, and 2 gives 2.
                    if (slider.value != 0f) sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} [slider]: {1:0.###}", PathOf(slider.transform, view.transform), slider.value));
                }
            }
            var rect = ApplicationWindowCustomizeMgr.GetCurrentWindowRect();
            sb.AppendLine($"window {rect.Left} {rect.Top} {rect.Right} {rect.Bottom}");
            var cam = Camera.main;
            if (cam != null)
            {
                var t = cam.transform;
                sb.AppendLine($"camera {F(t.position)} {F(t.eulerAngles)}");
            }
            // The avatar is the object tagged Player; when there is none, the role line is left
            // out.
            var role = GameObject.FindWithTag("Player");
            if (role != null) sb.AppendLine($"role {F(role.transform.position)} {F(role.transform.eulerAngles)}");
            if (OutLogger.instance.logScreen)
            {
                // When FpsMonitorManager.Instance is null, the value prints as empty, leaving just
                // "fps ".
                sb.AppendLine($"fps {FpsMonitorManager.Instance?.Fps:F1}");
                foreach (var line in OutLogger.instance.ScreenLines) sb.AppendLine("log " + line);
            }
            sb.Append("== end");
            output.WriteLine(sb.ToString());
        }

        private static string F(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", v.x, v.y, v.z);

        /// <summary>
        /// Adds parent names while walking up until root, then puts root's name in front: a Label
        /// under a Panel under the view Settings gives Settings/Panel/Label.
        /// </summary>
        private static string PathOf(Transform t, Transform root)
        {
            string path = t.name;
            for (var p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
            return root.name + "/" + path;
        }
    }
}
