// The host's part of the engine: starts the game on the engine stand-in and carries out the
// typed commands that stand for a player's touches and button presses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Game
    {
        /// <summary>
        /// The game's assembly, found through SceneController; its static fields are saved and
        /// restored, and types are looked up in it first.
        /// </summary>
        private static readonly Assembly game = typeof(Scorched.Core.SceneController).Assembly;
        /// <summary>
        /// Pairs of static fields and their first values; null until the first capture, which is
        /// then never replaced.
        /// </summary>
        private static List<(FieldInfo, object)> initialStatics;

        /// <summary>Starts as a new process would: a fresh engine, the game's statics as at first
        /// load, the save folder and server setting, then the Title scene's first frame.</summary>
        public static void Start(string saveFolder, string server)
        {
            // the previous run's link ends with its process: no reconnecting in the background
            if (Wellaren.Uplink.Uplink.Instance is Wellaren.Uplink.Uplink old)
            {
                old.Reconnect = false;
                old.Close();
            }
            // The engine is reset before the statics are restored; on the first Start nothing is
            // restored, and the values as they stand become the saved first values.
            Engine.Reset();
            RestoreStatics();
            // A null folder falls back to "scorched-save" in the temp folder; CreateDirectory does
            // nothing if the folder exists.
            Application.persistentDataPath = saveFolder ?? Path.Combine(Path.GetTempPath(), "scorched-save");
            Directory.CreateDirectory(Application.persistentDataPath);
            Wellaren.Uplink.Uplink.ServerAddress = server;
            // Scene builders are registered before Title is loaded, and one frame is run so the
            // title scene starts.
            Scenes.Register();
            SceneManager.LoadScene("Title");
            Engine.Frame();
        }

        /// <summary>Records the game's statics as first loaded; a later Start puts them back.
        /// Call it before any game code runs when starting more than once in one process.</summary>
        public static void CaptureStatics()
        {
            // The first capture wins; later calls keep the values saved then.
            if (initialStatics != null) return;
            // Open generic types are skipped because their static fields cannot be read;
            // DeclaredOnly avoids listing a field again through a subclass; const and readonly
            // fields are left out, and for reference types the saved value is the reference.
            initialStatics = game.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly)
                .Select(f => (f, f.GetValue(null))).ToList();
        }

        private static void RestoreStatics()
        {
            // Without a capture, this call records the current values instead of restoring.
            if (initialStatics == null) { CaptureStatics(); return; }
            foreach (var (field, value) in initialStatics) field.SetValue(null, value);
        }

        public static void Frames(int count)
        {
            // A count of 0 or less runs no frames.
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        /// <summary>Carries out one command line; returns what it prints.</summary>
        public static string Run(string line)
        {
            // Runs of spaces count as one separator, so "set" below rebuilds its value with single
            // spaces between words.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            try
            {
                switch (words[0])
                {
                    case "frames": Frames(int.Parse(words[1])); return "";
                    // Seconds become whole frames, rounded up; with a step of 0.25, "wait 1" runs
                    // 4 frames and "wait 1.1" runs 5.
                    case "wait": Frames((int)Math.Ceiling(Number(words[1]) / Time.FrameStep)); return "";
                    case "click": Click(new Vector3(Number(words[1]), Number(words[2]))); return "";
                    case "drag": Drag(new Vector3(Number(words[1]), Number(words[2])), new Vector3(Number(words[3]), Number(words[4]))); return "";
                    case "key": Key(words[1]); return "";
                    // An optional third word picks the Nth like-named button; without it, nth is
                    // 0.
                    case "press": Press(words[1], words.Length > 2 ? int.Parse(words[2]) : 0); return "";
                    // A void method returns null, which Format prints as "null".
                    case "call": return Format(Call(words[1], words.Skip(2).ToArray()));
                    case "set": Set(words[1], string.Join(" ", words.Skip(2))); return "";
                    case "get": return Format(Get(words[1]));
                    case "scene": return SceneManager.GetActiveScene().name;
                    case "quit": Engine.Quit(); return "";
                    default: return "unknown command: " + words[0];
                }
            }
            catch (Exception e)
            {
                // Reflection wraps an exception thrown by the invoked method, so the inner one is
                // reported; a missing word gives an index error, also reported as "error:".
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                return "error: " + e.Message;
            }
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same in every locale.
        /// </summary>
        private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        /// <summary>
        /// The button is held for one frame and released on the next, so a click takes two frames.
        /// </summary>
        public static void Click(Vector3 screen)
        {
            Input.SetMousePosition(screen);
            Input.SetMouseButton(0, true);
            Engine.Frame();
            Input.SetMouseButton(0, false);
            Engine.Frame();
        }

        /// <summary>
        /// The press, each step and the release take one frame each, so the default 10 steps make
        /// 12 frames; the last step lands exactly on the end point.
        /// </summary>
        public static void Drag(Vector3 from, Vector3 to, int steps = 10)
        {
            Input.SetMousePosition(from);
            Input.SetMouseButton(0, true);
            Engine.Frame();
            for (int i = 1; i <= steps; i++)
            {
                Input.SetMousePosition(Vector3.Lerp(from, to, (float)i / steps));
                Engine.Frame();
            }
            Input.SetMouseButton(0, false);
            Engine.Frame();
        }

        /// <summary>Presses a key for one frame; the arrow keys also move their axis.</summary>
        public static void Key(string name)
        {
            // The parse ignores case, so "leftarrow" works; an unknown name throws and is reported
            // as an error.
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
            // Left and right drive "Horizontal", up and down "Vertical"; other keys move no axis.
            string axis = key == KeyCode.LeftArrow || key == KeyCode.RightArrow ? "Horizontal" : key == KeyCode.UpArrow || key == KeyCode.DownArrow ? "Vertical" : null;
            Input.SetKey(key, true);
            // Left and down set -1 and right and up set +1; the axis goes back to 0 with the key.
            if (axis != null) Input.SetAxis(axis, key == KeyCode.LeftArrow || key == KeyCode.DownArrow ? -1f : 1f);
            Engine.Frame();
            Input.SetKey(key, false);
            if (axis != null) Input.SetAxis(axis, 0f);
            Engine.Frame();
        }

        /// <summary>Presses the UI button on the object of that name (or path): it is selected and
        /// its listeners run, as a touch on it would do. An N from 1 picks the Nth of like-named
        /// buttons in hierarchy order.</summary>
        public static void Press(string name, int nth = 0)
        {
            // With nth 0, every button FindAll returns is a candidate; otherwise the buttons are
            // gathered from each root object down, inactive ones included, so the count follows
            // hierarchy order.
            var buttons = nth == 0 ? Engine.FindAll(typeof(UnityEngine.UI.Button)).Cast<UnityEngine.UI.Button>()
                                   : Engine.FindAll(typeof(Transform)).Cast<Transform>().Where(t => t.parent == null).SelectMany(t => t.GetComponentsInChildren<UnityEngine.UI.Button>(true));
            // A button matches by its own name or by a path ending, for example "Form/ButtonA";
            // nth 0 and 1 both take the first match, and 2 takes the second.
            var button = buttons.Where(b => b.name == name || PathOf(b.transform).EndsWith("/" + name)).Skip(Math.Max(nth - 1, 0)).FirstOrDefault();
            if (button == null) throw new ArgumentException("no button " + name);
            // The click is sent straight to the button with a fresh event, without a raycast, so
            // no frame runs.
            button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        }

        /// <summary>
        /// Builds the path from the root down, such as "/Root/Form/ButtonA".
        /// </summary>
        private static string PathOf(Transform t) { return t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name; }

        // ---------------------------------------------------------------- call, set, get
        private static Type FindType(string name)
        {
            // The game's types come before those of Engine's assembly, and a plain name or a full
            // name matches; when several match, the first is used.
            Type[] types = game.GetTypes().Concat(typeof(Engine).Assembly.GetTypes())
                               .Where(t => t.Name == name || t.FullName == name).ToArray();
            if (types.Length == 0) throw new ArgumentException("no type " + name);
            return types[0];
        }

        /// <summary>The first live component of the type (an active one first).</summary>
        public static Component Find(Type type)
        {
            Component[] all = Engine.FindAll(type);
            // An active component is preferred, and an inactive one is used only when none is
            // active.
            Component found = all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all.FirstOrDefault();
            if (found == null) throw new ArgumentException("no live " + type.Name);
            return found;
        }

        /// <summary>Resolves "Type.member.member..." to (object, member name); the object is null for a static.</summary>
        private static (object, Type, string) Resolve(string path)
        {
            // For "A.b.c", if b is not static on A, the live A is found, b is read from it, and
            // the result is its value, its runtime type and the name "c".
            string[] parts = path.Split('.');
            Type type = FindType(parts[0]);
            object target = null;
            int i = 1;
            // A path "A." ends in an empty name, so Get returns the live A itself; a path of one
            // word returns the word as the member name with no object.
            if (parts.Length > 1 && Member(type, parts[1], BindingFlags.Static) == null)
                target = Find(type);
            for (; i < parts.Length - 1; i++)
            {
                target = Read(target, type, parts[i]);
                // The runtime type is used for the next step, so a member declared only on a
                // subclass can still be reached; a null value along the way ends in an error.
                type = target.GetType();
            }
            return (target, type, parts[parts.Length - 1]);
        }

        private static MemberInfo Member(Type type, string name, BindingFlags kind)
        {
            // An index suffix is dropped for the lookup, so "Items[2]" looks for "Items".
            string bare = name.Split('[')[0];
            // DeclaredOnly is used at each level, so walking the base types is what finds members
            // declared in parent classes, private ones included.
            for (Type t = type; t != null; t = t.BaseType)
            {
                // A field is tried before a property of the same name.
                MemberInfo m = (MemberInfo)t.GetField(bare, kind | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            ?? t.GetProperty(bare, kind | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m != null) return m;
            }
            return null;
        }

        private static object Read(object target, Type type, string name)
        {
            // A null target means the member is looked up as static, otherwise as an instance
            // member.
            MemberInfo m = Member(type, name, target == null ? BindingFlags.Static : BindingFlags.Instance);
            if (m == null) throw new ArgumentException("no member " + name + " on " + type.Name);
            object value = m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
            int open = name.IndexOf('[');
            // With an index, the value is read as an IList and that element is returned; for
            // example "Stars[0]" gives the first star.
            if (open >= 0) value = ((IList)value)[int.Parse(name.Substring(open + 1).TrimEnd(']'))];
            return value;
        }

        public static object Get(string path)
        {
            var (target, type, name) = Resolve(path);
            return name.Length == 0 ? target : Read(target, type, name);
        }

        public static void Set(string path, string text)
        {
            var (target, type, name) = Resolve(path);
            MemberInfo m = Member(type, name, target == null ? BindingFlags.Static : BindingFlags.Instance);
            if (m is FieldInfo f) f.SetValue(target, Convert(text, f.FieldType));
            else if (m is PropertyInfo p) p.SetValue(target, Convert(text, p.PropertyType));
            else throw new ArgumentException("no member " + name + " on " + type.Name);
        }

        public static object Call(string path, params string[] args)
        {
            // Everything before the last dot is the type name, so a method is named as
            // "Type.Method", with no member chain in between.
            int dot = path.LastIndexOf('.');
            Type type = FindType(path.Substring(0, dot));
            string name = path.Substring(dot + 1);
            // Takes the first public method of that name whose required parameters fit within the
            // arguments and whose total count covers them; non-public methods are not considered.
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Count(p => !p.IsOptional) <= args.Length && mi.GetParameters().Length >= args.Length);
            if (method == null) throw new ArgumentException("no method " + name + " on " + type.Name);
            ParameterInfo[] parameters = method.GetParameters();
            // Parameters without an argument take their declared default.
            object[] values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            // An instance method runs on the live component found for the type.
            return method.Invoke(method.IsStatic ? null : Find(type), values);
        }

        private static object Convert(string text, Type type)
        {
            // Text becomes a string as is, an enum by case-insensitive name, a Vector3 from "x,y"
            // or "x,y,z", and anything else through ChangeType with invariant culture.
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector3))
            {
                float[] v = text.Split(',').Select(Number).ToArray();
                // "1,2" becomes (1, 2, 0).
                return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Format(object value)
        {
            if (value == null) return "null";
            if (value is string s) return s;
            // Strings are handled before this check, since a string is also a sequence; lists
            // print their formatted items in brackets, as "[1, 2]".
            if (value is IEnumerable list) return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
            // Numbers print with invariant culture, such as "0.5".
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
