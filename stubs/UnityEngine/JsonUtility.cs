// Stand-in for the Unity engine (UnityEngine.JsonUtility): Unity's rules on Newtonsoft.Json — public and [SerializeField] fields of serializable types (all fields of the engine's value types), base fields first, no properties, no nulls written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new UnityContractResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			MissingMemberHandling = MissingMemberHandling.Ignore
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		/// <summary>
		/// Any type Newtonsoft.Json can build is accepted here; Unity throws ArgumentException when
		/// the JSON is a top-level array and when the type derives from MonoBehaviour or
		/// ScriptableObject.
		/// </summary>
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try {
				return JsonConvert.DeserializeObject(json, type, settings);
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		// Sets the fields named in json on an existing object (how components and ScriptableObjects are filled).
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			try {
				JsonConvert.PopulateObject(json, objectToOverwrite, settings);
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		class UnityContractResolver : DefaultContractResolver
		{
			static readonly Assembly engine = typeof(JsonUtility).Assembly;

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
				return contract;
			}

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
				List<JsonProperty> props = new List<JsonProperty>();
				foreach (Type t in chain) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken)) {
						if (!Included(f, t.Assembly == engine && !typeof(Object).IsAssignableFrom(t))) continue;
						JsonProperty p = CreateProperty(f, memberSerialization);
						p.Readable = true;
						p.Writable = true;
						p.ValueProvider = new NoNullValueProvider(p.ValueProvider, f.FieldType);
						props.Add(p);
					}
				}
				return props;
			}

			static bool Included(FieldInfo f, bool engineValueType)
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
				if (!engineValueType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
				return IsSerializable(f.FieldType, true);
			}

			static bool IsSerializable(Type t, bool allowCollection)
			{
				if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
				if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
				if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
				return t.IsDefined(typeof(SerializableAttribute), false) && t != typeof(decimal) && t.Namespace != "System";
			}
		}

		// Unity writes no nulls: a null string is written as "", a null array or list as [].
		class NoNullValueProvider : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Type type;

			public NoNullValueProvider(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }

			public void SetValue(object target, object value) { inner.SetValue(target, value); }

			public object GetValue(object target)
			{
				object v = inner.GetValue(target);
				if (v != null) return v;
				if (type == typeof(string)) return "";
				if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
				return null;
			}
		}
	}
}
