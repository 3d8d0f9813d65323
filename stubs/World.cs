/*
 * Stands in for Unity's player loop, not Unity's code: the one world of live objects, the message
 * lifecycle (Awake, OnEnable, Start, FixedUpdate, Update, OnDisable, OnDestroy), coroutines, the
 * end-of-frame Destroy, and Instantiate's copy of a hierarchy. Hosts reach it through Host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal string Name;
    }

    internal static class World
    {
        private const double c_timeTolerance = 1e-5;

        private static readonly List<Object> s_objects = new();
        private static readonly List<Coroutine> s_coroutines = new();
        private static readonly List<Object> s_destroyQueue = new();
        private static readonly List<(GameObject, Type)> s_adding = new();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new();
        private static double s_fixedTime;

        /// <summary>While above zero, Awake and OnEnable wait: the scene or asset is still being loaded.</summary>
        internal static int LoadDepth;
        /// <summary>While above zero, new game objects are prefab assets and belong to no scene.</summary>
        internal static int PrefabDepth;
        internal static SceneData ActiveScene = new() { Name = "Scene" };

        internal static void Register(Object obj) => s_objects.Add(obj);

        internal static Object[] Live() => s_objects.Where(o => !o.Destroyed).ToArray();

        internal static SceneData SceneForNewObject() => PrefabDepth > 0 ? null : ActiveScene;

        #region Lifecycle
        internal static Component AddComponent(GameObject go, Type type, bool addRequired)
        {
            s_adding.Add((go, type));
            try
            {
                if (addRequired)
                {
                    foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                    {
                        // Only the attribute's first type is added here; Unity's RequireComponent
                        // can name up to three types and adds each one that is missing.
                        Type requiredType = required.m_Type0;
                        // A type being added further up the chain counts as present, so two
                        // components that require each other do not loop.
                        if (go.GetComponent(requiredType) == null && !s_adding.Any(a => a.Item1 == go && requiredType.IsAssignableFrom(a.Item2)))
                        {
                            AddComponent(go, requiredType, true);
                        }
                    }
                }
                var component = (Component)Activator.CreateInstance(type, true);
                component.Attach(go);
                if (component is MonoBehaviour)
                {
                    Serialization.FillEmpty(component);
                }
                if (component is Behaviour behaviour)
                {
                    Refresh(behaviour);
                }
                return component;
            }
            finally
            {
                s_adding.Remove((go, type));
            }
        }

        /// <summary>
        /// Brings a behaviour's messages in line with its state: Awake the first time its object is
        /// active in a scene, then OnEnable; OnDisable when it stops being active and enabled.
        /// </summary>
        internal static void Refresh(Behaviour behaviour)
        {
            if (LoadDepth > 0 || behaviour.Destroyed)
            {
                return;
            }
            GameObject go = behaviour.gameObject;
            if (go.InScene && go.activeInHierarchy && !behaviour.Awoken)
            {
                behaviour.Awoken = true;
                Message(behaviour, "Awake");
            }
            bool live = !behaviour.Destroyed && go.InScene && go.activeInHierarchy;
            bool enable = live && behaviour._enabled;
            if (enable && !behaviour.EnableSent)
            {
                behaviour.EnableSent = true;
                Message(behaviour, "OnEnable");
            }
            else if (!enable && behaviour.EnableSent)
            {
                behaviour.EnableSent = false;
                Message(behaviour, "OnDisable");
            }
            if (!live && behaviour is MonoBehaviour mono)
            {
                StopCoroutines(mono);
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            foreach (var go in Tree(root))
            {
                foreach (var behaviour in go.Components.OfType<Behaviour>().ToArray())
                {
                    Refresh(behaviour);
                }
            }
        }

        internal static void RefreshAsset(ScriptableObject asset)
        {
            if (LoadDepth > 0 || asset.Destroyed)
            {
                return;
            }
            if (!asset.Awoken)
            {
                asset.Awoken = true;
                Message(asset, "Awake");
            }
            if (!asset.EnableSent && !asset.Destroyed)
            {
                asset.EnableSent = true;
                Message(asset, "OnEnable");
            }
        }

        /// <summary>Ends a load: every object that waited gets its Awake and OnEnable, in creation order.</summary>
        internal static void Flush()
        {
            foreach (var obj in Live())
            {
                if (obj is Behaviour behaviour)
                {
                    Refresh(behaviour);
                }
                else if (obj is ScriptableObject asset)
                {
                    RefreshAsset(asset);
                }
            }
        }

        private static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform)
            {
                foreach (var go in Tree(child.gameObject))
                {
                    yield return go;
                }
            }
        }

        internal static bool Message(Object target, string name, object argument = null, bool hasArgument = false)
        {
            MethodInfo method = FindMessage(target.GetType(), name, hasArgument ? 1 : 0);
            if (method == null && hasArgument)
            {
                method = FindMessage(target.GetType(), name, 0);
            }
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a message is logged and the frame goes on.
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static bool SendMessage(MonoBehaviour target, string name, object argument) => Message(target, name, argument, argument != null);

        /// <summary>Messages are found by name whatever their access, in the script's own classes.</summary>
        private static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            if (s_messages.TryGetValue((type, name, parameterCount), out var cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            }
            s_messages[(type, name, parameterCount)] = found;
            return found;
        }
        #endregion

        #region Destruction
        internal static void QueueDestroy(Object obj)
        {
            if (obj is not null && !obj.Destroyed && !s_destroyQueue.Contains(obj))
            {
                s_destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject root:
                    var tree = Tree(root).ToList();
                    foreach (var retired in tree.SelectMany(go => go.Components).OfType<Behaviour>().ToList())
                    {
                        Retire(retired);
                    }
                    foreach (var go in tree)
                    {
                        foreach (var component in go.Components.ToList())
                        {
                            if (component is Behaviour { Awoken: true } awoken)
                            {
                                Message(awoken, "OnDestroy");
                            }
                            component.Destroyed = true;
                        }
                        go.Destroyed = true;
                    }
                    root.transform.DetachFromParent();
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component component:
                    if (component is Behaviour behaviour)
                    {
                        Retire(behaviour);
                        if (behaviour.Awoken)
                        {
                            Message(behaviour, "OnDestroy");
                        }
                    }
                    component.Destroyed = true;
                    component.gameObject.Components.Remove(component);
                    break;
                case ScriptableObject asset:
                    if (asset.EnableSent)
                    {
                        asset.EnableSent = false;
                        Message(asset, "OnDisable");
                    }
                    if (asset.Awoken)
                    {
                        Message(asset, "OnDestroy");
                    }
                    asset.Destroyed = true;
                    break;
                default:
                    obj.Destroyed = true;
                    break;
            }
        }

        private static void Retire(Behaviour behaviour)
        {
            if (behaviour.EnableSent)
            {
                behaviour.EnableSent = false;
                Message(behaviour, "OnDisable");
            }
            if (behaviour is MonoBehaviour mono)
            {
                StopCoroutines(mono);
            }
        }

        /// <summary>Destroys everything, as Destroy does it, and starts time and the scene anew.</summary>
        internal static void Reset()
        {
            LoadDepth = 0;
            PrefabDepth = 0;
            foreach (var go in s_objects.OfType<GameObject>().Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }
            foreach (var obj in s_objects.ToList())
            {
                DestroyNow(obj);
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            Time.Now = 0;
            Time.FrameDelta = 0;
            Time.frameCount = 0;
            Time.fixedDeltaTime = 0.02f;
            s_fixedTime = 0;
            ActiveScene = new SceneData { Name = "Scene" };
            UnityEngine.SceneManagement.SceneManager.Reset();
            Input.Reset();
            QualitySettings.Reset();
            Application.ClearListeners();
        }
        #endregion

        #region Instantiate
        internal static Object Clone(Object original, Transform parent, bool hasPose, (Vector3 position, Quaternion rotation)? pose)
        {
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject asset)
            {
                var assetCopy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                Serialization.CopyFields(asset, assetCopy, map);
                assetCopy.name = asset.name + "(Clone)";
                RefreshAsset(assetCopy);
                return assetCopy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            SceneData scene = PrefabDepth > 0 ? null : parent != null && parent.gameObject.Scene != null ? parent.gameObject.Scene : ActiveScene;
            LoadDepth++;
            try
            {
                GameObject root = CloneTree(source, map, scene, null);
                foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform).ToList())
                {
                    Serialization.CopyFields(pair.Key, pair.Value, map);
                }
                root.name = source.name + "(Clone)";
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                else if (!hasPose)
                {
                    root.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
                }
                if (hasPose)
                {
                    root.transform.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
                }
            }
            finally
            {
                LoadDepth--;
            }
            if (LoadDepth == 0)
            {
                Flush();
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, SceneData scene, Transform parent)
        {
            var copy = new GameObject(source.name) { layer = source.layer, Scene = scene };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.Components.Where(c => c is not Transform && !c.Destroyed).ToList())
            {
                map[component] = AddComponent(copy, component.GetType(), false);
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map, scene, copy.transform);
            }
            return copy;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner, Routine = routine };
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in s_coroutines.Where(c => c.Owner == (object)owner))
            {
                coroutine.Done = true;
            }
        }

        private static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                coroutine.Done = true;
                return;
            }
            // null (and anything else) resumes next frame; WaitForSeconds once that much game time has passed.
            coroutine.WaitFrame = Time.frameCount;
            // Unity waits until a yielded Coroutine or nested IEnumerator finishes or an
            // AsyncOperation is done, and runs WaitForFixedUpdate and WaitForEndOfFrame at those
            // points of the frame; in this stub each of them resumes on the next frame.
            coroutine.ResumeTime = coroutine.Routine.Current is WaitForSeconds wait ? Time.Now + wait.Seconds : double.NegativeInfinity;
        }
        #endregion

        #region Frames
        internal static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.FrameDelta = deltaTime;
            Time.Now += deltaTime;
            Input.BeginFrame();

            UnityEngine.SceneManagement.SceneManager.EngineFrame();
            foreach (var builtIn in Live().OfType<Behaviour>().Where(b => b is not MonoBehaviour || b.GetType().Assembly == typeof(Object).Assembly))
            {
                if (builtIn.EnableSent)
                {
                    builtIn.EngineFrame();
                }
            }

            foreach (var behaviour in Scripts())
            {
                if (behaviour.EnableSent && !behaviour.Started)
                {
                    behaviour.Started = true;
                    Message(behaviour, "Start");
                }
            }

            // No limit is put on the catch-up: with fixedDeltaTime 0.02, a frame of 1 second from
            // a fixed time of 0 runs FixedUpdate 50 times, while Unity's maximumDeltaTime caps the
            // fixed steps a frame can take.
            while (s_fixedTime + Time.fixedDeltaTime <= Time.Now + c_timeTolerance)
            {
                s_fixedTime += Time.fixedDeltaTime;
                Time.InFixedStep = true;
                try
                {
                    foreach (var behaviour in Scripts().Where(b => b.Started))
                    {
                        if (behaviour.EnableSent)
                        {
                            Message(behaviour, "FixedUpdate");
                        }
                    }
                }
                finally
                {
                    Time.InFixedStep = false;
                }
            }

            // LateUpdate is never sent in this stub; Unity calls it on every enabled script after
            // all Update calls of the frame.
            foreach (var behaviour in Scripts().Where(b => b.Started))
            {
                if (behaviour.EnableSent)
                {
                    Message(behaviour, "Update");
                }
            }

            foreach (var coroutine in s_coroutines.ToList())
            {
                if (!coroutine.Done && Time.frameCount > coroutine.WaitFrame && Time.Now + c_timeTolerance >= coroutine.ResumeTime)
                {
                    Step(coroutine);
                }
            }
            s_coroutines.RemoveAll(c => c.Done);

            foreach (var obj in s_destroyQueue.ToList())
            {
                DestroyNow(obj);
            }
            s_destroyQueue.Clear();
            s_objects.RemoveAll(o => o.Destroyed);
            Input.EndFrame();
        }

        private static IEnumerable<MonoBehaviour> Scripts() => Live().OfType<MonoBehaviour>();
        #endregion
    }
}
