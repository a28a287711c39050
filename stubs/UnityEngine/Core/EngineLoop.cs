// Stand-in's own host-facing frame loop (Unity has none public): live-object registry, lifecycle messages,
// coroutines and end-of-frame destruction. The host calls RunFrame/RunFrames; tests call Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> _pendingDestroys = new List<(Object, float)>();
        private static List<Component> _pendingComponents = new List<Component>();
        private static List<GameObject> _suspendedObjects = new List<GameObject>();
        private static int _suspendDepth;
        private static long _serial;
        private static bool _registryDirty;

        static EngineLoop()
        {
            SceneManager.SceneBuilt += (scene, objects) => SceneFiller.Fill(objects);
        }

        // When true, exceptions thrown by game messages and coroutines propagate instead of being logged (for tests).
        public static bool ThrowExceptions { get; set; }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            Time.Advance();
            SceneManager.ProcessPendingLoad();

            MonoBehaviour[] behaviours = _behaviours.ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b._started && b._enableCalled && !b._destroyed && !IsDestroyDue(b))
                {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            // This loop never sends FixedUpdate or OnGUI, both of which Unity's player loop calls
            // on MonoBehaviours.
            foreach (MonoBehaviour b in behaviours)
            {
                if (b._started && b._enableCalled && !b._destroyed)
                {
                    Send(b, "Update");
                }
            }
            DG.Tweening.DOTween.Tick(Time.deltaTime);
            Lean.Pool.LeanPool.Tick(Time.deltaTime);
            Proyecto26.RestClient.Tick();
            RunCoroutines(false);
            Animator.Tick(Time.deltaTime);
            foreach (MonoBehaviour b in behaviours)
            {
                if (b._started && b._enableCalled && !b._destroyed)
                {
                    Send(b, "LateUpdate");
                }
            }
            RunCoroutines(true);
            // Due destroys run after the end-of-frame coroutines here, whereas Unity completes a
            // frame's destroys before rendering and so before WaitForEndOfFrame resumes.
            ProcessDestroys();
            UnityEngine.InputSystem.InputHost.EndFrame();
        }

        // Destroys every object at once and resets time, scenes and coroutines (for tests).
        public static void Reset()
        {
            foreach (GameObject go in _gameObjects.ToArray())
            {
                if (!go._destroyed && go._transform?._parent is null)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in _gameObjects)
            {
                go._destroyed = true;
            }
            _gameObjects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _pendingDestroys.Clear();
            _pendingComponents = new List<Component>();
            _suspendedObjects = new List<GameObject>();
            _suspendDepth = 0;
            Time.Reset();
            Application.Reset();
            SceneManager.Reset();
            DataAssets.Reset();
            UnityEngine.InputSystem.InputHost.Reset();
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            _gameObjects.Add(go);
            if (_suspendDepth > 0)
            {
                _suspendedObjects.Add(go);
            }
        }

        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            foreach (GameObject go in _gameObjects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static GameObject[] RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in _gameObjects)
            {
                if (!go._destroyed && go._transform?._parent is null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        internal static object CreateInstanceOf(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                // A type without a parameterless constructor is made with no constructor or field
                // initializer run, so its fields hold default values; Unity runs a component's
                // constructor and initializers.
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static Component CreateComponentInstance(Type type)
        {
            Component c = (Component)CreateInstanceOf(type);
            if (c is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
            }
            return c;
        }

        // ---- lifecycle ----

        // While suspended (scene building, cloning), new components get no Awake/OnEnable until Resume.
        internal static void Suspend()
        {
            _suspendDepth++;
        }

        internal static GameObject[] SuspendedObjects => _suspendedObjects.ToArray();

        internal static void Resume()
        {
            if (_suspendDepth == 1)
            {
                try
                {
                    SceneFiller.Fill(_suspendedObjects);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (--_suspendDepth > 0)
            {
                return;
            }
            List<Component> pending = _pendingComponents;
            _pendingComponents = new List<Component>();
            _suspendedObjects = new List<GameObject>();
            foreach (Component c in pending)
            {
                c._pending = false;
            }
            foreach (Component c in pending)
            {
                if (!c._destroyed && c._gameObject.activeInHierarchy)
                {
                    Activate(c);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (_suspendDepth > 0)
            {
                c._pending = true;
                _pendingComponents.Add(c);
                return;
            }
            if (c._gameObject.activeInHierarchy)
            {
                Activate(c);
            }
        }

        private static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || c._pending || c._destroyed)
            {
                return;
            }
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb._enableCalled && !mb._destroyed && mb._gameObject.activeInHierarchy)
            {
                mb._enableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb && mb._enableCalled)
            {
                mb._enableCalled = false;
                Send(mb, "OnDisable");
                StopCoroutines(mb, null);
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go._destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go._components.ToArray())
            {
                Activate(c);
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                ActivateTree(child._gameObject);
            }
        }

        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                Deactivate(c);
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                if (child._gameObject._activeSelf)
                {
                    DeactivateTree(child._gameObject);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb._pending || mb._destroyed || !mb._awoken || !mb._gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb._enableCalled)
            {
                mb._enableCalled = true;
                Send(mb, "OnEnable");
            }
            else if (!mb.enabled && mb._enableCalled)
            {
                mb._enableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void Send(Component c, string message)
        {
            MethodInfo method = MessageCache.Find(c.GetType(), message);
            if (method != null)
            {
                Invoke(c, method, null);
            }
        }

        // Sends a message (e.g. OnApplicationQuit) to every live MonoBehaviour.
        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (!b._destroyed && !b._pending)
                {
                    Send(b, message);
                }
            }
        }

        internal static void Invoke(Component c, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
            }
        }

        private static void ReportException(Exception e)
        {
            if (ThrowExceptions)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            }
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { Owner = owner, Routine = routine };
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (co.Owner == (object)owner && (routine == null || co.Routine == routine))
                {
                    co.Done = true;
                }
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    co.Done = true;
                    ReportException(e);
                    return;
                }
                if (co.Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0)
                    {
                        co.Done = true;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.Stack.Push(nested);
                    continue;
                }
                co.Wait = current;
                co.WaitFrame = Time.frameCount;
                co.WaitSerial = ++_serial;
                if (current is WaitForSeconds seconds)
                {
                    co.WaitUntil = Time.time + seconds.Seconds;
                }
                else if (current is WaitForSecondsRealtime realtime)
                {
                    co.WaitUntil = Time.realtimeSinceStartup + realtime.waitTime;
                }
                return;
            }
        }

        private static bool IsReady(Coroutine co, bool endOfFrame, long passSerial)
        {
            object wait = co.Wait;
            if (wait is WaitForEndOfFrame)
            {
                return endOfFrame && co.WaitSerial < passSerial;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (wait is Coroutine other)
            {
                return other.Done;
            }
            if (co.WaitFrame >= Time.frameCount)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= co.WaitUntil;
            }
            if (wait is WaitForSecondsRealtime)
            {
                return Time.realtimeSinceStartup >= co.WaitUntil;
            }
            return true;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            long passSerial = ++_serial;
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.Done)
                {
                    continue;
                }
                if (co.Owner._destroyed || !co.Owner._gameObject.activeInHierarchy)
                {
                    co.Done = true;
                    continue;
                }
                if (IsReady(co, endOfFrame, passSerial))
                {
                    Step(co);
                }
            }
            _coroutines.RemoveAll(c => c.Done);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            _pendingDestroys.Add((obj, Time.time + delay));
        }

        // Unity gives no Start to a behaviour whose object was destroyed before it started (e.g. in its Awake).
        private static bool IsDestroyDue(MonoBehaviour b)
        {
            foreach ((Object obj, float time) in _pendingDestroys)
            {
                if (time > Time.time)
                {
                    continue;
                }
                if (ReferenceEquals(obj, b))
                {
                    return true;
                }
                for (Transform t = b.gameObject._transform; !(t is null); t = t._parent)
                {
                    if (ReferenceEquals(obj, t.gameObject))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void ProcessDestroys()
        {
            List<(Object obj, float time)> due = new List<(Object, float)>();
            for (int i = _pendingDestroys.Count - 1; i >= 0; i--)
            {
                if (_pendingDestroys[i].time <= Time.time)
                {
                    due.Add(_pendingDestroys[i]);
                    _pendingDestroys.RemoveAt(i);
                }
            }
            for (int i = due.Count - 1; i >= 0; i--)
            {
                DestroyNow(due[i].obj);
            }
            if (_registryDirty)
            {
                _registryDirty = false;
                _gameObjects.RemoveAll(g => g._destroyed);
                _behaviours.RemoveAll(b => b._destroyed);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            _registryDirty = true;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    DeactivateTree(go);
                }
                SendDestroy(go);
                Transform t = go._transform;
                if (!(t._parent is null))
                {
                    t._parent._children.Remove(t);
                    t._parent = null;
                }
                MarkDestroyed(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                Deactivate(c);
                if (c._awoken)
                {
                    Send(c, "OnDestroy");
                }
                c._destroyed = true;
                c._gameObject?._components.Remove(c);
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                }
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c._awoken && !c._destroyed)
                {
                    Send(c, "OnDestroy");
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                SendDestroy(child._gameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            foreach (Component c in go._components)
            {
                c._destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                }
            }
            foreach (Transform child in go._transform._children)
            {
                MarkDestroyed(child._gameObject);
            }
        }
    }
}
