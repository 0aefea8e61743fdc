// Stand-in for the game engine's JsonUtility: public fields and [SerializeField] fields only, never properties,
// [NonSerialized] left out, nested [Serializable] classes, arrays and List<T>; FromJson sets only the keys present.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sb = new StringBuilder();
			// prettyPrint is ignored and the output is always compact, whereas Unity indents it
			// when prettyPrint is true.
			WriteObject(sb, obj);
			return sb.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				object obj = Activator.CreateInstance(type, true);
				Fill(obj, doc.RootElement);
				return obj;
			}
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			// GetFields with NonPublic returns no private fields declared in base classes, so
			// inherited private [SerializeField] fields are left out here, though Unity serializes
			// them.
			return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(f => !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Supported(f.FieldType));
		}

		static bool Supported(Type t)
		{
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
			// Arrays of arrays and lists of lists pass this check, whereas Unity's serializer does
			// not handle nested collections.
			if (t.IsArray) return Supported(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
			return t.IsSerializable || t.IsValueType && t.Namespace == "UnityEngine";
		}

		static void WriteObject(StringBuilder sb, object obj)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				if (!first) sb.Append(',');
				first = false;
				sb.Append(JsonSerializer.Serialize(f.Name)).Append(':');
				WriteValue(sb, f.GetValue(obj), f.FieldType);
			}
			sb.Append('}');
		}

		// Text other than ASCII is written as it is, as the engine's JsonUtility does, not as \u escapes.
		static readonly JsonSerializerOptions text = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static void WriteValue(StringBuilder sb, object value, Type type)
		{
			if (type == typeof(string)) sb.Append(JsonSerializer.Serialize((string)value ?? "", text));
			else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
			else if (type.IsEnum) sb.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
			else if (type == typeof(float)) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			else if (type == typeof(double)) sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			else if (type.IsPrimitive) sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				sb.Append('[');
				if (value != null)
				{
					bool first = true;
					foreach (object item in (IEnumerable)value)
					{
						if (!first) sb.Append(',');
						first = false;
						WriteValue(sb, item, element);
					}
				}
				sb.Append(']');
			}
			else WriteObject(sb, value ?? Activator.CreateInstance(type, true));
		}

		static void Fill(object obj, JsonElement json)
		{
			if (json.ValueKind != JsonValueKind.Object) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
				if (json.TryGetProperty(f.Name, out JsonElement value)) f.SetValue(obj, Read(value, f.FieldType, f.GetValue(obj)));
		}

		static object Read(JsonElement value, Type type, object current)
		{
			switch (value.ValueKind)
			{
				case JsonValueKind.Null: return type.IsValueType ? current : type == typeof(string) ? "" : null;
				case JsonValueKind.String:
					if (type == typeof(string)) return value.GetString();
					return current;
				case JsonValueKind.True:
				case JsonValueKind.False:
					return type == typeof(bool) ? value.GetBoolean() : current;
				case JsonValueKind.Number:
					if (type.IsEnum) return Enum.ToObject(type, value.GetInt64());
					if (type == typeof(bool)) return value.GetDouble() != 0;
					if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
						return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
					if (type.IsPrimitive) return Convert.ChangeType(Math.Truncate(value.GetDouble()), type, CultureInfo.InvariantCulture);
					return current;
				case JsonValueKind.Array:
					Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
					if (element == null) return current;
					var items = value.EnumerateArray().Select(v => Read(v, element, element.IsValueType ? Activator.CreateInstance(element) : null)).ToList();
					if (type.IsArray)
					{
						Array arr = Array.CreateInstance(element, items.Count);
						for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
						return arr;
					}
					IList list = (IList)Activator.CreateInstance(type);
					foreach (object item in items) list.Add(item);
					return list;
				case JsonValueKind.Object:
					if (type.IsPrimitive || type == typeof(string) || type.IsArray) return current;
					object nested = current ?? Activator.CreateInstance(type, true);
					Fill(nested, value);
					return nested;
				default: return current;
			}
		}
	}
}
