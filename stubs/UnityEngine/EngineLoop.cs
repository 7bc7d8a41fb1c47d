// Stand-in for the Unity player loop: scene table and loading, life-cycle messages, Invoke, coroutines and deferred destruction (host-facing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Scene
        {
            public string Name;
            public Action Build;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public bool Cancelled;
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public double Due;
        }

        private sealed class LoadRequest
        {
            public int Index;
            public bool Additive;
            public AsyncOperation Operation;
        }

        private const double TimeEpsilon = 1e-6;
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<Scene> _scenes = new List<Scene>();
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> _pendingDestroys = new List<PendingDestroy>();
        private static readonly List<LoadRequest> _loadRequests = new List<LoadRequest>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> _methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        private static int _buildDepth;
        private static int _scriptDepth;
        private static bool _inFrame;
        private static string _persistentDataPath;

        public static float FrameStep { get; set; } = 1f / 30f;
        public static string LastOpenedUrl { get; set; }
        public static string LoadedLevelName { get; private set; } = "";

        public static string PersistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(_persistentDataPath))
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("CK2_DATA");
                    _persistentDataPath = string.IsNullOrEmpty(fromEnvironment) ? Path.Combine(Path.GetTempPath(), "ContractKiller2") : fromEnvironment;
                }
                return _persistentDataPath;
            }
            set
            {
                _persistentDataPath = value;
                PlayerPrefs.Unload();
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            _scenes.Add(new Scene { Name = name, Build = build });
        }

        public static void ClearScenes()
        {
            _scenes.Clear();
        }

        public static void LoadLevel(int index)
        {
            RequestLoad(index, null, false, null);
        }

        public static void LoadLevel(string name)
        {
            RequestLoad(-1, name, false, null);
        }

        internal static bool RequestLoad(int index, string name, bool additive, AsyncOperation operation)
        {
            if (name != null)
            {
                index = _scenes.FindIndex(s => s.Name == name);
                if (index < 0)
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded");
                    return false;
                }
            }
            else if (index < 0 || index >= _scenes.Count)
            {
                Debug.LogError("Scene '" + index + "' couldn't be loaded");
                return false;
            }
            LoadRequest request = new LoadRequest { Index = index, Additive = additive, Operation = operation };
            // Async requests are always queued and are completed in one go by the end-of-frame
            // pass in RunPendingLoads; Unity completes asynchronous loads on a later frame than
            // the request.
            if (_inFrame || _buildDepth > 0 || _scriptDepth > 0 || operation != null)
            {
                if (!additive)
                {
                    _loadRequests.RemoveAll(r => !r.Additive && r.Operation == null);
                }
                _loadRequests.Add(request);
            }
            else
            {
                PerformLoad(request);
            }
            return true;
        }

        private static void PerformLoad(LoadRequest request)
        {
            Scene scene = _scenes[request.Index];
            if (!request.Additive)
            {
                foreach (GameObject go in _gameObjects.ToArray())
                {
                    if (!go._destroyed && ReferenceEquals(go._transform._parent, null) && !go._dontDestroyOnLoad)
                    {
                        DestroyNow(go);
                    }
                }
                LoadedLevelName = scene.Name;
                Time._levelLoadTime = Time._time;
            }
            RunBuild(scene.Build);
            if (request.Operation != null)
            {
                request.Operation._isDone = true;
            }
        }

        private static void RunBuild(Action build)
        {
            _buildDepth++;
            try
            {
                if (build != null)
                {
                    build();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _buildDepth--;
            }
            if (_buildDepth == 0)
            {
                MonoBehaviour[] pending = _pendingAwake.ToArray();
                _pendingAwake.Clear();
                foreach (MonoBehaviour behaviour in pending)
                {
                    behaviour._pendingAwake = false;
                    Refresh(behaviour);
                }
            }
        }

        public static void Frame()
        {
            if (_inFrame)
            {
                throw new InvalidOperationException("EngineLoop.Frame called from inside a frame");
            }
            _inFrame = true;
            try
            {
                // Time advances by exactly FrameStep per frame, and real time does too, with only
                // game time scaled; Unity measures the real elapsed time instead.
                Time._deltaTime = FrameStep * Time.timeScale;
                Time._time += Time._deltaTime;
                Time._realtime += FrameStep;
                Time._frameCount++;

                foreach (MonoBehaviour behaviour in _behaviours.ToArray())
                {
                    if (IsRunning(behaviour) && !behaviour._started)
                    {
                        behaviour._started = true;
                        CallLifeCycle(behaviour, "Start");
                    }
                }
                // FixedUpdate and the physics step run exactly once per frame with the frame's
                // deltaTime here, whereas Unity runs them at a fixed timestep, zero or more times
                // per frame.
                CallAll("FixedUpdate");
                Physics.Step(Time._deltaTime);
                CallAll("Update");
                // Animations tick before coroutines resume here; Unity resumes yield-null and
                // WaitForSeconds coroutines right after Update, before its animation pass.
                TickAnimations();
                RunInvokes();
                ResumeCoroutines(false);
                CallAll("LateUpdate");
                ResumeCoroutines(true);
                RunPendingDestroys();
                RunPendingLoads();
            }
            finally
            {
                _inFrame = false;
            }
        }

        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (frames < maxFrames)
            {
                Frame();
                frames++;
            }
            return frames;
        }

        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        public static void Reset()
        {
            foreach (GameObject go in _gameObjects.ToArray())
            {
                if (!go._destroyed && ReferenceEquals(go._transform._parent, null))
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in _gameObjects.ToArray())
            {
                DestroyNow(go);
            }
            _gameObjects.Clear();
            _behaviours.Clear();
            _pendingAwake.Clear();
            _invokes.Clear();
            _coroutines.Clear();
            _pendingDestroys.Clear();
            _loadRequests.Clear();
            _scenes.Clear();
            _buildDepth = 0;
            _scriptDepth = 0;
            _inFrame = false;
            LastOpenedUrl = null;
            LoadedLevelName = "";
            Resources.ClearCache();
            Random.seed = Random.DefaultSeed;
            Time.Reset();
            Input.touchCount = 0;
        }

        private static void TickAnimations()
        {
            foreach (GameObject go in _gameObjects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go._components.ToArray())
                {
                    if (component is Animation animation && !animation._destroyed && animation.enabled)
                    {
                        animation.Tick();
                    }
                }
            }
        }

        private static void SendToAll(string message, object argument)
        {
            foreach (MonoBehaviour behaviour in _behaviours.ToArray())
            {
                if (!behaviour._destroyed && behaviour._awoken && behaviour._gameObject.activeInHierarchy)
                {
                    MethodInfo method = FindMethod(behaviour.GetType(), message, argument, argument != null);
                    if (method != null)
                    {
                        Call(behaviour, method, argument);
                    }
                }
            }
        }

        private static bool IsRunning(MonoBehaviour behaviour)
        {
            return !behaviour._destroyed && behaviour._enableNotified && behaviour._enabled && behaviour._gameObject.activeInHierarchy;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour behaviour in _behaviours.ToArray())
            {
                if (behaviour._started && IsRunning(behaviour))
                {
                    CallLifeCycle(behaviour, message);
                }
            }
        }

        internal static void RegisterGameObject(GameObject go)
        {
            go._inScene = true;
            _gameObjects.Add(go);
        }

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            if (!behaviour._registered)
            {
                behaviour._registered = true;
                _behaviours.Add(behaviour);
            }
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (!go._inScene)
            {
                return;
            }
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(go._transform, all);
            foreach (GameObject member in all)
            {
                foreach (Component component in member._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        Refresh(behaviour);
                    }
                }
            }
        }

        private static void CollectHierarchy(Transform t, List<GameObject> result)
        {
            result.Add(t._gameObject);
            foreach (Transform child in t._children.ToArray())
            {
                CollectHierarchy(child, result);
            }
        }

        internal static void Refresh(MonoBehaviour behaviour)
        {
            GameObject go = behaviour._gameObject;
            if (behaviour._destroyed || behaviour._destroying || ReferenceEquals(go, null) || !go._inScene || go._destroyed || go._destroying)
            {
                return;
            }
            if (_buildDepth > 0 && !behaviour._awoken)
            {
                if (!behaviour._pendingAwake)
                {
                    behaviour._pendingAwake = true;
                    _pendingAwake.Add(behaviour);
                }
                return;
            }
            if (behaviour._pendingAwake)
            {
                return;
            }
            if (!behaviour._awoken && go.activeInHierarchy)
            {
                behaviour._awoken = true;
                CallLifeCycle(behaviour, "Awake");
                if (behaviour._destroyed)
                {
                    return;
                }
            }
            bool shouldEnable = behaviour._awoken && behaviour._enabled && go.activeInHierarchy && !go._destroyed;
            if (shouldEnable && !behaviour._enableNotified)
            {
                behaviour._enableNotified = true;
                CallLifeCycle(behaviour, "OnEnable");
            }
            else if (!shouldEnable && behaviour._enableNotified)
            {
                behaviour._enableNotified = false;
                if (!go.activeInHierarchy)
                {
                    StopCoroutines(behaviour);
                }
                CallLifeCycle(behaviour, "OnDisable");
            }
        }

        private static void CallLifeCycle(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message, null, false);
            if (method == null)
            {
                return;
            }
            object result = Call(behaviour, method, null);
            // Any life-cycle message that returns IEnumerator starts a coroutine here, including
            // Awake and Update; Unity accepts this for Start but reports an error for Awake and
            // Update.
            if (result is IEnumerator routine && !behaviour._destroyed)
            {
                StartCoroutine(behaviour, routine);
            }
        }

        internal static object Call(object target, MethodInfo method, object argument)
        {
            _scriptDepth++;
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                return method.Invoke(target, parameters.Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _scriptDepth--;
            }
            return null;
        }

        internal static MethodInfo FindMethod(Type type, string name, object argument, bool withArgument)
        {
            MethodInfo[] candidates = GetMethods(type, name);
            if (withArgument)
            {
                foreach (MethodInfo method in candidates)
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 1 && Accepts(parameters[0].ParameterType, argument))
                    {
                        return method;
                    }
                }
            }
            foreach (MethodInfo method in candidates)
            {
                if (method.GetParameters().Length == 0)
                {
                    return method;
                }
            }
            return null;
        }

        private static bool Accepts(Type parameterType, object argument)
        {
            if (argument == null)
            {
                return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
            }
            return parameterType.IsInstanceOfType(argument);
        }

        internal static MethodInfo[] GetMethods(Type type, string name)
        {
            lock (_methodCache)
            {
                if (!_methodCache.TryGetValue(type, out Dictionary<string, MethodInfo[]> byName))
                {
                    byName = new Dictionary<string, MethodInfo[]>();
                    _methodCache[type] = byName;
                }
                if (!byName.TryGetValue(name, out MethodInfo[] methods))
                {
                    List<MethodInfo> found = new List<MethodInfo>();
                    for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    {
                        foreach (MethodInfo method in t.GetMethods(InstanceMembers))
                        {
                            if (method.Name == name && !method.IsGenericMethodDefinition && !found.Any(m => m.GetBaseDefinition() == method.GetBaseDefinition()))
                            {
                                found.Add(method);
                            }
                        }
                    }
                    methods = found.ToArray();
                    byName[name] = methods;
                }
                return methods;
            }
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            if (go._destroyed || !go.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component component in go._components.ToArray())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour._destroyed)
                {
                    continue;
                }
                MethodInfo method = FindMethod(behaviour.GetType(), methodName, value, true);
                if (method == null)
                {
                    continue;
                }
                received = true;
                object result = Call(behaviour, method, value);
                if (result is IEnumerator routine)
                {
                    StartCoroutine(behaviour, routine);
                }
            }
            // Nothing is logged when no component has the method; Unity's SendMessage with its
            // default RequireReceiver option reports an error.
            return received;
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = methodName, Due = Time._time + delay });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeEntry entry in _invokes)
            {
                if (ReferenceEquals(entry.Owner, owner) && entry.Method == methodName)
                {
                    entry.Cancelled = true;
                }
            }
            _invokes.RemoveAll(e => e.Cancelled);
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in _invokes.ToArray())
            {
                if (entry.Cancelled)
                {
                    continue;
                }
                if (entry.Owner._destroyed)
                {
                    entry.Cancelled = true;
                    continue;
                }
                if (Time._time + TimeEpsilon < entry.Due)
                {
                    continue;
                }
                entry.Cancelled = true;
                MethodInfo method = FindMethod(entry.Owner.GetType(), entry.Method, null, false);
                if (method == null || method.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
                    entry.Cancelled = true;
                    continue;
                }
                Call(entry.Owner, method, null);
            }
            _invokes.RemoveAll(e => e.Cancelled);
        }

        internal static Coroutine StartCoroutineByName(MonoBehaviour owner, string methodName)
        {
            MethodInfo method = FindMethod(owner.GetType(), methodName, null, false);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try
            {
                routine = method.Invoke(owner, null) as IEnumerator;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            if (routine == null)
            {
                return null;
            }
            return StartCoroutine(owner, routine);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            GameObject go = owner._gameObject;
            if (!ReferenceEquals(go, null) && (!go.activeInHierarchy || !go._inScene || owner._destroyed))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + go.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine { _routine = routine, _owner = owner };
            _coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (!coroutine._done && ReferenceEquals(coroutine._owner, owner))
                {
                    coroutine._done = true;
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }

        private static void Step(Coroutine coroutine)
        {
            if (coroutine._done)
            {
                return;
            }
            coroutine._lastStepFrame = Time._frameCount;
            bool more;
            _scriptDepth++;
            try
            {
                more = coroutine._routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            finally
            {
                _scriptDepth--;
            }
            if (coroutine._done)
            {
                return;
            }
            if (!more || coroutine._owner._destroyed)
            {
                Finish(coroutine);
                return;
            }
            object current = coroutine._routine.Current;
            coroutine._child = null;
            coroutine._async = null;
            if (current is WaitForSeconds wait)
            {
                coroutine._wait = Coroutine.WaitKind.Seconds;
                coroutine._resumeAt = Time._time + wait._seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                coroutine._wait = Coroutine.WaitKind.EndOfFrame;
            }
            else if (current is Coroutine child)
            {
                coroutine._wait = child._done ? Coroutine.WaitKind.NextFrame : Coroutine.WaitKind.Nested;
                coroutine._child = child;
            }
            else if (current is IEnumerator nested)
            {
                Coroutine started = StartCoroutine(coroutine._owner, nested);
                coroutine._child = started;
                coroutine._wait = started == null || started._done ? Coroutine.WaitKind.NextFrame : Coroutine.WaitKind.Nested;
            }
            else if (current is AsyncOperation operation)
            {
                coroutine._wait = operation.isDone ? Coroutine.WaitKind.NextFrame : Coroutine.WaitKind.Async;
                coroutine._async = operation;
            }
            else
            {
                coroutine._wait = Coroutine.WaitKind.NextFrame;
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine._done = true;
            _coroutines.Remove(coroutine);
            foreach (Coroutine waiting in _coroutines.ToArray())
            {
                if (!waiting._done && waiting._wait == Coroutine.WaitKind.Nested && ReferenceEquals(waiting._child, coroutine))
                {
                    Step(waiting);
                }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine._done)
                {
                    continue;
                }
                if (coroutine._owner._destroyed)
                {
                    coroutine._done = true;
                    continue;
                }
                if (endOfFrame)
                {
                    if (coroutine._wait == Coroutine.WaitKind.EndOfFrame)
                    {
                        Step(coroutine);
                    }
                    continue;
                }
                if (coroutine._lastStepFrame == Time._frameCount)
                {
                    continue;
                }
                switch (coroutine._wait)
                {
                    case Coroutine.WaitKind.NextFrame:
                        Step(coroutine);
                        break;
                    case Coroutine.WaitKind.Seconds:
                        if (Time._time + TimeEpsilon >= coroutine._resumeAt)
                        {
                            Step(coroutine);
                        }
                        break;
                    case Coroutine.WaitKind.Nested:
                        if (coroutine._child == null || coroutine._child._done)
                        {
                            Step(coroutine);
                        }
                        break;
                    case Coroutine.WaitKind.Async:
                        if (coroutine._async.isDone)
                        {
                            Step(coroutine);
                        }
                        break;
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (ReferenceEquals(target, null) || target._destroyed)
            {
                return;
            }
            _pendingDestroys.Add(new PendingDestroy { Target = target, Due = delay > 0f ? Time._time + delay : double.NegativeInfinity });
        }

        private static void RunPendingDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<PendingDestroy> due = _pendingDestroys.Where(p => p.Due <= Time._time + TimeEpsilon).ToList();
                if (due.Count == 0)
                {
                    break;
                }
                _pendingDestroys.RemoveAll(p => due.Contains(p));
                foreach (PendingDestroy pending in due)
                {
                    DestroyNow(pending.Target);
                }
            }
            _pendingDestroys.RemoveAll(p => p.Target._destroyed);
        }

        private static void RunPendingLoads()
        {
            LoadRequest[] requests = _loadRequests.ToArray();
            _loadRequests.Clear();
            foreach (LoadRequest request in requests)
            {
                PerformLoad(request);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (ReferenceEquals(target, null) || target._destroyed || target._destroying)
            {
                return;
            }
            if (IsAsset(target))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (target is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed. Destroy the game object instead.");
            }
            else if (target is Component component)
            {
                DestroyComponent(component);
            }
            else
            {
                target._destroyed = true;
            }
        }

        private static bool IsAsset(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component component)
            {
                go = component._gameObject;
            }
            return !ReferenceEquals(go, null) && !go._inScene;
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(root._transform, all);
            foreach (GameObject go in all)
            {
                go._destroying = true;
                foreach (Component component in go._components)
                {
                    component._destroying = true;
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component component in go._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour._enableNotified)
                    {
                        behaviour._enableNotified = false;
                        CallLifeCycle(behaviour, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component component in go._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour._awoken && !behaviour._destroyed)
                    {
                        CallLifeCycle(behaviour, "OnDestroy");
                    }
                }
            }
            foreach (GameObject go in all)
            {
                go._destroyed = true;
                foreach (Component component in go._components)
                {
                    MarkDestroyed(component);
                }
                _gameObjects.Remove(go);
            }
            root._transform.RemoveFromParent();
        }

        private static void DestroyComponent(Component component)
        {
            component._destroying = true;
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour._enableNotified)
                {
                    behaviour._enableNotified = false;
                    CallLifeCycle(behaviour, "OnDisable");
                }
                if (behaviour._awoken && !behaviour._destroyed)
                {
                    CallLifeCycle(behaviour, "OnDestroy");
                }
            }
            MarkDestroyed(component);
            if (!ReferenceEquals(component._gameObject, null))
            {
                component._gameObject._components.Remove(component);
            }
        }

        private static void MarkDestroyed(Component component)
        {
            component._destroyed = true;
            if (component is MonoBehaviour behaviour)
            {
                _behaviours.Remove(behaviour);
                _pendingAwake.Remove(behaviour);
                foreach (InvokeEntry entry in _invokes)
                {
                    if (ReferenceEquals(entry.Owner, behaviour))
                    {
                        entry.Cancelled = true;
                    }
                }
                foreach (Coroutine coroutine in _coroutines)
                {
                    if (ReferenceEquals(coroutine._owner, behaviour))
                    {
                        coroutine._done = true;
                    }
                }
            }
        }

        internal static Object[] FindObjects(Type type, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in _gameObjects)
            {
                if (go._destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                else
                {
                    foreach (Component component in go._components)
                    {
                        if (!component._destroyed && type.IsInstanceOfType(component))
                        {
                            result.Add(component);
                        }
                    }
                }
                if (firstOnly && result.Count > 0)
                {
                    break;
                }
            }
            return result.ToArray();
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in _gameObjects)
                {
                    if (!go._destroyed && go.name == name && go.activeInHierarchy)
                    {
                        return go;
                    }
                }
                return null;
            }
            bool fromRoot = name[0] == '/';
            string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in _gameObjects)
            {
                if (go._destroyed || go.name != parts[0] || (fromRoot && !ReferenceEquals(go._transform._parent, null)))
                {
                    continue;
                }
                Transform found = parts.Length > 1 ? go._transform.Find(parts[1]) : go._transform;
                if (!ReferenceEquals(found, null) && found._gameObject.activeInHierarchy)
                {
                    return found._gameObject;
                }
            }
            return null;
        }

        internal static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag just matches nothing here, unlike Unity, which throws
            // UnityException for a tag missing from the tag manager.
            return _gameObjects.Where(go => !go._destroyed && go.tag == tag && go.activeInHierarchy).ToArray();
        }

        internal static IEnumerable<GameObject> LiveGameObjects
        {
            get { return _gameObjects.Where(go => !go._destroyed); }
        }

        internal static Type FindTypeByName(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type;
                try
                {
                    type = assembly.GetType(name) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == name);
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
                if (type != null && typeof(Component).IsAssignableFrom(type))
                {
                    return type;
                }
            }
            return null;
        }
    }
}
