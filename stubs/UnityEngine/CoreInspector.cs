// Stand-in for the game engine's serialization of inspector values (UnityEngine): a component made by a scene
// or prefab builder takes its serialized fields from Resources/<TypeName>.json, then each serialized field still
// null is filled as a scene would; Instantiate copies serialized fields with references into the clone remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	internal static class Inspector {
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, string> data = new Dictionary<Type, string>();
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };

		static bool IsEngine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }
		static bool IsSerialized(FieldInfo f) {
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}
		/// <summary>Serialized fields of a game type; all own fields of an engine type but the object's bookkeeping.</summary>
		internal static IEnumerable<FieldInfo> Fields(Type type) {
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
					if (IsEngine(t) ? !f.IsInitOnly && !f.IsLiteral && f.Name != "parentTransform" : IsSerialized(f)) yield return f;
		}

		class FieldResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				if (typeof(Object).IsAssignableFrom(objectType)) return Fields(objectType).Cast<MemberInfo>().ToList();
				return base.GetSerializableMembers(objectType);
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				if (member is FieldInfo) { p.Readable = true; p.Writable = true; }
				return p;
			}
		}

		internal static void ApplyData(Component c) {
			Type type = c.GetType();
			if (!data.TryGetValue(type, out string json)) {
				string path = Path.Combine(Resources.Folder, type.Name + ".json");
				data[type] = json = File.Exists(path) ? File.ReadAllText(path) : null;
			}
			if (json != null) JsonConvert.PopulateObject(json, c, settings);
		}

		// ---------- filling what a scene would have set ----------
		internal static void FillNulls(Component c) {
			if (IsEngine(c.GetType())) return;
			Fill(c, c, 0);
		}
		static void Fill(object target, Component owner, int depth) {
			// Filling stops after four levels of nesting here, while Unity's serializer goes ten
			// levels deep.
			if (depth > 4) return;
			foreach (FieldInfo f in Fields(target.GetType())) {
				object v = f.GetValue(target);
				if (v == null) {
					v = Make(f.FieldType, f.Name, owner, depth);
					if (v != null) f.SetValue(target, v);
				} else FillInside(v, owner, depth);
			}
		}
		static void FillInside(object v, Component owner, int depth) {
			if (v is Object || v is string || v.GetType().IsValueType) return;
			if (v is IList list) { foreach (object e in list) if (e != null) FillInside(e, owner, depth + 1); }
			else if (v.GetType().IsDefined(typeof(SerializableAttribute), false)) Fill(v, owner, depth + 1);
		}
		static object Make(Type t, string name, Component owner, int depth) {
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			// Unity leaves an unset object reference null, unlike this stub. Here a GameObject,
			// Transform or component field gets a new child object named after the field. A game
			// MonoBehaviour field takes the first match under the same root, or else anywhere, and
			// an asset type gets a new instance.
			if (t == typeof(GameObject)) return Child(owner, name).gameObject;
			if (typeof(MonoBehaviour).IsAssignableFrom(t) && !IsEngine(t)) {
				return Player.Descendants(owner.transform.root.gameObject).Select(g => g.GetComponent(t)).FirstOrDefault(x => x != null)
					?? Player.FindObjects(t, true).FirstOrDefault();
			}
			if (t.IsAbstract) return null;
			if (typeof(Transform).IsAssignableFrom(t)) return Child(owner, name);
			if (typeof(Component).IsAssignableFrom(t)) return Child(owner, name).gameObject.AddComponent(t);
			if (typeof(Object).IsAssignableFrom(t)) {
				if (t.GetConstructor(Type.EmptyTypes) == null) return null;
				Object asset = (Object)Activator.CreateInstance(t);
				asset.name = name;
				return asset;
			}
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null) {
				object o = Activator.CreateInstance(t);
				Fill(o, owner, depth + 1);
				return o;
			}
			return null;
		}
		static Transform Child(Component owner, string name) {
			Transform t = new GameObject(name).transform;
			t.SetParent(owner.transform, false);
			return t;
		}

		// ---------- Instantiate ----------
		internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map, 0));
		}
		static object Copy(object v, Dictionary<Object, Object> map, int depth) {
			if (v == null || v is string || v is Delegate || depth > 6) return v;
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsValueType) return v;
			if (v is Array a) {
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(Copy(e, map, depth + 1));
				return copy;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null) {
				object copy = Activator.CreateInstance(t);
				foreach (FieldInfo f in Fields(t)) f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}
	}
}
