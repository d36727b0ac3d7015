// Stand-in for the Unity engine (UnityEngine): not Unity's code; only what this project calls.
// Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Application, Debug.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { return this is Component c && !(c.m_GameObject is null) ? c.m_GameObject.m_Name : m_Name; }
            set
            {
                if (this is Component c && !(c.m_GameObject is null))
                {
                    c.m_GameObject.m_Name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        static bool IsNull(Object o)
        {
            return o is null || o.m_Destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other is null && m_Destroyed;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    bool active = go.activeInHierarchy;
                    Transform p = go.transform.parent;
                    if (!(p is null))
                    {
                        p.m_Children.Remove(go.transform);
                        go.transform.m_Parent = null;
                    }
                    DestroyHierarchy(go, active);
                    break;
                case Transform:
                    Debug.LogError("Can't destroy Transform component; destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, !(c.m_GameObject is null) && c.m_GameObject.activeInHierarchy);
                    break;
                case ScriptableObject so:
                    Messages.Invoke(so, "OnDisable", null);
                    Messages.Invoke(so, "OnDestroy", null);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyHierarchy(GameObject go, bool active)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c, active);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DestroyHierarchy(child.gameObject, active && child.gameObject.activeSelf);
            }
            go.transform.m_Children.Clear();
            go.transform.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb && mb.m_Awoken)
            {
                if (active && mb.enabled)
                {
                    Messages.Invoke(mb, "OnDisable", null);
                }
                Messages.Invoke(mb, "OnDestroy", null);
            }
            c.OnRemoved();
            if (!(c.m_GameObject is null))
            {
                c.m_GameObject.m_Components.Remove(c);
            }
            c.m_Destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            switch (original)
            {
                case GameObject go:
                    return (T)Cloning.CloneHierarchy(go)[go];
                default:
                    // Any other kind of Object throws here, while Unity also clones a component
                    // (together with its GameObject) and a ScriptableObject.
                    throw new NotSupportedException("Instantiate of " + original.GetType().Name + " is not part of this stand-in.");
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        readonly Transform m_Transform;
        internal bool m_ActiveSelf = true;
        int m_Layer;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Destroyed)
                {
                    return false;
                }
                Transform p = m_Transform.m_Parent;
                return p is null || p.m_GameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy)
            {
                Lifecycle.Propagate(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType.Name);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) is null)
                    {
                        AddComponent(t);
                    }
                }
            }
            // A type marked DisallowMultipleComponent is still added when one is already present,
            // where Unity logs an error and returns null.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Serialization.Fill(c, 0);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                Lifecycle.Wake(mb);
            }
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            c.OnAttached();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        // Inactive objects and their children are left out, as Unity does by default.
        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Collect(child.m_GameObject, list);
            }
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, false);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, true);
        }

        /// <summary>
        /// Each live MonoBehaviour is called even when the GameObject is inactive, and nothing is
        /// logged when no component has the method; Unity sends no messages to inactive objects and
        /// by default logs an error when there is no receiver.
        /// </summary>
        void SendMessage(string methodName, object value, bool hasValue)
        {
            foreach (Component c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Messages.Invoke(mb, methodName, hasValue ? new[] { value } : null);
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject is null ? null : m_GameObject.transform; } }

        internal virtual void OnAttached()
        {
        }

        internal virtual void OnRemoved()
        {
        }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.m_Awoken && !(m_GameObject is null) && m_GameObject.activeInHierarchy)
                {
                    Messages.Invoke(mb, value ? "OnEnable" : "OnDisable", null);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && !(m_GameObject is null) && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // The parameterless constructor, private too; a type without one is made without a
        // constructor. Then the serializer fill, Awake and OnEnable.
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Serialization.New(type);
            Serialization.Fill(so, 0);
            Messages.Invoke(so, "Awake", null);
            Messages.Invoke(so, "OnEnable", null);
            return so;
        }
    }

    public static class Application
    {
        // False until the host (example or test) sets play mode.
        public static bool isPlaying { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes the line to standard error with an "Error: " prefix, where Unity writes to its
        /// Console and log with a stack trace.
        /// </summary>
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    // Awake / OnEnable / OnDisable as Unity calls them when objects appear or change activity.
    static class Lifecycle
    {
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Invoke(mb, "Awake", null);
            }
            if (mb.enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                Messages.Invoke(mb, "OnEnable", null);
            }
        }

        // Called on a GameObject whose activeInHierarchy just changed, and down its active children.
        internal static void Propagate(GameObject go, bool nowActive)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (nowActive)
                    {
                        Wake(mb);
                    }
                    else if (mb.m_Awoken && mb.enabled)
                    {
                        Messages.Invoke(mb, "OnDisable", null);
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    Propagate(child.m_GameObject, nowActive);
                }
            }
        }
    }

    // Calls a named method of any access, declared on the object's type or inherited (the most
    // derived declaration, so an override runs once).
    static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        internal static bool Invoke(object target, string name, object[] args)
        {
            int argCount = args == null ? 0 : args.Length;
            Type type = target.GetType();
            MethodInfo method;
            if (!s_Cache.TryGetValue((type, name, argCount), out method))
            {
                method = Find(type, name, argCount);
                if (method == null && argCount == 1)
                {
                    method = Find(type, name, 0);
                }
                s_Cache[(type, name, argCount)] = method;
            }
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        static MethodInfo Find(Type type, string name, int argCount)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }

    // What Unity's serializer does that the code can see: which fields it keeps, filling null
    // serializable fields, and copying fields when cloning.
    static class Serialization
    {
        /// <summary>
        /// Nesting deeper than this is left unfilled or uncopied, while Unity's serializer allows
        /// nesting up to a depth of 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly object s_Skip = new object();
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        internal static object New(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            return IsSerializableCustom(t);
        }

        // A [Serializable] class or struct of the project's or the engine's (not System's).
        static bool IsSerializableCustom(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsFillable(Type t)
        {
            return !t.IsValueType && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !IsList(t) && IsSerializableCustom(t);
        }

        // Public or [SerializeField], not [NonSerialized], not static, const or readonly, of a type Unity keeps.
        internal static FieldInfo[] GetFields(Type type)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(type, out result))
            {
                return result;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            s_Fields[type] = result;
            return result;
        }

        // Null serializable-class fields get an instance, null lists and arrays an empty one.
        internal static void Fill(object target, int depth)
        {
            foreach (FieldInfo f in GetFields(target.GetType()))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (ft.IsArray)
                {
                    if (value == null)
                    {
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                }
                else if (IsList(ft))
                {
                    if (value == null)
                    {
                        f.SetValue(target, Activator.CreateInstance(ft));
                    }
                }
                else if (IsFillable(ft) && depth < MaxDepth)
                {
                    if (value == null)
                    {
                        value = New(ft);
                        f.SetValue(target, value);
                    }
                    Fill(value, depth + 1);
                }
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in GetFields(source.GetType()))
            {
                object value = CopyValue(f.GetValue(source), map, depth + 1);
                if (value != s_Skip)
                {
                    f.SetValue(target, value);
                }
            }
        }

        // Serializable class instances, lists and arrays are copied deep; engine objects stay
        // references, remapped when they point into the cloned hierarchy.
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object uo)
            {
                Object mapped;
                return map != null && map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            if (depth > MaxDepth)
            {
                return s_Skip;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(item == s_Skip ? null : item, i);
                }
                return copy;
            }
            if (IsList(t))
            {
                System.Collections.IList list = (System.Collections.IList)value;
                System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    object c = CopyValue(item, map, depth + 1);
                    copy.Add(c == s_Skip ? null : c);
                }
                return copy;
            }
            if (value is Events.UnityEventBase)
            {
                // Listeners added from code are not serialized.
                return New(t);
            }
            // A boxed struct is already a copy; its serialized fields are then copied again.
            object result = t.IsValueType ? value : New(t);
            CopyFields(value, result, map, depth);
            return result;
        }
    }

    static class Cloning
    {
        // Clones a GameObject with its children and returns the map from each original object
        // (GameObjects and components) to its clone.
        internal static Dictionary<Object, Object> CloneHierarchy(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> order = new List<GameObject>();
            GameObject root = Skeleton(original, map, order);
            root.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serialization.CopyFields(c, pair.Value, map, 0);
                }
            }
            foreach (GameObject go in order)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && !mb.m_Awoken && go.activeInHierarchy)
                    {
                        Lifecycle.Wake(mb);
                    }
                }
            }
            return map;
        }

        static GameObject Skeleton(GameObject original, Dictionary<Object, Object> map, List<GameObject> order)
        {
            GameObject clone = new GameObject(original.name);
            clone.m_ActiveSelf = original.activeSelf;
            clone.layer = original.layer;
            Transform ot = original.transform, ct = clone.transform;
            ct.localPosition = ot.localPosition;
            ct.localRotation = ot.localRotation;
            ct.localScale = ot.localScale;
            map[original] = clone;
            map[ot] = ct;
            order.Add(clone);
            foreach (Component c in original.m_Components)
            {
                if (!(c is Transform))
                {
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    clone.Attach(cc);
                    map[c] = cc;
                }
            }
            foreach (Transform child in ot.m_Children)
            {
                GameObject cc = Skeleton(child.gameObject, map, order);
                cc.transform.m_Parent = ct;
                ct.m_Children.Add(cc.transform);
            }
            return clone;
        }
    }
}
