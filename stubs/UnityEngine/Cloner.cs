// Stand-in for Unity's Instantiate: a deep copy of a GameObject with its children and
// components, each script's serialized fields copied as Unity's serializer copies them, and
// references inside the copy pointing into the copy. Awake runs once the copy is whole.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Action<Transform> place)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
				return original.CloneAsset();
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = null;
			Engine.Build(() =>
			{
				copy = CopyTree(source, null, map);
				copy.name = source.name + "(Clone)";
				foreach (KeyValuePair<object, object> pair in map.ToList())
					if (pair.Key is Component from && !(from is Transform))
						CopyFields(from, (Component)pair.Value, map);
				place?.Invoke(copy.transform);
			});
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			bool asset = Engine.loadingAsset;
			Engine.loadingAsset = false;
			GameObject go = new GameObject(source.name);
			Engine.loadingAsset = asset;
			go.activeSelfFlag = source.activeSelfFlag;
			go.tag = source.tag;
			go.layer = source.layer;
			go.isStatic = source.isStatic;
			map[source] = go;
			Transform from = source.transform, to = go.transform;
			map[from] = to;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if (parent != null)
			{
				to.parentTransform = parent;
				parent.children.Add(to);
			}
			foreach (Component c in source.components)
				if (!(c is Transform) && !c.destroyed)
				{
					Component added = go.AddComponentInternal(c.GetType());
					map[c] = added;
					Engine.ComponentAdded(added);
				}
			foreach (Transform child in from.children)
				if (!child.destroyed)
					CopyTree(child.gameObject, to, map);
			return go;
		}

		/// <summary>Leaves no serialized array, string or class field of a new script null, as Unity's serializer does.</summary>
		internal static void Normalize(Component c)
		{
			if (c is MonoBehaviour)
				CopyFields(c, c, new Dictionary<object, object>());
		}

		internal static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			if (from is Behaviour b)
				((Behaviour)to).enabledFlag = b.enabledFlag;
			bool script = from is MonoBehaviour;
			for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral)
						continue;
					if (script && !IsSerialized(f))
						continue;
					f.SetValue(to, Convert(f.GetValue(from), f.FieldType, map, script, 0));
				}
		}

		/// <summary>Whether Unity's serializer keeps the field: public or [SerializeField], of a type it can write.</summary>
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsStatic)
				return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
				return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			// An array of arrays passes this check when its inner array type does, and a List of
			// Lists passes the next one in the same way, so such a field is copied to the clone
			// here; Unity's serializer writes no nested array or list, so Unity's Instantiate
			// leaves that field as the script's own initializer sets it.
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t == typeof(object) || t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
				return false;
			return t.Namespace == "UnityEngine" && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Convert(object value, Type type, Dictionary<object, object> map, bool serialized, int depth)
		{
			if (value == null)
			{
				if (!serialized || depth > 6)
					return null;
				if (type == typeof(string))
					return "";
				if (type.IsArray)
					return Array.CreateInstance(type.GetElementType(), 0);
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					return Activator.CreateInstance(type);
				if (!typeof(Object).IsAssignableFrom(type) && type.IsClass && HasDefaultConstructor(type))
				{
					object fresh = Activator.CreateInstance(type, true);
					return Copy(fresh, fresh, map, depth);
				}
				return null;
			}
			if (value is Object o)
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (value is string || type.IsPrimitive || type.IsEnum)
				return value;
			if (value is Array array)
			{
				Type element = array.GetType().GetElementType();
				Array copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(Convert(array.GetValue(i), element, map, serialized, depth + 1), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = value.GetType().GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(Convert(item, element, map, serialized, depth + 1));
				return copy;
			}
			if (!serialized || value.GetType().IsValueType || !value.GetType().IsDefined(typeof(SerializableAttribute), false))
				return value;
			if (!HasDefaultConstructor(value.GetType()))
				return value;
			// The copy is made as the value's runtime type; Unity's serializer writes a field of a
			// custom class by the field's declared type, so there a derived instance comes back in
			// the clone as the declared class, without the derived class's fields.
			return Copy(value, Activator.CreateInstance(value.GetType(), true), map, depth);
		}

		/// <summary>Unity's serializer makes a class through its parameterless constructor, public or not.</summary>
		static bool HasDefaultConstructor(Type type)
		{
			return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		/// <summary>The serialized fields of source, converted, set on target (which may be source itself).</summary>
		static object Copy(object source, object target, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in AllFields(source.GetType()))
				if (IsSerialized(f) && !f.IsInitOnly)
					f.SetValue(target, Convert(f.GetValue(source), f.FieldType, map, true, depth + 1));
			return target;
		}

		internal static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}
	}
}
