// Stand-in for Unity's serializer rules (which fields are serialized), used by Instantiate and JsonUtility.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>
    /// This stub has no properties, while Unity's attribute has fileName, menuName and order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    internal static class Serialization
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly ConcurrentDictionary<(Type, bool), FieldInfo[]> cache = new ConcurrentDictionary<(Type, bool), FieldInfo[]>();

        // Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type; base fields first.
        // For cloning, the stand-ins (this assembly and Plugins) keep their state in auto-properties, so those backing fields count too.
        // With json, UnityEngine.Object references are left out.
        internal static FieldInfo[] SerializedFields(Type type, bool json) => cache.GetOrAdd((type, json), key =>
        {
            var levels = new List<FieldInfo[]>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(MonoBehaviour)
                && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                levels.Insert(0, t.GetFields(Declared).Where(f => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                    && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)
                        || !json && f.Name.EndsWith(">k__BackingField") && (t.Assembly == engine || t.Assembly.GetName().Name == "Plugins"))
                    && IsSerializable(f.FieldType, json)).ToArray());
            }
            return levels.SelectMany(l => l).ToArray();
        });

        static bool IsSerializable(Type t, bool json)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType(), json);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0], json);
            return IsElement(t, json);
        }

        // Kept as they are when cloned: primitives, enums and this assembly's structs (Vector3, Color...).
        static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == engine;

        static bool IsElement(Type t, bool json) =>
            IsPlain(t) || t == typeof(string)
            || typeof(Object).IsAssignableFrom(t) && !json
            || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System") && t.Namespace != "UnityEngine.Events";

        internal static object New(Type t) => t.IsValueType || t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType(), false))
                if (TryCopy(f.GetValue(src), map, depth, out object v)) f.SetValue(dst, v);
        }

        // Copies a serialized value for a clone: references into the cloned hierarchy are remapped, others kept.
        static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            // A null string, array, list or [Serializable] class stays null in the clone here,
            // while Unity's serializer gives the clone "", an empty collection or a default
            // instance.
            if (value == null || value is string) return true;
            if (value is Object o)
            {
                result = map.TryGetValue(o, out Object m) ? m : o;
                return true;
            }
            Type t = value.GetType();
            if (IsPlain(t)) return true;
            if (depth > 10) return false;
            if (value is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    if (TryCopy(a.GetValue(i), map, depth + 1, out object e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                // Null items stay null here, while Unity fills null elements of a [Serializable]
                // class with default instances.
                foreach (object item in list) nl.Add(TryCopy(item, map, depth + 1, out object e) ? e : null);
                result = nl;
                return true;
            }
            if (!IsElement(t, false)) return false;
            result = New(t);
            CopyFields(value, result, map, depth + 1);
            return true;
        }
    }
}
