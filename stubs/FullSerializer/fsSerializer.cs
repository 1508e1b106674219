// Stand-in for FullSerializer (fsSerializer): FullSerializer's member and "$type" rules, handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FullSerializer {
	/// <summary>
	/// Stores public fields, non-public fields and properties marked [SerializeField] or [fsProperty]
	/// (only the marked ones under fsObject(MemberSerialization = OptIn)); [fsIgnore] and [NonSerialized]
	/// are skipped. Enums are written as names. An object whose runtime type differs from the declared
	/// type (field, list item, dictionary value, root) gets "$type": its full type name, e.g.
	/// {"$type":"Zalvivo.Data.CableDefinition", ...}; it may stand anywhere in the object when read.
	/// Unity value types are objects of their public fields ({"x":..,"y":..,"z":..}); an AnimationCurve is
	/// its keys: {"keys":[{"time":..,"value":..,"inTangent":..,"outTangent":..}]}.
	/// </summary>
	public class fsSerializer {
		private static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings {
			ContractResolver = new MemberRules(),
			SerializationBinder = new FullNameBinder(),
			TypeNameHandling = TypeNameHandling.Auto,
			MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			DateParseHandling = DateParseHandling.None,
			Converters = { new StringEnumConverter() }
		});

		public fsResult TrySerialize<T>(T instance, out fsData data) {
			return TrySerialize(typeof(T), instance, out data);
		}

		private fsResult TrySerialize(Type storageType, object instance, out fsData data) {
			data = null;
			try {
				using (var writer = new JTokenWriter()) {
					json.Serialize(writer, instance, storageType);
					data = new fsData(writer.Token);
				}
				return fsResult.Success;
			}
			catch (Exception e) {
				return fsResult.Fail("Serializing " + storageType.FullName + " failed: " + e.Message);
			}
		}

		/// <summary>Replaces instance with a new object read from data; on failure instance is left as it was.</summary>
		public fsResult TryDeserialize<T>(fsData data, ref T instance) {
			object result = instance;
			var r = TryDeserialize(data, typeof(T), ref result);
			if (r.Succeeded) instance = (T)result;
			return r;
		}

		private fsResult TryDeserialize(fsData data, Type storageType, ref object result) {
			try {
				using (var reader = new JTokenReader(data.token)) {
					result = json.Deserialize(reader, storageType);
				}
				return fsResult.Success;
			}
			catch (Exception e) {
				return fsResult.Fail("Deserializing " + storageType.FullName + " failed: " + e.Message);
			}
		}

		private class MemberRules : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type type) {
				var attr = type.GetCustomAttribute<fsObjectAttribute>(true);
				bool optIn = attr != null && attr.MemberSerialization == fsMemberSerialization.OptIn;
				var levels = new List<List<MemberInfo>>();
				var names = new HashSet<string>();
				// Walks from the runtime type down to its bases; a derived member hides a base one of the same name.
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					var level = new List<MemberInfo>();
					foreach (var m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (IsStored(m, optIn) && names.Add(m.Name)) level.Add(m);
					}
					levels.Insert(0, level);
				}
				var members = new List<MemberInfo>();
				foreach (var level in levels) members.AddRange(level);
				return members;
			}

			private static bool IsStored(MemberInfo m, bool optIn) {
				if (m.IsDefined(typeof(fsIgnoreAttribute), true) || m.IsDefined(typeof(NonSerializedAttribute), true)) return false;
				bool marked = m.IsDefined(typeof(SerializeField), true) || m.IsDefined(typeof(fsPropertyAttribute), true);
				var field = m as FieldInfo;
				if (field != null) return !typeof(Delegate).IsAssignableFrom(field.FieldType) && (marked || (!optIn && field.IsPublic));
				var property = m as PropertyInfo;
				return property != null && marked && property.GetIndexParameters().Length == 0;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				var p = base.CreateProperty(member, memberSerialization);
				var property = member as PropertyInfo;
				// A write-only property is read from data but never written; a get-only one the other way round.
				p.Readable = property == null || property.GetGetMethod(true) != null;
				p.Writable = property == null || property.GetSetMethod(true) != null;
				return p;
			}
		}

		private class FullNameBinder : ISerializationBinder {
			private readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

			public void BindToName(Type serializedType, out string assemblyName, out string typeName) {
				assemblyName = null;
				typeName = serializedType.FullName;
			}

			public Type BindToType(string assemblyName, string typeName) {
				Type type;
				lock (types) {
					if (types.TryGetValue(typeName, out type)) return type;
					foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
						type = assembly.GetType(typeName);
						if (type != null) break;
					}
					if (type == null) throw new JsonSerializationException("Unknown $type " + typeName);
					types[typeName] = type;
					return type;
				}
			}
		}
	}
}
