// Stand-in for Unity's serializer and JsonUtility: which fields Unity keeps (public or
// [SerializeField], not static, const, readonly or [NonSerialized]; of primitive, string, enum,
// Unity value, [Serializable] or UnityEngine.Object types, or arrays and Lists of those), used by
// Instantiate to copy components and by JsonUtility to write and read JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>Marks a private field for serialization; like Unity's it may be placed on anything, and
	/// counts only on fields.</summary>
	public sealed class SerializeField : Attribute { }

	internal static class Serialization
	{
		public static IEnumerable<FieldInfo> Fields(Type type, Type stopAt)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!IsSerializable(f.FieldType)) continue;
					yield return f;
				}
			}
		}

		public static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.IsValueType);
		}

		static bool IsElement(Type t)
		{
			return !(t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) && IsSerializable(t);
		}

		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

		static bool IsCollection(Type t) { return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)); }

		public static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			Type stop = src is Object ? typeof(Object) : typeof(object);
			foreach (FieldInfo f in Fields(src.GetType(), stop))
			{
				f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map));
			}
		}

		static object CloneValue(object v, Type type, Dictionary<object, object> map)
		{
			// A null field stays null in the copy here, while Unity's serializer gives a null
			// field of a [Serializable] class type a new default instance when it copies an
			// object.
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type t = v.GetType();
			// A struct is copied as one value, so an array or List held inside it stays shared
			// between source and copy; Unity serializes the struct's fields one by one, so the
			// copy gets its own collections.
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsValueType) return v;
			if (IsCollection(t))
			{
				Type el = ElementType(t);
				IList list = (IList)v;
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(el, list.Count);
					for (int i = 0; i < list.Count; i++) a.SetValue(CloneValue(list[i], el, map), i);
					return a;
				}
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list) copy.Add(CloneValue(item, el, map));
				return copy;
			}
			object instance = Create(t);
			CopyFields(v, instance, map);
			return instance;
		}

		public static object Create(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return c != null ? c.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// --- JSON ---

		public static JToken ToToken(object v, Type type)
		{
			if (type.IsEnum) return new JValue(Convert.ToInt64(v));
			if (v == null)
			{
				if (type == typeof(string)) return new JValue(string.Empty);
				if (IsCollection(type)) return new JArray();
				if (typeof(Object).IsAssignableFrom(type)) return new JObject(new JProperty("instanceID", 0));
				return ToToken(Create(type), type);
			}
			if (type.IsPrimitive || type == typeof(string)) return new JValue(v);
			if (v is Object o) return new JObject(new JProperty("instanceID", o.GetInstanceID()));
			if (IsCollection(type))
			{
				Type el = ElementType(type);
				return new JArray(((IList)v).Cast<object>().Select(x => ToToken(x, el)));
			}
			JObject obj = new JObject();
			foreach (FieldInfo f in Fields(type, typeof(object))) obj[f.Name] = ToToken(f.GetValue(v), f.FieldType);
			return obj;
		}

		public static void Fill(object target, JObject json)
		{
			foreach (FieldInfo f in Fields(target.GetType(), target is Object ? typeof(Object) : typeof(object)))
			{
				if (!json.TryGetValue(f.Name, out JToken token)) continue;
				if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				object current = f.GetValue(target);
				f.SetValue(target, FromToken(token, f.FieldType, current));
			}
		}

		static object FromToken(JToken token, Type type, object current)
		{
			if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : (type == typeof(string) ? null : current);
			if (type == typeof(string)) return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
			if (type.IsEnum) return Enum.ToObject(type, (long)token);
			if (type == typeof(bool)) return (bool)token;
			if (type.IsPrimitive) return Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
			if (IsCollection(type))
			{
				Type el = ElementType(type);
				List<object> items = token is JArray arr ? arr.Select(x => FromToken(x, el, null)).ToList() : new List<object>();
				if (type.IsArray)
				{
					Array a = Array.CreateInstance(el, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in items) list.Add(item);
				return list;
			}
			if (!(token is JObject jo)) return current;
			object instance = type.IsValueType ? (current ?? Activator.CreateInstance(type)) : Create(type);
			Fill(instance, jo);
			return instance;
		}
	}

	/// <summary>Unity's JsonUtility: the serializable fields of a [Serializable] object, no properties,
	/// no dictionaries; a missing field keeps the value the constructor gave it.</summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return string.Empty;
			JObject json = new JObject();
			Type stop = obj is Object ? typeof(Object) : typeof(object);
			foreach (FieldInfo f in Serialization.Fields(obj.GetType(), stop)) json[f.Name] = Serialization.ToToken(f.GetValue(obj), f.FieldType);
			return json.ToString(prettyPrint ? Formatting.Indented : Formatting.None);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object target = Serialization.Create(type);
			Serialization.Fill(target, Parse(json));
			return target;
		}

		static JObject Parse(string json)
		{
			JToken token = JToken.Parse(json);
			if (!(token is JObject o)) throw new ArgumentException("JSON must represent an object type.");
			return o;
		}
	}
}
