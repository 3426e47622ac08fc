// Stand-in for Unity's player loop, scene loading and Time. Engine is stand-in only: the host and the
// tests run frames, register scenes and reset all state through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This stub fixes the step at 0.02 seconds, unlike Unity, where fixedDeltaTime can be
        /// assigned.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
        public static float timeScale = 1;
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }

        /// <summary>Loads at the end of the frame.</summary>
        public static void LoadLevel(string name) => Engine.pendingLevel = name;

        /// <summary>
        /// This stub only logs the address, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Open URL: " + url);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Engine
    {
        internal class Coroutine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator routine;
            public float resumeAt;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string pendingLevel;
        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static float fixedTime;

        public static void RegisterScene(string name, Action builder)
        {
            sceneNames.Add(name);
            scenes[name] = builder;
        }

        /// <summary>Live objects in the order they were made.</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed).ToList();

        /// <summary>Runs builder; its objects get Awake and OnEnable once it is done.</summary>
        public static void Build(Action builder)
        {
            building = true;
            try { builder(); }
            finally { building = false; }
            foreach (var root in Objects.Where(o => o.transform.parent == null)) Activate(root);
        }

        /// <summary>Destroys every object and clears every stand-in state.</summary>
        public static void Reset()
        {
            foreach (var o in objects.ToList()) MarkDestroyed(o);
            pendingDestroys.Clear();
            coroutines.Clear();
            pendingLevel = null;
            sceneNames.Clear();
            scenes.Clear();
            Application.loadedLevelName = null;
            Time.time = Time.deltaTime = fixedTime = 0;
            Time.timeScale = 1;
            Input.acceleration = Vector3.zero;
            PlayerPrefs.Load(null);
            Random.Reset();
            Physics.contacts.Clear();
        }

        public static void Frame(float seconds)
        {
            float delta = seconds * Time.timeScale;
            Time.time += delta;
            RunStarts();
            for (fixedTime += delta; fixedTime >= Time.fixedDeltaTime - 1e-5f; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate", b => b.started && b.enabled);
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = delta;
            RunStarts();
            Send("Update", b => b.started && b.enabled);
            foreach (var behaviour in Behaviours(b => b.enabled)) behaviour.EngineUpdate();
            RunCoroutines();
            Send("LateUpdate", b => b.started && b.enabled);
            foreach (var obj in pendingDestroys.ToList()) DestroyNow(obj);
            pendingDestroys.Clear();
            if (pendingLevel != null) LoadPendingLevel();
        }

        static void LoadPendingLevel()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (var root in Objects.Where(o => o.transform.parent == null && !o.keep)) DestroyNow(root);
            Application.loadedLevelName = name;
            Build(scenes[name]);
            // The level number passed is the scene's place in registration order, whereas Unity
            // passes the scene's build index.
            Send("OnLevelWasLoaded", b => b.awoken, sceneNames.IndexOf(name));
        }

        static void RunStarts()
        {
            foreach (var behaviour in Behaviours(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToList())
                if (coroutines.Contains(c) && Time.time >= c.resumeAt - 1e-5f)
                    Step(c);
        }

        internal static void StartCoroutine(MonoBehaviour owner, string name, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, name = name, routine = routine };
            coroutines.Add(c);
            Step(c);
        }

        static void Step(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                coroutines.Remove(c);
                return;
            }
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        static List<Behaviour> Behaviours(Func<Behaviour, bool> which) =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>())
                .Where(b => !b.destroyed && which(b)).ToList();

        /// <summary>Sends to the behaviours that which picks, checking each again just before its call, since an earlier call may have changed it.</summary>
        static void Send(string message, Func<Behaviour, bool> which, params object[] args)
        {
            foreach (var behaviour in Behaviours(which))
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy && which(behaviour))
                    Call(behaviour, message, args);
        }

        /// <summary>Sends a message to every behaviour of an object (used for physics events).</summary>
        internal static void SendTo(GameObject target, string message, object arg)
        {
            foreach (var behaviour in target.components.OfType<MonoBehaviour>().ToList())
                if (!behaviour.destroyed && behaviour.awoken) Call(behaviour, message, arg);
        }

        /// <summary>The message method declared nearest to the class itself, private or not.</summary>
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
            return messages[(type, name)] = found;
        }

        static void Call(Behaviour behaviour, string message, params object[] args)
        {
            if (!(behaviour is MonoBehaviour)) return;
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method == null) return;
            try
            {
                object result = method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine) StartCoroutine((MonoBehaviour)behaviour, message, routine);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception thrown from a message such as Update and carries on, but
                // this stub rethrows the script's own exception out of the frame.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>Awake, then OnEnable, for each behaviour of the tree that is now active in the hierarchy.</summary>
        internal static void Activate(GameObject obj)
        {
            if (building || !obj.activeInHierarchy) return;
            foreach (var behaviour in obj.components.OfType<Behaviour>().ToList())
            {
                if (obj.destroyed) return;
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
                if (!behaviour.destroyed && behaviour.enabled) Enable(behaviour);
            }
            foreach (var child in obj.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void Enable(Behaviour behaviour)
        {
            if (behaviour.onEnabled) return;
            behaviour.onEnabled = true;
            Call(behaviour, "OnEnable");
        }

        internal static void Deactivate(GameObject obj)
        {
            // No OnDisable is sent here, unlike Unity, which calls it on each enabled behaviour
            // whose object goes inactive.
            foreach (var behaviour in obj.components.OfType<Behaviour>()) behaviour.onEnabled = false;
            coroutines.RemoveAll(c => c.owner.gameObject == obj);
            foreach (var child in obj.transform.children) Deactivate(child.gameObject);
        }

        /// <summary>
        /// No OnDestroy is sent to a destroyed behaviour in this stub, unlike Unity.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is Component component && !(obj is Transform))
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                coroutines.RemoveAll(c => c.owner == component);
                return;
            }
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            if (go.destroyed) return;
            Deactivate(go);
            go.transform._parent?.children.Remove(go.transform);
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components) c.destroyed = true;
            foreach (var child in go.transform.children) MarkDestroyed(child.gameObject);
        }
    }
}
