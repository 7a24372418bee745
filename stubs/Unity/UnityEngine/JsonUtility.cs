// Stand-in for UnityEngine.JsonUtility (Unity engine), handing the work to System.Text.Json under Unity's
// rules: public and [SerializeField] fields of types Unity serializes (no properties, [NonSerialized] and
// dictionaries skipped), enums as numbers,
// objects made without calling a constructor when there is no parameterless one, and no null for a nested
// serializable object, string or list: ToJson writes a default one, FromJson leaves an empty one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {
	public static class JsonUtility {
		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			IncludeFields = true,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
		};

		public static string ToJson(object obj) {
			if (obj == null) return "";
			return JsonSerializer.Serialize(obj, obj.GetType(), options);
		}

		public static T FromJson<T>(string json) {
			if (string.IsNullOrEmpty(json)) return default(T);
			try { return JsonSerializer.Deserialize<T>(json, options); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}

		static bool Serialized(FieldInfo f) {
			return !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Object.UnitySerializable(f.FieldType);
		}

		static void UnityFields(JsonTypeInfo info) {
			if (info.Kind != JsonTypeInfoKind.Object || info.Type.IsPrimitive) return;
			Type type = info.Type;
			info.Properties.Clear();
			var fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) fields.Add(f);
			foreach (var f in fields) {
				FieldInfo field = f;
				var p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
				p.Get = o => field.GetValue(o) ?? Object.EmptyOf(field.FieldType, type);
				p.Set = (o, v) => field.SetValue(o, v);
				info.Properties.Add(p);
			}
			if (!type.IsValueType) info.CreateObject = () => Object.Create(type);
			info.OnDeserialized = o => {
				foreach (var f in fields)
					if (!f.FieldType.IsValueType && f.FieldType != typeof(string) && f.GetValue(o) == null) f.SetValue(o, Object.EmptyOf(f.FieldType, type));
			};
		}
	}
}
