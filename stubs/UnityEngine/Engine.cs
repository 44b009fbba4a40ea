// Engine stand-in: the frame loop and object lifecycle as the engine runs them, and the small host API
// (build scene N, step a frame) that the example program and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Scene builders by build index, set by the host (the example program or a test).</summary>
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static int building;
        static int sceneCounter;
        static bool initialised;
        internal static Scene activeScene = new Scene(-1, "", 0);
        internal static readonly Scene dontDestroyScene = new Scene(-1, "DontDestroyOnLoad", -1);
        internal static float levelLoadTime;
        internal static bool quitRequested;
        static AsyncOperation pendingLoad; static int pendingLoadIndex;
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static bool quit => quitRequested;

        /// <summary>Clears everything: a fresh engine, as when the player starts.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            objects.Clear(); started.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            scenes.Clear(); Time.time = 0; Time.frameCount = 0; levelLoadTime = 0; quitRequested = false;
            activeScene = new Scene(-1, "", 0); pendingLoad = null; building = 0;
            Physics.Reset(); Input.Clear(); Camera.current = null; Camera.main = null;
        }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods once, as the engine does when it starts.</summary>
        public static void Initialise()
        {
            if (initialised) return;
            initialised = true;
            // Every method with the attribute runs here, before the first scene is built, whatever
            // load type the attribute names; Unity runs the default AfterSceneLoad methods only
            // after the first scene has loaded and woken.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine")))
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
                            m.Invoke(null, null);
            }
        }

        /// <summary>Destroys what is not kept, raises activeSceneChanged, then builds scene N and wakes it.</summary>
        public static void LoadScene(int index)
        {
            Initialise();
            foreach (GameObject go in objects.Where(o => !o.keepOnLoad && !o.isPrefab && o.transform.parent == null).ToArray()) DestroyNow(go);
            Scene old = activeScene;
            activeScene = new Scene(index, "Scene" + index, ++sceneCounter);
            levelLoadTime = Time.time;
            SceneManager.RaiseActiveSceneChanged(old, activeScene);
            BuildScene(scenes[index]);
        }

        /// <summary>Objects made inside build() wake together once it ends: all Awake, then OnEnable.</summary>
        public static void BuildScene(Action build)
        {
            building++;
            int first = objects.Count;
            try { build(); }
            finally { building--; }
            if (building == 0)
                foreach (GameObject go in objects.Skip(first).ToArray())
                    if (!go.isPrefab) WakeObject(go);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static Component AddComponent(GameObject go, Type t)
        {
            Component c = t == typeof(Transform) ? go.transform : (Component)Activator.CreateInstance(t, true);
            c.Attach(go);
            if (t == typeof(Transform)) return c;
            go.components.Add(c);
            if (c is Collider col) Physics.colliders.Add(col);
            if (building == 0 && !go.isPrefab && go.activeInHierarchy && go.awakened) WakeComponent(c);
            else if (building == 0 && !go.isPrefab && go.activeInHierarchy) WakeObject(go);
            return c;
        }

        static void WakeObject(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            if (!go.awakened)
            {
                go.awakened = true;
                foreach (Component c in go.components.ToArray()) if (!c.destroyed && go.activeInHierarchy) WakeComponent(c);
            }
            foreach (Transform child in go.transform.children.ToArray()) WakeObject(child.gameObject);
        }

        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static void WakeComponent(Component c)
        {
            if (!awoken.Add(c)) return;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabledField && !c.destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfField == value) return;
            bool was = go.activeInHierarchy;
            go.activeSelfField = value;
            if (go.isPrefab || building > 0) return;
            if (!was && go.activeInHierarchy) Activate(go);
            else if (was && !go.activeInHierarchy) Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeSelfField) return;
            if (!go.awakened) { WakeObject(go); return; }
            foreach (Component c in go.components.ToArray())
            {
                if (!awoken.Contains(c)) WakeComponent(c);
                else if (c is Behaviour b && b.enabledField) Call(c, "OnEnable");
            }
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) if (c is Behaviour b && b.enabledField && awoken.Contains(c)) Call(c, "OnDisable");
            coroutines.RemoveAll(r => r.owner.gameObject == go);
            foreach (Transform child in go.transform.children.ToArray()) if (child.gameObject.activeSelfField) Deactivate(child.gameObject);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledField == value) return;
            b.enabledField = value;
            if (b.gameObject == null || b.gameObject.isPrefab || !b.gameObject.activeInHierarchy || !awoken.Contains(b)) return;
            Call(b, value ? "OnEnable" : "OnDisable");
        }

        // ---- messages: found by name on the most derived type that declares them ----
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        public static MethodInfo FindMessage(Type t, string name, int args)
        {
            if (messageCache.TryGetValue((t, name, args), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type x = t; x != null && m == null && x != typeof(MonoBehaviour); x = x.BaseType)
                m = x.GetMethods(Flags).FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition);
            return messageCache[(t, name, args)] = m;
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            MethodInfo m = FindMessage(c.GetType(), name, args.Length);
            if (m == null) return;
            object result;
            try { result = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            // Any message that returns an IEnumerator runs as a coroutine here, Awake and OnEnable
            // included, while Unity allows this only for some messages, such as Start and the
            // collision events.
            if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static void SendMessage(GameObject go, string name, object value)
        {
            // A message that no component answers is ignored without a word, while Unity's
            // SendMessage logs an error by default when there is no receiver.
            foreach (Component c in go.components.ToArray())
            {
                MethodInfo m = FindMessage(c.GetType(), name, 1) ?? FindMessage(c.GetType(), name, 0);
                if (m != null) Call(c, name, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
            }
        }

        static IEnumerable<Behaviour> Live()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && !go.isPrefab && go.awakened && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is Behaviour b && b.enabledField && !b.destroyed && awoken.Contains(b)) yield return b;
        }

        // ---- the frame ----
        /// <summary>One frame: Start, FixedUpdate, physics, Update, invokes, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Step(float dt = 0.02f)
        {
            Initialise();
            Time.deltaTime = dt; Time.time += dt; Time.frameCount++;
            RunStarts();
            // FixedUpdate, and the physics step after it, run exactly once per Step with the
            // frame's dt, while Unity runs them zero or more times per frame on its own fixed
            // timestep.
            foreach (Behaviour b in Live()) if (!b.destroyed && b.enabledField) Call(b, "FixedUpdate");
            Physics.Simulate();
            RunStarts();
            foreach (Behaviour b in Live()) if (!b.destroyed && b.enabledField) Call(b, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (Behaviour b in Live()) if (!b.destroyed && b.enabledField) Call(b, "LateUpdate");
            RunCoroutines(true);
            RunDestroys();
            if (pendingLoad != null)
            {
                AsyncOperation op = pendingLoad; pendingLoad = null;
                LoadScene(pendingLoadIndex);
                op.Complete();
            }
            Input.EndFrame();
        }

        /// <summary>Steps frames until the given game time has passed.</summary>
        public static void Run(float seconds, float dt = 0.02f)
        {
            float end = Time.time + seconds - dt * 0.5f;
            while (Time.time < end && !quitRequested) Step(dt);
        }

        static void RunStarts()
        {
            foreach (Behaviour b in Live().ToArray())
                if (!b.destroyed && b.enabledField && b.gameObject.activeInHierarchy && started.Add(b)) Call(b, "Start");
        }

        internal static void QueueSceneLoad(int index, AsyncOperation op) { pendingLoad = op; pendingLoadIndex = index; }

        // ---- invoke ----
        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) => invokes.Add((owner, method, Time.time + time, repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == (object)owner && i.method == method);
        static void RunInvokes()
        {
            foreach (var inv in invokes.Where(i => i.at <= Time.time + 1e-4f).ToArray())
            {
                invokes.Remove(inv);
                if (inv.owner == null) continue;
                if (inv.repeat > 0) invokes.Add((inv.owner, inv.method, inv.at + inv.repeat, inv.repeat));
                Call(inv.owner, inv.method);
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && (routine == null || c.root == routine))) c.stopped = true;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingOn)
            {
                case null: return !endOfFrame;
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time + 1e-4f >= co.resumeAt;
                case Coroutine other: return !endOfFrame && (other.done || other.stopped);
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.stopped || co.done || co.owner == null) { coroutines.Remove(co); continue; }
                // A yield resumes on a later frame than the one it was made in, except end of frame.
                if ((endOfFrame || co.advancedFrame != Time.frameCount) && Ready(co, endOfFrame)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done || c.stopped);
        }

        static void Advance(Coroutine co)
        {
            co.advancedFrame = Time.frameCount;
            while (co.stack.Count > 0 && !co.stopped)
            {
                if (co.owner == null) { co.stopped = true; return; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                if (y is CustomYieldInstruction custom) { if (!custom.keepWaiting) continue; co.stack.Push(custom); co.waitingOn = null; return; }
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        // ---- destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            pendingDestroy.Add((obj, Time.time + t));
        }

        static void RunDestroys()
        {
            foreach (var d in pendingDestroy.Where(p => p.at <= Time.time + 1e-4f).ToArray())
            {
                pendingDestroy.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Component c && !(obj is Transform))
            {
                if (c is Behaviour b && b.enabledField && awoken.Contains(c) && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
                if (awoken.Contains(c)) Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Forget(c);
                return;
            }
            GameObject go = obj as GameObject ?? (obj as Transform)?.gameObject;
            if (go == null) { obj.destroyed = true; return; }
            if (go.activeInHierarchy && go.awakened) Deactivate(go);
            DestroyTree(go);
            go.transform.parent?.children.Remove(go.transform);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) if (awoken.Contains(c) && !(c is Transform)) Call(c, "OnDestroy");
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components) { c.destroyed = true; Forget(c); }
            go.destroyed = true;
            objects.Remove(go);
        }

        static void Forget(Component c)
        {
            awoken.Remove(c); started.Remove(c);
            if (c is Collider col) Physics.colliders.Remove(col);
            if (c is MonoBehaviour mb) { coroutines.RemoveAll(r => r.owner == (object)mb); invokes.RemoveAll(i => i.owner == (object)mb); }
        }

        // ---- finding ----
        internal static IEnumerable<GameObject> Roots() => objects.Where(o => !o.destroyed && !o.isPrefab && o.transform.parent == null).ToArray();

        internal static GameObject Find(string path) => Find(path, false);

        /// <summary>An object by name or "a/b/c" path, active or not, as the editor's hierarchy finds it.</summary>
        public static GameObject FindAny(string path) => Find(path, true);

        static GameObject Find(string path, bool includeInactive)
        {
            bool Found(GameObject o) => includeInactive ? !o.destroyed : o.activeInHierarchy;
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length == 1)
                return objects.FirstOrDefault(o => o.name == path && !o.isPrefab && Found(o));
            foreach (GameObject root in Roots().Where(r => r.name == parts[0]))
            {
                Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && Found(t.gameObject)) return t.gameObject;
            }
            return null;
        }

        internal static IEnumerable<Object> FindObjects(Type t)
        {
            if (typeof(GameObject).IsAssignableFrom(t)) return objects.Where(o => !o.isPrefab && o.activeInHierarchy).Cast<Object>().ToArray();
            return objects.Where(o => !o.isPrefab && o.activeInHierarchy).SelectMany(o => o.components)
                .Where(c => t.IsInstanceOfType(c) && !c.destroyed && (!(c is Behaviour b) || b.enabledField)).Cast<Object>().ToArray();
        }

        // ---- instantiate: copies what the engine serialises ----
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) throw new ArgumentException("Instantiate takes a GameObject or a component");
            var map = new Dictionary<object, object>();
            building++;
            GameObject copy;
            try
            {
                copy = CloneTree(src, map);
                foreach (var pair in map.ToArray()) if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            }
            finally { building--; }
            copy.name = src.name + "(Clone)";
            copy.keepOnLoad = false;
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (building == 0) WakeObject(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            go.activeSelfField = src.activeSelfField;
            map[src] = go; map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.Attach(go);
                go.components.Add(n);
                if (n is Collider col) Physics.colliders.Add(col);
                if (c is Behaviour b) ((Behaviour)n).enabledField = b.enabledField;
                map[c] = n;
            }
            foreach (Transform child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                    if (Serialised(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
            if (src is Component)
            {
                // The engine's own components keep their data in properties; copy those that can be written.
                if (src.GetType().Namespace == "UnityEngine")
                    foreach (PropertyInfo p in src.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                        if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Object) && p.DeclaringType != typeof(Component) && p.Name != "enabled")
                            try { p.SetValue(dst, CopyValue(p.GetValue(src), map)); } catch { }
            }
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static bool Serialised(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !f.Name.Contains("k__BackingField") &&
            (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && SerialisableType(f.FieldType);

        /// <summary>
        /// Arrays of arrays, lists of lists and multidimensional arrays pass this test, though
        /// Unity's serializer does not keep nested collections or multidimensional arrays, so
        /// Instantiate copies fields here that Unity would leave at their defaults.
        /// </summary>
        static bool SerialisableType(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsArray && SerialisableType(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && SerialisableType(t.GetGenericArguments()[0])) ||
            (!t.IsGenericType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface);

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) n.Add(CopyValue(e, map));
                return n;
            }
            if (!v.GetType().IsSerializable || v.GetType().IsGenericType) return null;
            object copy = v.GetType().IsValueType ? v : Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, map);
            return copy;
        }

        /// <summary>Marks a built object as a prefab: kept out of the frame loop, found only through Resources.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.isPrefab = true;
            return go;
        }
    }
}
