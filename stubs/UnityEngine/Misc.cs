// Engine stand-in: input, scenes, resources, navigation, animation, video, UI, particles, events and
// assertions, as small working stand-ins for the engine's own systems.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Mouse0 = 323, Mouse1, Mouse2 }

    /// <summary>Answers what the host fed for the current frame; keys and buttons fed are "down" for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;
        public static void PressKey(KeyCode k) { down.Add(k); held.Add(k); }
        public static void ReleaseKey(KeyCode k) => held.Remove(k);
        public static void SetAxis(string name, float value) => axes[name] = value;
        internal static void EndFrame() { foreach (KeyCode k in down) held.Remove(k); down.Clear(); axes.Remove("Mouse X"); axes.Remove("Mouse Y"); }
        internal static void Clear() { down.Clear(); held.Clear(); axes.Clear(); }
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKey(KeyCode k) => held.Contains(k) || down.Contains(k);
        /// <summary>
        /// This is always false, whereas Unity reports true on the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode k) => false;
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        /// <summary>
        /// Only Fire1 and Jump are mapped, and any other name gives false here. Unity throws for a
        /// button that is not set up in its input settings.
        /// </summary>
        public static bool GetButtonDown(string name) => name == "Fire1" ? GetMouseButtonDown(0) : name == "Jump" && GetKeyDown(KeyCode.Space);
        /// <summary>
        /// The fed value comes back at once, and a name never set gives 0. Unity throws for an axis
        /// name that its input settings do not define.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
        public static float GetAxisRaw(string name) => Math.Sign(GetAxis(name));
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static CursorLockMode lockState; public static bool visible = true; }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public class Sprite : Object { public Texture2D texture; }

    /// <summary>Assets the host registered by path; a GameObject registered here is a prefab outside the frame loop.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Add(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakePrefab(go);
            assets[path] = asset;
        }
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object o) ? o as T : null;
        public static Object Load(string path) => Load<Object>(path);
        public static T[] LoadAll<T>(string path) where T : Object => assets.Where(a => a.Key.StartsWith(path)).Select(a => a.Value).OfType<T>().ToArray();
    }

    [Serializable]
    public struct AnimatorStateInfo
    {
        public int fullPathHash, shortNameHash;
        public float normalizedTime, length;
        /// <summary>
        /// Only the hash of the bare state name is compared, while Unity's IsName also accepts the
        /// layer-qualified name, such as "Base Layer.Idle".
        /// </summary>
        public bool IsName(string name) => Animator.StringToHash(name) == fullPathHash;
    }

    /// <summary>
    /// Keeps the state that Play set and its parameters. Each state may have a length and animation
    /// events (method name and time) that the host lists; an event is sent to the object's scripts
    /// when play time passes it, and the state ends at its length. The states and the default state
    /// (played when the animator is enabled) belong to its controller, which copies share.
    /// </summary>
    public class Animator : Behaviour
    {
        public class StateInfo { public float length = 1f; public readonly List<(float time, string method, object arg)> events = new List<(float, string, object)>(); }
        public Dictionary<string, StateInfo> states => Controller().states;
        public string defaultState { get => Controller().defaultState; set => Controller().defaultState = value; }
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public string currentState { get; private set; } = "";
        public float speed = 1f;
        public bool applyRootMotion;
        public RuntimeAnimatorController runtimeAnimatorController;
        float stateTime, firedUpTo;
        RuntimeAnimatorController Controller() => runtimeAnimatorController ?? (runtimeAnimatorController = new RuntimeAnimatorController());
        void OnEnable() { if (defaultState != "") Play(defaultState); }
        public static int StringToHash(string name) { unchecked { int h = 23; foreach (char c in name) h = h * 31 + c; return h; } }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            currentState = stateName;
            stateTime = normalizedTime * Info().length;
            firedUpTo = stateTime - 1e-5f;
        }
        public void Play(int stateHash, int layer = -1, float normalizedTime = 0f)
        {
            string name = states.Keys.FirstOrDefault(k => StringToHash(k) == stateHash) ?? currentState;
            Play(name, layer, normalizedTime);
        }
        /// <summary>
        /// The switch happens at once and the fade time t is ignored, whereas Unity blends from the
        /// old state over t.
        /// </summary>
        public void CrossFade(string stateName, float t, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);
        StateInfo Info() => states.TryGetValue(currentState, out StateInfo s) ? s : new StateInfo();
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            float len = Info().length;
            return new AnimatorStateInfo { fullPathHash = StringToHash(currentState), shortNameHash = StringToHash(currentState), length = len, normalizedTime = len > 0 ? stateTime / len : 0 };
        }
        public void SetBool(string n, bool v) => parameters[n] = v;
        public bool GetBool(string n) => parameters.TryGetValue(n, out object v) && v is bool b && b;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public float GetFloat(string n) => parameters.TryGetValue(n, out object v) && v is float f ? f : 0f;
        public void SetInteger(string n, int v) => parameters[n] = v;
        public int GetInteger(string n) => parameters.TryGetValue(n, out object v) && v is int i ? i : 0;
        public void SetTrigger(string n) => parameters[n] = true;
        public void ResetTrigger(string n) => parameters.Remove(n);

        /// <summary>Sends the events whose time play has passed since the last frame, on the state being played.</summary>
        void Update()
        {
            if (currentState == "") return;
            stateTime += Time.deltaTime * speed;
            string state = currentState;
            float from = firedUpTo, to = Math.Min(stateTime, Info().length);
            firedUpTo = Math.Max(firedUpTo, to);
            foreach (var e in Info().events.ToArray())
                if (currentState == state && e.time > from && e.time <= to) SendMessage(e.method, e.arg);
        }
    }
    public class RuntimeAnimatorController : Object
    {
        public readonly Dictionary<string, Animator.StateInfo> states = new Dictionary<string, Animator.StateInfo>();
        public string defaultState = "";
    }

    public class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position, velocity;
            public bool applyShapeToPosition;
            public Color32 startColor;
            public float startSize, startLifetime;
        }
        /// <summary>
        /// Emit only adds to this count, and nothing simulates or expires particles, so the count
        /// falls only through Clear. In Unity, particles die at the end of their lifetime.
        /// </summary>
        public int particleCount { get; private set; }
        public bool isPlaying { get; private set; }
        public void Emit(EmitParams p, int count) { particleCount += count; Debug.Log($"[particles] {gameObject.name} emits {count} at {p.position}"); }
        public void Emit(int count) => particleCount += count;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() => particleCount = 0;
    }
    public class ParticleSystemRenderer : Renderer { }

    public class Canvas : Behaviour { }
    public class CanvasRenderer : Component { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        public int buildIndex { get; }
        public string name { get; }
        internal Scene(int buildIndex, string name, int handle) { this.buildIndex = buildIndex; this.name = name; this.handle = handle; }
        public bool IsValid() => handle > 0;
        public bool isLoaded => handle > 0;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, Scene> activeSceneChanged;
        internal static void RaiseActiveSceneChanged(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);
        public static Scene GetActiveScene() => Engine.activeScene;
        /// <summary>Loads at the end of the current frame: what is not kept is destroyed and the scene is built again.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.QueueSceneLoad(sceneBuildIndex, op);
            return op;
        }
        public static void LoadScene(int sceneBuildIndex) => Engine.QueueSceneLoad(sceneBuildIndex, new AsyncOperation());
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks in a straight line to its destination at its speed.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance, radius = 0.5f, height = 2f;
        public bool updateRotation = true, updatePosition = true, autoBraking = true;
        bool _stopped;
        Vector3 _dest; bool hasDest;
        public bool isStopped { get => _stopped; set => _stopped = value; }
        public bool hasPath => hasDest && remainingDistance > stoppingDistance;
        public bool pathPending => false;
        public bool isOnNavMesh => true;
        public Vector3 velocity { get; set; }
        public Vector3 destination { get => hasDest ? _dest : transform.position; set => SetDestination(value); }
        /// <summary>The next corner of the path; a straight path has only the destination.</summary>
        public Vector3 steeringTarget => destination;
        public float remainingDistance => hasDest ? Vector3.Distance(Flat(transform.position), Flat(_dest)) : 0f;
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) throw new InvalidOperationException("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
            _dest = target; hasDest = true; return true;
        }
        public void ResetPath() => hasDest = false;
        public bool Warp(Vector3 p) { transform.position = p; hasDest = false; return true; }
        public void Move(Vector3 offset) => transform.position += offset;

        void Update()
        {
            velocity = Vector3.zero;
            if (!hasDest || _stopped) return;
            Vector3 to = Flat(_dest) - Flat(transform.position);
            float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 1e-3f)) return;
            Vector3 step = to / dist * Math.Min(speed * Time.deltaTime, dist - stoppingDistance);
            if (updatePosition) transform.position += step;
            velocity = to / dist * speed;
            // Rotation snaps to face the move direction each frame, and acceleration and
            // angularSpeed go unused. Unity's agent turns at angularSpeed and speeds up at
            // acceleration.
            if (updateRotation) transform.rotation = Quaternion.LookRotation(to);
        }
    }

    public static class NavMesh
    {
        /// <summary>
        /// This always succeeds at the queried point itself, whatever the distance and area mask.
        /// Unity returns the nearest point on the navigation mesh, or false when none lies within
        /// maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 p, out NavMeshHit hit, float maxDistance, int areaMask) { hit = new NavMeshHit { position = p, hit = true }; return true; }
        public const int AllAreas = -1;
    }
    public struct NavMeshHit { public Vector3 position; public bool hit; }

    /// <summary>The navigation mesh source; the agents here walk straight, so a build only records that it ran.</summary>
    public class NavMeshSurface : Behaviour
    {
        public LayerMask layerMask = -1;
        public bool built { get; private set; }
        public void BuildNavMesh() { built = true; Debug.Log("[navmesh] built on " + gameObject.name); }
        public void RemoveData() => built = false;
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoAudioOutputMode { None, AudioSource, Direct }

    /// <summary>"Plays" a video for a fixed length over game time, says so on the console, then raises loopPointReached.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public static float defaultLength = 5f;
        public string url;
        public VideoSource source;
        public float targetCameraAlpha = 1f;
        public VideoRenderMode renderMode;
        public Camera targetCamera;
        public Renderer targetMaterialRenderer;
        public string targetMaterialProperty;
        public bool isLooping, playOnAwake = true, skipOnDrop;
        public VideoAspectRatio aspectRatio;
        public VideoAudioOutputMode audioOutputMode;
        public float length = defaultLength;
        public double time { get; private set; }
        public long frame => (long)(time * 30);
        public bool isPlaying { get; private set; }
        public event EventHandler loopPointReached, prepareCompleted, started;
        public void Play()
        {
            isPlaying = true; time = 0;
            string where = renderMode == VideoRenderMode.MaterialOverride ? "on " + targetMaterialRenderer?.gameObject.name : renderMode + " of " + targetCamera?.gameObject.name;
            AudioSource.output?.Invoke($"[video] {gameObject.name} plays {url} {where}");
            started?.Invoke(this);
        }
        public void Stop() { isPlaying = false; time = 0; }
        public void Pause() => isPlaying = false;
        public void Prepare() => prepareCompleted?.Invoke(this);
        /// <summary>
        /// The body is empty, so the track and source are ignored, whereas Unity routes the video's
        /// audio track to the given AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort track, AudioSource source) { }
        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time >= length)
            {
                if (isLooping) time = 0; else isPlaying = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        float alphaFrom = 1f, alphaTo = 1f, fadeStart, fadeLength;
        /// <summary>The alpha the renderer currently multiplies by, following the latest CrossFadeAlpha.</summary>
        public float canvasAlpha => fadeLength <= 0 ? alphaTo : Mathf.Lerp(alphaFrom, alphaTo, (Time.time - fadeStart) / fadeLength);
        /// <summary>
        /// ignoreTimeScale is ignored and the fade always follows Time.time, whereas Unity uses
        /// unscaled time when it is true.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            alphaFrom = canvasAlpha; alphaTo = alpha; fadeStart = Time.time; fadeLength = duration;
        }
        public bool raycastTarget = true;
    }
    public class Image : Graphic { public Sprite sprite; public float fillAmount = 1f; }
    public class RawImage : Graphic { public Texture texture; }
    public class Text : Graphic { public string text = ""; public int fontSize = 14; }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> calls = new List<Action>();
        public void AddListener(Action a) => calls.Add(a);
        public void RemoveListener(Action a) => calls.Remove(a);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (Action a in calls.ToArray()) a(); }
    }
    public class UnityEvent<T>
    {
        readonly List<Action<T>> calls = new List<Action<T>>();
        public void AddListener(Action<T> a) => calls.Add(a);
        public void RemoveListener(Action<T> a) => calls.Remove(a);
        public void Invoke(T v) { foreach (Action<T> a in calls.ToArray()) a(v); }
    }
    public delegate void UnityAction();
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool c, string message = null) { if (!c) throw new AssertionException(message ?? "Assertion failed: expected true"); }
        public static void IsFalse(bool c, string message = null) => IsTrue(!c, message);
        public static void IsNotNull(object o, string message = null) => IsTrue(o != null && !(o is Object u && u == null), message ?? "Assertion failed: value is null");
        public static void IsNull(object o, string message = null) => IsTrue(o == null || (o is Object u && u == null), message ?? "Assertion failed: value is not null");
        public static void AreEqual<T>(T a, T b, string message = null) => IsTrue(Equals(a, b), message ?? $"Assertion failed: {a} != {b}");
    }
    public class AssertionException : Exception { public AssertionException(string m) : base(m) { } }
}
