// Stand-in for the engine's serializer defaults: a script's serialized fields are never null once it exists.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		// what the engine's serializer leaves in a new script: "" for strings, empty arrays and lists,
		// constructed [Serializable] classes and curves, where the class itself left null
		internal static void fillDefaults(object o, int depth)
		{
			if (o == null || depth > 6) return;
			for (Type t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (f.GetValue(o) != null) continue;
					object v = defaultFor(f.FieldType, depth);
					if (v != null) f.SetValue(o, v);
				}
			}
		}

		static object defaultFor(Type ft, int depth)
		{
			if (ft == typeof(string)) return "";
			if (ft == typeof(AnimationCurve)) return new AnimationCurve();
			if (ft.IsArray && ft.GetArrayRank() == 1) return Array.CreateInstance(ft.GetElementType(), 0);
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(ft);
			if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetCustomAttribute<SerializableAttribute>() != null && !ft.IsAbstract && !ft.IsGenericTypeDefinition)
			{
				object v = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(ft, true) : RuntimeHelpers.GetUninitializedObject(ft);
				fillDefaults(v, depth + 1);
				return v;
			}
			return null;
		}
	}
}
