// Stand-in for the Unity engine (Object.Instantiate's copy): clones a hierarchy and its components' serialized fields, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class ObjectCopier
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly Engine = typeof(Object).Assembly;

		internal static Object CloneHierarchy(Object original, GameObject src, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			EngineLoop.deferLifecycle++;
			GameObject copy;
			try
			{
				copy = CopyObjects(src, map);
				foreach (var pair in new List<KeyValuePair<object, object>>(map))
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
				copy.name = src.name + "(Clone)";
				var t = copy.transform;
				if (parent != null) t.SetParent(parent, worldPositionStays);
				if (position.HasValue) t.position = position.Value;
				if (rotation.HasValue) t.rotation = rotation.Value;
			}
			finally { EngineLoop.deferLifecycle--; }
			if (EngineLoop.deferLifecycle == 0) EngineLoop.WakeTree(copy);
			return (Object)map[original];
		}

		static GameObject CopyObjects(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
			go.SetActive(src.activeSelf);
			map[src] = go;
			var st = src.transform;
			var t = st is RectTransform ? go.AddComponent<RectTransform>() : go.transform;
			if (st is RectTransform) CopyFields(st, t, map, 0);
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			map[st] = t;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_GameObject = go;
				if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
				go.components.Add(cc);
				map[c] = cc;
				EngineLoop.ComponentAdded(cc);
			}
			foreach (var child in st.m_Children)
			{
				var cg = CopyObjects(child.gameObject, map);
				cg.transform.m_Parent = t;
				t.m_Children.Add(cg.transform);
			}
			return go;
		}

		// Unity's serializer: for the project's types, public or [SerializeField] fields of serializable types;
		// for the engine's own types (this assembly), their whole state.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (var t = src.GetType(); t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					bool engine = t.Assembly == Engine;
					if (!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))) continue;
					object v;
					if (TryCopy(f.GetValue(src), map, depth, engine, out v)) f.SetValue(dst, v);
				}
		}

		// Unity's deserializer leaves no serialized field null except object references: strings become "",
		// arrays and lists empty, serializable classes (UnityEvent too) new instances.
		internal static void FillNulls(object o, int depth)
		{
			for (var t = o.GetType(); t != null && t != typeof(object) && !IsEngineBase(t) && t.Assembly != Engine; t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.GetValue(o) != null) continue;
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType)) continue;
					var ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType) f.SetValue(o, Activator.CreateInstance(ft));
					else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && depth < 7 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						var v = Activator.CreateInstance(ft, true);
						FillNulls(v, depth + 1);
						f.SetValue(o, v);
					}
				}
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
			if (t.Assembly == Engine || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
			var asm = t.Assembly.GetName().Name;
			return t.IsSerializable && !asm.StartsWith("System") && !asm.StartsWith("Microsoft") && asm != "mscorlib" && !asm.StartsWith("Newtonsoft");
		}

		static bool TryCopy(object v, Dictionary<object, object> map, int depth, bool engine, out object result)
		{
			result = v;
			// A null value is copied as null here; Unity's copy holds no null in a serialized
			// string, array, list or serializable class field.
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
			if (v is Object o) { object m; if (map.TryGetValue(o, out m)) result = m; return true; }
			if (v is Delegate || depth > 10) return false;
			var t = v.GetType();
			if (engine && !Serializable(t)) return false;
			if (v is Events.UnityEventBase ev) { result = ev.CopyWith(x => { object m; return map.TryGetValue(x, out m) ? m : x; }); return true; }
			if (v is Array a)
			{
				var arr = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e; if (TryCopy(a.GetValue(i), map, depth + 1, engine, out e)) arr.SetValue(e, i); }
				result = arr;
				return true;
			}
			if (v is IList list && t.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (var item in list) { object e; copy.Add(TryCopy(item, map, depth + 1, engine, out e) ? e : null); }
				result = copy;
				return true;
			}
			if (t.IsValueType && t.Assembly == Engine) return true;
			// The copy keeps the value's runtime type; Unity, without SerializeReference, copies
			// it as the field's declared type, dropping a subclass's extra fields.
			var obj = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
			CopyFields(v, obj, map, depth + 1);
			result = obj;
			return true;
		}
	}
}
