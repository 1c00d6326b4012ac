// Stand-in for the Unity engine's player loop: not Unity's API. This is the small driver that the
// example host and the tests use to register scenes and prefabs, set the platform, data folder and
// network, load scenes, run frames on a real or stepped clock, and feed key presses and touches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Driver
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timed> invokes = new List<Timed>();
        static readonly List<Timed> destroys = new List<Timed>();
        static readonly List<Object> destroyNow = new List<Object>();
        static readonly Stopwatch watch = Stopwatch.StartNew();
        static long nextOrder;
        static bool deferWake;
        static bool buildingAsset;
        static double stepped;
        static string pendingScene;
        internal static AsyncOperation pendingAsync;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysQueued = new HashSet<KeyCode>();

        class Timed { public double at; public MonoBehaviour target; public string method; public Object obj; }

        public static RuntimePlatform Platform = RuntimePlatform.OSXEditor;
        public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string DataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");
        /// <summary>True: the clock is the wall clock. False: the clock moves only by Frame(dt).</summary>
        public static bool RealClock = true;
        public static string SceneName = string.Empty;
        internal static long FrameCount;
        /// <summary>What the app asks of the phone or the player (native calls, URLs, movies, quit).</summary>
        public static event Action<string> Reported;

        internal static double Now { get { return RealClock ? watch.Elapsed.TotalSeconds : stepped; } }
        internal static float FrameTime;

        public static void Report(string what)
        {
            if (Reported != null) Reported(what);
        }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }
        public static bool HasScene(string name) { return scenes.ContainsKey(name); }

        public static void RegisterPrefab(string path, Func<GameObject> make)
        {
            buildingAsset = true;
            try
            {
                GameObject go = make();
                prefabs[path] = go;
            }
            finally { buildingAsset = false; }
        }

        public static void PressKey(KeyCode key) { keysQueued.Add(key); }

        /// <summary>A touch on a button or toggle: only when it is active, enabled and interactable.</summary>
        public static bool Click(GameObject target)
        {
            UI.Selectable s = target == null ? null : target.GetComponent<UI.Selectable>();
            // The press goes straight to the target: no raycast decides which object is under the
            // touch, so a panel covering the button does not block it as it would in Unity.
            if (s == null || !s.isActiveAndEnabled || !s.interactable) return false;
            try { s.Press(); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        public static void LoadScene(string name) { pendingScene = name; ApplySceneLoad(); }
        internal static void RequestScene(string name) { pendingScene = name; }

        /// <summary>Runs one frame; on the stepped clock it first moves the clock by dt.</summary>
        public static void Frame(float dt)
        {
            if (!RealClock)
            {
                WWW.Settle();
                stepped += dt;
            }
            WWW.Poll();
            FrameCount++;
            FrameTime = (float)Now;
            keysDown.Clear();
            keysDown.UnionWith(keysQueued);
            keysQueued.Clear();

            List<MonoBehaviour> live = Behaviours().ToList();
            foreach (MonoBehaviour b in live)
            {
                if (b.isActiveAndEnabled && !b.state.started)
                {
                    b.state.started = true;
                    Call(b, "Start");
                }
            }
            // Each frame calls only Start and Update on scripts, with no LateUpdate or FixedUpdate
            // step as in Unity's loop.
            foreach (MonoBehaviour b in live)
            {
                if (b.isActiveAndEnabled && b.state.started) Call(b, "Update");
            }
            foreach (Timed t in invokes.Where(i => i.at <= FrameTime).ToList())
            {
                invokes.Remove(t);
                if (t.target) Call(t.target, t.method);
            }
            foreach (Coroutine c in coroutines.Where(x => !x.endOfFrame).ToList())
            {
                if (!c.stopped && c.Ready()) Resume(c);
            }
            foreach (Coroutine c in coroutines.Where(x => x.endOfFrame).ToList())
            {
                if (!c.stopped) Resume(c);
            }
            if (pendingAsync != null && pendingAsync.Advance()) RequestScene(pendingAsync.scene);
            foreach (Timed t in destroys.Where(d => d.at <= FrameTime).ToList())
            {
                destroys.Remove(t);
                destroyNow.Add(t.obj);
            }
            FlushDestroys();
            if (pendingScene != null) ApplySceneLoad();
        }

        /// <summary>Destroys every object, kept ones too, and forgets pending work: a fresh player for a test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) if (go.transform.parentT == null) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            pendingScene = null;
            pendingAsync = null;
            SceneName = string.Empty;
        }

        static void ApplySceneLoad()
        {
            string name = pendingScene;
            pendingScene = null;
            pendingAsync = null;
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered");
                return;
            }
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parentT == null && !go.keep) DestroyNow(go);
            }
            SceneName = name;
            Report("scene " + name);
            int first = objects.Count;
            deferWake = true;
            try { build(); }
            finally { deferWake = false; }
            foreach (GameObject go in objects.Skip(first).ToList())
            {
                if (go.activeInHierarchy) Wake(go, false);
            }
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(o => !o.destroyed).ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (GameObject go in LiveObjects())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour m && !m.destroyed && m.state.awoken) yield return m;
                }
            }
        }

        internal static void Register(GameObject go)
        {
            go.order = nextOrder++;
            if (buildingAsset) go.isAsset = true;
            else objects.Add(go);
        }

        internal static GameObject Root(GameObject go)
        {
            while (go.transform.parentT != null) go = go.transform.parentT.gameObject;
            return go;
        }

        internal static void Added(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || c.gameObject.isAsset || deferWake) return;
            if (c.gameObject.activeInHierarchy) WakeOne(b);
        }

        static void WakeOne(Behaviour b)
        {
            if (!b.state.awoken)
            {
                b.state.awoken = true;
                Call(b, "Awake");
            }
            if (b.isActiveAndEnabled && !b.state.enabledCalled && !b.destroyed)
            {
                b.state.enabledCalled = true;
                Call(b, "OnEnable");
            }
        }

        static void Wake(GameObject go, bool recurse)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && go.activeInHierarchy) WakeOne(b);
            }
            if (recurse) foreach (Transform t in go.transform.children.ToArray()) if (t.gameObject.activeInHierarchy) Wake(t.gameObject, true);
        }

        static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour m) StopCoroutines(m, x => true);
            }
            foreach (Transform t in go.transform.children.ToArray()) Sleep(t.gameObject);
        }

        static void Disable(Behaviour b)
        {
            if (!b.state.enabledCalled) return;
            b.state.enabledCalled = false;
            Call(b, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            if (go.isAsset || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (was == now) return;
            if (now && !deferWake) Wake(go, true);
            else if (!now) Sleep(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject.isAsset || deferWake || !b.gameObject.activeInHierarchy) return;
            if (b.isEnabled) WakeOne(b);
            else Disable(b);
        }

        internal static void Call(Behaviour b, string method, params object[] args)
        {
            MethodInfo m = null;
            for (Type t = b.GetType(); t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            if (m == null) return;
            try { m.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool defer = deferWake;
            deferWake = true;
            GameObject copy;
            try { copy = CloneTree(original, null, map); }
            finally { deferWake = defer; }
            copy.name = original.name + "(Clone)";
            // After the tree is copied, each component field that directly holds an Object from
            // the original tree is pointed at its copy. Lists and arrays are left as they are and
            // still point into the original, whereas Unity's Instantiate remaps references inside
            // them too.
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Value is Component c)) continue;
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Object v = f.GetValue(c) as Object;
                        Object mapped;
                        if (!ReferenceEquals(v, null) && map.TryGetValue(v, out mapped)) f.SetValue(c, mapped);
                    }
                }
            }
            if (!deferWake && copy.activeInHierarchy) Wake(copy, true);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name);
            dst.active = src.active;
            map[src] = dst;
            RectTransform st = (RectTransform)src.transform, dt = (RectTransform)dst.transform;
            // Only local position, local scale and size reach the clone's transform, whereas
            // Unity's Instantiate copies all of the transform's values.
            dt.localPosition = st.localPosition;
            dt.localScale = st.localScale;
            dt.sizeDelta = st.sizeDelta;
            map[st] = dt;
            if (parent != null)
            {
                dt.parentT = parent;
                parent.children.Add(dt);
            }
            foreach (Component c in src.components.Skip(1))
            {
                // MemberwiseClone copies every field, private and unserialized ones too, and
                // shares lists and arrays with the original. Unity's Instantiate copies serialized
                // fields only and gives the copy its own lists.
                Component n = (Component)CloneObject(c);
                n.gameObject = dst;
                n.destroyed = false;
                if (n is Behaviour b) b.state = new BehaviourState();
                if (n is UI.Selectable s) s.Cloned();
                dst.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in st.children) CloneTree(child.gameObject, dt, map);
            return dst;
        }

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object CloneObject(object o) { return memberwise.Invoke(o, null); }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            if (t > 0) destroys.Add(new Timed { at = FrameTime + t, obj = obj });
            else destroyNow.Add(obj);
        }

        static void FlushDestroys()
        {
            foreach (Object o in destroyNow.ToList())
            {
                if (o is GameObject g) DestroyNow(g);
                else if (o is Component c && !c.destroyed) DestroyComponent(c);
            }
            destroyNow.Clear();
        }

        static void DestroyComponent(Component c)
        {
            TearDown(c);
            c.gameObject.components.Remove(c);
        }

        static void TearDown(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b.state.awoken) Call(b, "OnDestroy");
            }
            if (c is MonoBehaviour m) StopCoroutines(m, x => true);
            c.destroyed = true;
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in go.components.ToArray()) TearDown(c);
            go.destroyed = true;
            if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
            objects.Remove(go);
        }

        internal static void Invoke(MonoBehaviour target, string method, float time)
        {
            invokes.Add(new Timed { at = FrameTime + time, target = target, method = method });
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(x => x.owner == (object)owner && which(x)).ToList())
            {
                c.stopped = true;
                coroutines.Remove(c);
            }
        }

        static void Resume(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c.stopped || c.owner.destroyed)
            {
                coroutines.Remove(c);
                return;
            }
            object y = c.routine.Current;
            c.wait = y;
            c.yieldedAt = FrameCount;
            c.endOfFrame = y is WaitForEndOfFrame;
            if (y is WaitForSeconds w) c.until = FrameTime + w.seconds;
        }
    }
}
