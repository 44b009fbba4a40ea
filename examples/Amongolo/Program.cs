// The example program: the engine's part for the game's scene 0 and no more. It plays the scene as
// the editor's play mode does, then runs frames and reads commands from standard input:
//   wait SECONDS | key NAME | mouse N | axis NAME VALUE | add TYPE [field=value | member.field=value ...] | inspect NAME | quit
// Options: --game DIR (the folder holding the game folders), --map NAME, --make-map DIR (writes the
// example's game folder: map, sound scripts, sounds, skybox and package).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Amongolo
{
    public static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static int Main(string[] args)
        {
            string game = Path.Combine(AppContext.BaseDirectory, "game"), map = "amongolo";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--game" && i + 1 < args.Length) game = Path.GetFullPath(args[++i]);
                else if (args[i] == "--map" && i + 1 < args.Length) map = args[++i];
                else if (args[i] == "--make-map" && i + 1 < args.Length) { GameFolder.Write(Path.GetFullPath(args[++i])); return 0; }
                else
                {
                    Console.Error.WriteLine("usage: Amongolo [--game DIR] [--map NAME] | --make-map DIR");
                    return 2;
                }
            }

            Scene0.Play(game, map);
            string line;
            while (!Engine.quit && (line = Console.ReadLine()) != null)
            {
                if (!Command(line)) break;
            }
            return 0;
        }

        /// <summary>Runs one command line; false when it asks to quit.</summary>
        public static bool Command(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            Console.WriteLine($"[{Time.time:F2}] > {line.Trim()}");
            try
            {
                switch (w[0])
                {
                    case "wait": Engine.Run(float.Parse(w[1], Inv)); break;
                    case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
                    case "mouse": Input.PressKey(KeyCode.Mouse0 + int.Parse(w[1], Inv)); break;
                    case "axis": Input.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), float.Parse(w[w.Length - 1], Inv)); break;
                    case "add": Console.WriteLine("added " + Add(w[1], w.Skip(2).ToArray())); break;
                    case "inspect": Console.Write(Inspect(string.Join(" ", w.Skip(1).Where(a => a != "debug")), w.Contains("debug"))); break;
                    case "quit": return false;
                    default: Console.WriteLine("unknown command " + w[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                Console.WriteLine("bad command: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// The editor's Add Component: adds TYPE to the object given by name=NAME (a new object of that
        /// name if there is none; a new object named after the type without it), places it by
        /// position=x,y,z and sets the component's other fields or properties from field=value
        /// (member.field=value: a field of a serialisable member). The fields are found and their
        /// values read before anything is added, and set before the component wakes, as the editor
        /// sets them before play: the object is inactive meanwhile, then returns to its former state.
        /// </summary>
        public static Component Add(string typeName, params string[] settings)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (t.Name == typeName || t.FullName == typeName))
                ?? throw new ArgumentException("no component type " + typeName);
            string[][] pairs = settings.Select(s => s.Split('=', 2)).Where(p => p.Length == 2).ToArray();
            string name = pairs.FirstOrDefault(p => p[0] == "name")?[1];
            var fields = pairs.Where(p => p[0] != "name" && p[0] != "position").Select(p => Field(type, p[0], p[1])).ToArray();
            GameObject go = (name != null ? Engine.FindAny(name) : null) ?? new GameObject(name ?? type.Name);
            foreach (string[] p in pairs.Where(p => p[0] == "position")) go.transform.position = (Vector3)Parse(p[1], typeof(Vector3));
            bool active = go.activeSelf;
            go.SetActive(false);
            Component c = go.AddComponent(type);
            foreach (var (path, value) in fields) Set(c, path, 0, value);
            go.SetActive(active);
            return c;
        }

        static Type[] Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        /// <summary>The members that field (a.b: b of the member a) goes through from type, and the value read for the last.</summary>
        static (MemberInfo[], object) Field(Type type, string field, string value)
        {
            MemberInfo[] path = field.Split('.').Select(member => Member(ref type, member)).ToArray();
            return (path, Parse(value, type));
        }

        static MemberInfo Member(ref Type type, string member)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(member, Declared);
                if (f != null) { type = f.FieldType; return f; }
                PropertyInfo p = t.GetProperty(member, Declared);
                if (p != null && p.CanWrite) { type = p.PropertyType; return p; }
            }
            throw new ArgumentException($"{type.Name} has no field {member}");
        }

        /// <summary>Sets path[i..] of target; a member on the way is read, set and written back (a struct is a copy).</summary>
        static void Set(object target, MemberInfo[] path, int i, object value)
        {
            if (i + 1 < path.Length)
            {
                object inner = path[i] is FieldInfo g ? g.GetValue(target) : ((PropertyInfo)path[i]).GetValue(target);
                Set(inner, path, i + 1, value);
                value = inner;
            }
            if (path[i] is FieldInfo f) f.SetValue(target, value); else ((PropertyInfo)path[i]).SetValue(target, value);
        }

        static object Parse(string v, Type t)
        {
            float[] n() => v.Split(',').Select(x => float.Parse(x, Inv)).ToArray();
            if (t == typeof(string)) return v;
            if (t == typeof(bool)) return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum) return Enum.Parse(t, v, true);
            if (t == typeof(Vector3)) { float[] f = n(); return new Vector3(f[0], f[1], f[2]); }
            if (t == typeof(Color)) { float[] f = n(); return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f); }
            if (t == typeof(GameObject)) return Engine.FindAny(v);
            if (typeof(Component).IsAssignableFrom(t)) return Engine.FindAny(v)?.GetComponent(t);
            if (typeof(Texture).IsAssignableFrom(t)) return S2U.VTFLoader.LoadFile(v);
            return Convert.ChangeType(v, t, Inv);
        }

        /// <summary>
        /// The editor's inspector: the object's transform, then each component with the fields the
        /// inspector shows (public or serialised ones; all of them with debug, as its Debug mode), and
        /// the properties of the engine's own components. A static settings class (RenderSettings) shows
        /// its values.
        /// </summary>
        public static string Inspect(string name, bool debug = false)
        {
            var sb = new StringBuilder();
            GameObject go = Engine.FindAny(name);
            if (go == null)
            {
                Type settings = typeof(RenderSettings).Assembly.GetType("UnityEngine." + name);
                if (settings == null || !settings.IsAbstract) return "no object " + name + "\n";
                sb.AppendLine(name);
                foreach (FieldInfo f in settings.GetFields(BindingFlags.Static | BindingFlags.Public)) sb.AppendLine($"    {f.Name} = {Show(f.GetValue(null))}");
                return sb.ToString();
            }

            Transform tr = go.transform;
            sb.AppendLine($"{PathOf(tr)} ({(go.activeSelf ? "active" : "inactive")}, layer {go.layer}, tag {go.tag})");
            sb.AppendLine($"  Transform position {tr.position} rotation {tr.eulerAngles} scale {tr.localScale}");
            foreach (Component c in go.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                sb.AppendLine($"  {c.GetType().Name}{(c is Behaviour b && !b.enabled ? " (disabled)" : "")}");
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Declared).Where(f => Shown(f, debug)))
                        sb.AppendLine($"    {f.Name} = {Show(f.GetValue(c))}");
                    if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))
                        foreach (PropertyInfo p in t.GetProperties(Declared).Where(p => p.GetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0 && Simple(p.PropertyType)))
                            sb.AppendLine($"    {p.Name} = {Show(Try(() => p.GetValue(c)))}");
                }
            }
            return sb.ToString();
        }

        static bool Shown(FieldInfo f, bool debug) =>
            !f.Name.Contains('<') && Simple(f.FieldType) &&
            (debug || ((f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsInitOnly && f.GetCustomAttribute<HideInInspector>() == null));

        static bool Simple(Type t) => !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t);

        static object Try(Func<object> get)
        {
            try { return get(); }
            catch (Exception e) { return "(" + e.GetType().Name + ")"; }
        }

        static string PathOf(Transform t) => t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;

        static string Show(object v)
        {
            switch (v)
            {
                case null: return "None";
                case UnityEngine.Object o: return o == null ? "None (destroyed)" : $"{o.name} ({o.GetType().Name})";
                case string s: return "\"" + s + "\"";
                case float f: return f.ToString("0.###", Inv);
                case IEnumerable list:
                    object[] items = list.Cast<object>().ToArray();
                    return "[" + string.Join(", ", items.Take(12).Select(Show)) + (items.Length > 12 ? $", … ({items.Length})" : "") + "]";
                default: return Convert.ToString(v, Inv);
            }
        }
    }
}
