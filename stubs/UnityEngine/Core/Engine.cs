// Stand-in for Unity's player loop: scenes, lifecycle messages, coroutines, deferred destroy and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public string name;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal sealed class Callbacks
    {
        /// <summary>
        /// No LateUpdate is looked up, so Broadcast can never send it; Unity's loop calls
        /// LateUpdate on each enabled behaviour after Update and before end-of-frame coroutines.
        /// </summary>
        public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, OnDisable, OnDestroy, Quit;
    }

    internal static class Engine
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad" };
        static SceneData activeScene, building;
        internal static int buildingAsset;
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysPressed = new HashSet<KeyCode>();
        internal static bool quitRequested, inFixed;
        static MainThreadContext context;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float time)> timedDestroy = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(AsyncOperation op, string name, LoadSceneMode mode, bool load)> sceneOps = new List<(AsyncOperation, string, LoadSceneMode, bool)>();
        static readonly Dictionary<Type, Callbacks> callbacks = new Dictionary<Type, Callbacks>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        // ---- registration and hierarchy ----

        internal static void Register(GameObject go)
        {
            if (buildingAsset > 0) go.isAsset = true;
            else Attach(go.transform);
        }

        static SceneData ActiveScene()
        {
            if (activeScene == null)
            {
                activeScene = new SceneData { name = "" };
                scenes.Add(activeScene);
            }
            return activeScene;
        }

        internal static void Detach(Transform t)
        {
            if (t.m_Parent != null) t.m_Parent.children.Remove(t);
            else t.gameObject.scene?.roots.Remove(t.gameObject);
        }

        internal static void Attach(Transform t)
        {
            GameObject go = t.gameObject;
            if (t.m_Parent != null)
            {
                t.m_Parent.children.Add(t);
                SetScene(go, t.m_Parent.gameObject.scene);
            }
            else if (!go.isAsset)
            {
                SetScene(go, go.scene ?? building ?? ActiveScene());
                go.scene.roots.Add(go);
            }
        }

        static void SetScene(GameObject go, SceneData scene)
        {
            go.scene = scene;
            foreach (Transform c in go.transform.children) SetScene(c.gameObject, scene);
        }

        internal static void MoveToDontDestroy(GameObject root)
        {
            if (root.isAsset || root.scene == dontDestroy) return;
            root.scene?.roots.Remove(root);
            SetScene(root, dontDestroy);
            dontDestroy.roots.Add(root);
        }

        static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            if (go.destroyed || activeOnly && !go.m_Active) yield break;
            yield return go;
            foreach (Transform c in go.transform.children.ToArray())
                foreach (GameObject g in Subtree(c.gameObject, activeOnly)) yield return g;
        }

        static GameObject[] Roots() => scenes.Append(dontDestroy).SelectMany(s => s.roots).ToArray();

        internal static IEnumerable<GameObject> AllObjects(bool activeOnly) => Roots().SelectMany(r => Subtree(r, activeOnly));

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in AllObjects(true))
            {
                if (type.IsInstanceOfType(go)) yield return go;
                else foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type.IsInstanceOfType(go.transform) ? go.transform : ReplaceTransform(go, type);
            var c = (Component)Activator.CreateInstance(type, true);
            go.Attach(c);
            if (c is MonoBehaviour mb && !go.isAsset)
            {
                behaviours.Add(mb);
                if (building == null && go.activeInHierarchy) WakeBehaviour(mb);
            }
            return c;
        }

        static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform, t = (Transform)Activator.CreateInstance(type, true);
            t.CopyLocal(old);
            t.m_GameObject = go;
            t.m_Parent = old.m_Parent;
            if (t.m_Parent != null) t.m_Parent.children[t.m_Parent.children.IndexOf(old)] = t;
            foreach (Transform c in old.children) c.m_Parent = t;
            t.children.AddRange(old.children);
            go.components[go.components.IndexOf(old)] = t;
            go.m_Transform = t;
            old.destroyed = true;
            return t;
        }

        // ---- lifecycle ----

        static Callbacks CallbacksOf(Type type)
        {
            if (callbacks.TryGetValue(type, out var cb)) return cb;
            MethodInfo Find(string name)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
            return callbacks[type] = new Callbacks
            {
                Awake = Find("Awake"), OnEnable = Find("OnEnable"), Start = Find("Start"), Update = Find("Update"),
                FixedUpdate = Find("FixedUpdate"), OnDisable = Find("OnDisable"), OnDestroy = Find("OnDestroy"),
                Quit = Find("OnApplicationQuit"),
            };
        }

        internal static MethodInfo FindMessageMethod(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return messages[(type, name)] = found;
        }

        internal static void Call(object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            try
            {
                m.Invoke(target, args);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: Exception inner } ? inner : e);
            }
        }

        static void WakeBehaviour(MonoBehaviour mb)
        {
            var cb = CallbacksOf(mb.GetType());
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, cb.Awake);
            }
            if (mb.m_Enabled && !mb.enableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableSent = true;
                Call(mb, cb.OnEnable);
                if (!mb.started) pendingStart.Add(mb);
            }
        }

        static void SleepBehaviour(MonoBehaviour mb, bool stopCoroutines = true)
        {
            if (stopCoroutines) StopCoroutines(mb);
            if (!mb.enableSent) return;
            mb.enableSent = false;
            Call(mb, CallbacksOf(mb.GetType()).OnDisable);
        }

        static void Wake(GameObject go)
        {
            if (go.isAsset || go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy) WakeBehaviour(mb);
            foreach (Transform t in go.transform.children.ToArray()) Wake(t.gameObject);
        }

        static void Sleep(GameObject go)
        {
            foreach (GameObject g in Subtree(go, false).ToArray())
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb) SleepBehaviour(mb);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (wasActive && !now) Sleep(go);
            else if (!wasActive && now && building == null) Wake(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed || mb.gameObject.isAsset) return;
            if (!mb.m_Enabled) SleepBehaviour(mb, false);
            else WakeBehaviour(mb);
        }

        static void RunStarts()
        {
            var batch = pendingStart.ToArray();
            pendingStart.Clear();
            foreach (MonoBehaviour mb in batch)
            {
                if (mb.destroyed || mb.started || !mb.enableSent || MarkedForDestroy(mb)) continue;
                mb.started = true;
                Call(mb, CallbacksOf(mb.GetType()).Start);
            }
        }

        // As in Unity, a behaviour destroyed before its first frame (say, in Awake) never starts.
        static bool MarkedForDestroy(MonoBehaviour mb)
        {
            if (pendingDestroy.Contains(mb)) return true;
            for (Transform t = mb.transform; t != null; t = t.parent)
                if (pendingDestroy.Contains(t.gameObject)) return true;
            return false;
        }

        // all: every awake behaviour on an active object, enabled or not (as Unity sends OnApplicationQuit).
        internal static void Broadcast(Func<Callbacks, MethodInfo> pick, bool all = false)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && (all ? mb.awoken && mb.gameObject.activeInHierarchy : mb.enableSent && mb.started))
                    Call(mb, pick(CallbacksOf(mb.GetType())));
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            if (delay > 0) timedDestroy.Add((obj, Time.time + delay));
            else pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    Sleep(go);
                    var all = Subtree(go, false).ToArray();
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, CallbacksOf(mb.GetType()).OnDestroy);
                    Detach(go.transform);
                    foreach (GameObject g in all)
                    {
                        g.destroyed = true;
                        foreach (Component c in g.components) c.destroyed = true;
                    }
                    break;
                default:
                    // A lone component is only marked destroyed: unlike Unity, a MonoBehaviour
                    // removed this way gets no OnDisable or OnDestroy, and its coroutines are not
                    // stopped.
                    obj.destroyed = true;
                    break;
            }
        }

        static void ProcessDestroys()
        {
            for (int i = timedDestroy.Count - 1; i >= 0; i--)
            {
                if (timedDestroy[i].time > Time.time) continue;
                pendingDestroy.Add(timedDestroy[i].obj);
                timedDestroy.RemoveAt(i);
            }
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // The game yields only null (next frame) and WaitForEndOfFrame.
        static void Step(Coroutine c)
        {
            try
            {
                // Anything yielded other than WaitForEndOfFrame resumes next frame, so a nested
                // IEnumerator is never run and a WaitForSeconds or Coroutine is not waited on,
                // unlike Unity.
                c.done = !c.routine.MoveNext();
                c.resumeFrame = Time.frameCount + 1;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                c.done = true;
            }
        }

        static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines) if (c.owner == (object)owner) c.done = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && (c.routine.Current is WaitForEndOfFrame) == endOfFrame && (endOfFrame || Time.frameCount >= c.resumeFrame))
                    Step(c);
            coroutines.RemoveAll(c => c.done);
        }

        // ---- scenes ----

        internal static AsyncOperation QueueSceneOp(string name, LoadSceneMode mode, bool load)
        {
            // Any loaded scene can be queued for unload here, the last one too, which Unity
            // refuses.
            if (load ? !sceneBuilders.ContainsKey(name) : !scenes.Any(s => s.name == name))
            {
                Debug.LogError(load ? "Scene '" + name + "' couldn't be loaded because it has not been registered" : "Scene to unload is invalid: " + name);
                return null;
            }
            var op = new AsyncOperation();
            sceneOps.Add((op, name, mode, load));
            return op;
        }

        static void ProcessSceneOps()
        {
            var batch = sceneOps.ToArray();
            sceneOps.Clear();
            foreach (var (op, name, mode, load) in batch)
            {
                if (!load)
                {
                    SceneData s = scenes.FirstOrDefault(x => x.name == name);
                    if (s != null) UnloadScene(s);
                }
                else
                {
                    if (mode == LoadSceneMode.Single)
                        foreach (SceneData s in scenes.ToArray()) UnloadScene(s);
                    var scene = new SceneData { name = name };
                    scenes.Add(scene);
                    if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
                    building = scene;
                    try
                    {
                        sceneBuilders[name]();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    building = null;
                    // The scene first, in hierarchy order; then anything the build put elsewhere (DontDestroyOnLoad).
                    foreach (GameObject root in scene.roots.Concat(Roots()).ToArray()) Wake(root);
                }
                op.isDone = true;
            }
        }

        static void UnloadScene(SceneData s)
        {
            scenes.Remove(s);
            if (activeScene == s) activeScene = scenes.FirstOrDefault();
            foreach (GameObject root in s.roots.ToArray()) DestroyNow(root);
        }

        // ---- frame ----

        internal static void Frame(float dt)
        {
            context.Install();
            Time.frameCount++;
            Time.m_DeltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            keysDown.Clear();
            keysDown.UnionWith(keysPressed);
            keysPressed.Clear();

            context.Pump();
            // A queued load completes frames later in Unity, so what waits for Start gets it first.
            RunStarts();
            ProcessSceneOps();
            RunStarts();
            fixedAccumulator += dt;
            // No maximum delta time caps the catch-up, unlike Unity: with fixedDeltaTime 0.02, a
            // 1-second frame runs FixedUpdate 50 times here, where Unity, at its default cap of a
            // third of a second, runs about 16.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                inFixed = true;
                Broadcast(cb => cb.FixedUpdate);
                inFixed = false;
            }
            RunStarts();
            Broadcast(cb => cb.Update);
            RunCoroutines(false);
            RunCoroutines(true);
            ProcessDestroys();
        }

        internal static void Reset()
        {
            sceneOps.Clear();
            foreach (GameObject root in Roots()) DestroyNow(root);
            scenes.Clear();
            dontDestroy.roots.Clear();
            activeScene = building = null;
            buildingAsset = 0;
            sceneBuilders.Clear();
            resources.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            timedDestroy.Clear();
            coroutines.Clear();
            keysDown.Clear();
            keysPressed.Clear();
            quitRequested = inFixed = false;
            fixedAccumulator = 0;
            Time.time = Time.unscaledTime = Time.m_DeltaTime = 0;
            Time.frameCount = 0;
            context = new MainThreadContext();
            context.Install();
        }

        // ---- cloning (Instantiate) ----

        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(src, map);
            clone.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) Serialization.CopyFields(c, pair.Value, map);
            clone.transform.m_Parent = parent;
            Attach(clone.transform);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            if (!clone.isAsset)
            {
                foreach (GameObject g in Subtree(clone, false))
                    behaviours.AddRange(g.components.OfType<MonoBehaviour>());
                if (building == null) Wake(clone);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, m_Active = src.m_Active, isAsset = buildingAsset > 0 };
            map[src] = go;
            foreach (Component c in src.components)
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (nc is Transform t)
                {
                    t.CopyLocal((Transform)c);
                    go.m_Transform = t;
                }
                if (nc is Behaviour b) b.m_Enabled = ((Behaviour)c).m_Enabled;
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
    }
}
