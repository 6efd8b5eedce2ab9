// Stand-in for Unity's player loop: component messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy), coroutines, deferred Destroy and Instantiate's deep copy.
// The host drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object target, float at)> PendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of dt seconds of game time.</summary>
        public static void RunFrame(float dt)
        {
            Time.Advance(dt);
            foreach (MonoBehaviour b in Live())
            {
                if (!b.m_started)
                {
                    b.m_started = true;
                    if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
                if (Live(b)) Send(b, "Update");
            }
            foreach (MonoBehaviour b in Live())
                foreach (Coroutine c in b.m_coroutines.ToArray()) if (Live(b)) Step(c);
            foreach (MonoBehaviour b in Live()) Send(b, "LateUpdate");
            foreach (var pending in PendingDestroy.Where(p => p.at <= Time.time).ToArray())
            {
                PendingDestroy.Remove(pending);
                DestroyNow(pending.target);
            }
            Input.EndFrame();
        }

        private static MonoBehaviour[] Live() => Behaviours.Where(Live).ToArray();
        private static bool Live(MonoBehaviour b) => !b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Step(Coroutine c)
        {
            if (c.m_done || Time.time < c.m_resumeAt) return;
            try
            {
                while (c.m_stack.Count > 0)
                {
                    IEnumerator top = c.m_stack.Peek();
                    if (!top.MoveNext()) { c.m_stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { c.m_stack.Push(nested); continue; }
                    // Only nested IEnumerators and WaitForSeconds are understood here: any other
                    // yielded value, such as WaitUntil, WaitForSecondsRealtime or a Coroutine,
                    // just waits one frame, where Unity waits on its condition.
                    if (top.Current is WaitForSeconds wait) c.m_resumeAt = Time.time + wait.m_seconds;
                    return;
                }
            }
            catch (Exception e) { Debug.LogException(e); c.m_stack.Clear(); }
            c.m_done = true;
        }

        private static object Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            try { return method?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static Component Add(GameObject go, Type type, bool sendMessages)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_go = go;
            go.m_components.Add(component);
            if (component is MonoBehaviour b)
            {
                Behaviours.Add(b);
                if (sendMessages && go.activeInHierarchy) Wake(b);
            }
            return component;
        }

        private static void Wake(MonoBehaviour b)
        {
            if (!b.m_awoken) { b.m_awoken = true; Send(b, "Awake"); }
            if (!b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (now && b.gameObject.activeInHierarchy) Wake(b);
                else if (!now && b.enabled && b.m_awoken && ActiveUpTo(b.gameObject, go)) { b.StopAllCoroutines(); Send(b, "OnDisable"); }
            }
        }

        /// <summary>Whether every object from child up to, not including, top is active itself.</summary>
        private static bool ActiveUpTo(GameObject child, GameObject top)
        {
            for (Transform t = child.transform; t != top.transform; t = t.parent)
                if (!t.gameObject.activeSelf) return false;
            return true;
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour is not MonoBehaviour b || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else { b.StopAllCoroutines(); Send(b, "OnDisable"); }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_destroyed) return;
            PendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.Skip(1).ToArray()) DestroyNow(c);
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                go.transform.m_destroyed = true;
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                    if (b.m_awoken) Send(b, "OnDestroy");
                    b.m_coroutines.Clear();
                    Behaviours.Remove(b);
                }
                c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        /// <summary>
        /// Copies a GameObject hierarchy (or a component's GameObject) with every component and its
        /// serialized data. References inside the copied hierarchy point at the copies; plain data
        /// classes are copied deeply, so the clone never shares them with its source.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any other Object, such as a ScriptableObject or a Material, comes back as the same
            // instance here, where Unity's Instantiate returns a copy.
            if (source == null)
                return original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, typeof(Component), map);
            // With no parent the clone takes the source's local position and rotation as its world
            // values here, where Unity keeps the source's world position and rotation.
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
                if (worldPositionStays)
                {
                    root.transform.position = source.transform.position;
                    root.transform.rotation = source.transform.rotation;
                }
            }
            foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(true))
                if (b.gameObject.activeInHierarchy) Wake(b);
            return original is GameObject ? root as T : (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            Transform s = source.transform, t = copy.transform;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            if (s is RectTransform sr && t is RectTransform tr)
            {
                tr.anchorMin = sr.anchorMin; tr.anchorMax = sr.anchorMax; tr.pivot = sr.pivot;
                tr.anchoredPosition = sr.anchoredPosition; tr.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in source.m_components.Skip(1))
                map[c] = Add(copy, c.GetType(), false);
            foreach (Transform child in s.m_children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.m_parent = t;
                t.m_children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Type stopAt, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null && type != stopAt && type != typeof(object); type = type.BaseType)
            {
                if (type == typeof(MonoBehaviour)) continue;
                // Every field without NonSerialized is copied, private ones too, where Unity's
                // clone gets only public and SerializeField fields and leaves the rest at their
                // initial values.
                foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsNotSerialized)
                        field.SetValue(to, Copy(field.GetValue(from), map));
            }
        }

        private static object Copy(object value, Dictionary<object, object> map)
        {
            // Delegates are passed on as they are, so a C# event field keeps the source's handlers
            // in the clone, whereas Unity does not serialize delegates and its clone starts with
            // none.
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate || value is MemberInfo)
                return value;
            if (value is Object unityObject)
                return map.TryGetValue(unityObject, out object mapped) ? mapped : unityObject;
            if (map.TryGetValue(value, out object done))
                return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            // Other core-library types, such as Dictionary or HashSet, are shared with the source
            // here; Unity does not serialize them, so its clone keeps what its own field
            // initializer made.
            if (type.Assembly == typeof(object).Assembly)
                return value;
            object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            map[value] = instance;
            CopyFields(value, instance, typeof(object), map);
            return instance;
        }
    }
}
