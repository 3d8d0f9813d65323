/*
 * Stands in for Unity's core API (UnityEngine): objects and their null-after-destroy, game objects,
 * components, transforms, the message lifecycle, coroutines, Time, Random, Debug, Application,
 * Resources and QualitySettings. Not Unity's code: written from the scripts' calls and Unity's public
 * documentation. The frame loop and the world it runs live in the internal class World.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        internal readonly int InstanceId = ++s_nextId;
        internal bool Destroyed;
        private string _name = "";

        public Object()
        {
            World.Register(this);
        }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed;
            bool bNull = b is null || b.Destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && this == null;

        public override int GetHashCode() => InstanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)World.Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)World.Clone(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)World.Clone(original, null, true, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)World.Clone(original, parent, true, (position, rotation));
        }

        public static void Destroy(Object obj)
        {
            World.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            World.DestroyNow(obj);
        }

        public static T FindObjectOfType<T>() where T : Object => FindAnyObjectByType<T>();

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return World.Live().OfType<T>().FirstOrDefault(o => o is Component c ? c.gameObject.InScene && c.gameObject.activeInHierarchy
                : o is GameObject g ? g.InScene && g.activeInHierarchy : false);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        internal SceneData Scene;
        private bool _activeSelf = true;
        private readonly Transform _transform;

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Scene = World.SceneForNewObject();
            _transform = new Transform();
            _transform.Attach(this);
        }

        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => Scene != null && !Destroyed;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            World.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            return World.AddComponent(this, type, true);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            if (TryGetComponent(out T own))
            {
                return own;
            }
            foreach (Transform child in _transform)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.TryGetComponent(out T found))
                {
                    return found;
                }
            }
            return default;
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (var behaviour in Components.OfType<MonoBehaviour>().ToArray())
            {
                received |= World.SendMessage(behaviour, methodName, value);
            }
            if (!received)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
            owner.Components.Add(this);
        }

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool _enabled = true;
        internal bool Awoken;
        internal bool EnableSent;
        internal bool Started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                World.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => EnableSent;

        /// <summary>
        /// What a built-in component does each frame (walking, laying out), after the scripts' coroutines.
        /// </summary>
        internal virtual void EngineFrame()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy || !gameObject.InScene)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return World.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Done = true;
            }
        }

        public void StopAllCoroutines()
        {
            World.StopCoroutines(this);
        }
    }

    public class ScriptableObject : Object
    {
        internal bool Awoken;
        internal bool EnableSent;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillEmpty(asset);
            World.RefreshAsset(asset);
            return asset;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> _children = new();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.localToWorldMatrix.MultiplyPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                _localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            World.RefreshTree(gameObject);
        }

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        internal void DetachFromParent()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal bool Done;
        internal int WaitFrame;
        internal double ResumeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public static class Time
    {
        internal static double Now;
        internal static float FrameDelta;
        internal static bool InFixedStep;

        public static float time => (float)Now;
        public static float deltaTime => InFixedStep ? fixedDeltaTime : FrameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        /// <summary>The maximum is excluded, as Unity's integer Range does.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive >= maxExclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);
        }

        /// <summary>Both ends are included, as Unity's float Range does.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = s_random.Next(0, (1 << 24) + 1) / (float)(1 << 24);
            return minInclusive + (maxInclusive - minInclusive) * t;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.RaiseLog(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// Listeners always get an empty stack trace here. Unity passes the stack trace of the
        /// logging call.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        internal static void ClearListeners()
        {
            logMessageReceived = null;
            quitting = null;
        }

        /// <summary>No browser here: prints the URL it would open.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine($"OpenURL: {url}");
        }

        /// <summary>
        /// This only raises the quitting event and then returns, so the program keeps running. In a
        /// Unity player, Quit ends the application.
        /// </summary>
        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => World.Live().OfType<T>().ToArray();
    }

    public static class QualitySettings
    {
        /// <summary>
        /// The six level names and the starting level are fixed in this stub. In Unity, both come
        /// from the project's quality settings.
        /// </summary>
        private const int c_defaultLevel = 5;
        private static int s_level = c_defaultLevel;

        private static readonly string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        /// <summary>A new copy each time, as Unity's is.</summary>
        public static string[] names => (string[])s_names.Clone();

        public static int GetQualityLevel() => s_level;

        /// <summary>
        /// applyExpensiveChanges is ignored and only the stored level changes. In Unity, changing
        /// the level also applies that level's rendering settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_level = Mathf.Clamp(index, 0, names.Length - 1);
        }

        internal static void Reset() => s_level = c_defaultLevel;
    }

    /// <summary>
    /// Unity's serializer as far as the scripts need it: which fields are serialized, their empty
    /// values, and the deep copy that Instantiate makes.
    /// </summary>
    internal static class Serialization
    {
        private const int c_maxDepth = 10;

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.Attributes.HasFlag(FieldAttributes.NotSerialized) && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && IsSerializable(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        internal static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void FillEmpty(object target, int depth = 0)
        {
            if (depth > c_maxDepth)
            {
                return;
            }
            foreach (var field in SerializedFields(target.GetType()))
            {
                object value = field.GetValue(target);
                Type type = field.FieldType;
                if (value == null)
                {
                    value = EmptyValue(type, depth);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
                else if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                {
                    FillEmpty(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        private static object EmptyValue(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            object value = Activator.CreateInstance(type, true);
            FillEmpty(value, depth + 1);
            return value;
        }

        /// <summary>
        /// Copies a serialized value; references to objects inside the copied hierarchy point at
        /// their copies.
        /// </summary>
        internal static object Copy(object value, IDictionary<Object, Object> map, int depth = 0)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var copy) ? copy : obj;
                case string:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Copy(array.GetValue(i), map, depth), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Copy(item, map, depth));
                    }
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > c_maxDepth)
            {
                return value;
            }
            object result = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        internal static void CopyFields(object source, object target, IDictionary<Object, Object> map, int depth = 0)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, Copy(field.GetValue(source), map, depth));
            }
        }
    }
}
