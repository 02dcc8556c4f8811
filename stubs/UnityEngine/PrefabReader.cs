// Stand-in for Unity's prefab files: a prefab is read from a plain JSON form of what a Unity
// prefab holds. An object is
//   { "name": "Root", "active": true, "tag": "Untagged", "layer": 0,
//     "position": [0,0,0], "rotation": [0,0,0], "scale": [1,1,1],
//     "components": [ { "type": "ClassName", "enabled": true, "fields": { "field": value } } ],
//     "children": [ { ...an object... } ] }
// A field value is a number, string (an enum by name), bool, array, or object: a struct or a
// [Serializable] class by its fields ([x,y,z] works for a struct's fields in order); { "ref":
// "Child/Path", "type": "ClassName" } for an object inside the prefab ("" is the root); { "asset":
// "Resources/path", "type": "ClassName" } for another asset, a prefab or a text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class PrefabReader
	{
		internal static GameObject Read(string json, AssetSource assets)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				List<Action> assign = new List<Action>();
				bool wasAsset = Engine.loadingAsset;
				Engine.loadingAsset = true;
				GameObject root;
				try
				{
					root = Build(doc.RootElement, null, assign, assets);
					foreach (Action a in assign)
						a();
					foreach (GameObject go in Engine.Tree(root))
						foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>())
							Cloner.Normalize(mb);
				}
				finally { Engine.loadingAsset = wasAsset; }
				return root;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, List<Action> assign, AssetSource assets)
		{
			GameObject go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
			if (e.TryGetProperty("active", out JsonElement active))
				go.activeSelfFlag = active.GetBoolean();
			if (e.TryGetProperty("tag", out JsonElement tag))
				go.tag = tag.GetString();
			if (e.TryGetProperty("layer", out JsonElement layer))
				go.layer = layer.GetInt32();
			Transform t = go.transform;
			if (e.TryGetProperty("position", out JsonElement p))
				t.localPosition = (Vector3)Value(p, typeof(Vector3), null, assets);
			if (e.TryGetProperty("rotation", out JsonElement r))
				t.localRotation = Quaternion.Euler((Vector3)Value(r, typeof(Vector3), null, assets));
			if (e.TryGetProperty("scale", out JsonElement s))
				t.localScale = (Vector3)Value(s, typeof(Vector3), null, assets);
			if (parent != null)
			{
				t.parentTransform = parent;
				parent.children.Add(t);
			}
			if (e.TryGetProperty("components", out JsonElement components))
				foreach (JsonElement ce in components.EnumerateArray())
				{
					string typeName = ce.GetProperty("type").GetString();
					// Any unknown type name stops the whole load here, whereas Unity keeps the
					// object, gives it a missing-script component and logs a warning.
					Type type = Engine.FindType(typeName) ?? throw new InvalidOperationException("Prefab names an unknown component type " + typeName);
					Component c = type == typeof(Transform) ? t : go.AddComponentInternal(type);
					if (c is Behaviour b && ce.TryGetProperty("enabled", out JsonElement en))
						b.enabledFlag = en.GetBoolean();
					if (ce.TryGetProperty("fields", out JsonElement fields))
					{
						JsonElement copy = fields.Clone();
						assign.Add(() => SetFields(c, copy, go.transform.root.gameObject, assets));
					}
				}
			if (e.TryGetProperty("children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray())
					Build(child, t, assign, assets);
			return go;
		}

		static void SetFields(object target, JsonElement fields, GameObject root, AssetSource assets)
		{
			foreach (JsonProperty prop in fields.EnumerateObject())
			{
				// A field name the type lacks throws here, whereas Unity's deserializer skips
				// stored data that matches no field.
				FieldInfo f = Cloner.AllFields(target.GetType()).FirstOrDefault(x => x.Name == prop.Name)
					?? throw new InvalidOperationException(target.GetType().Name + " has no field " + prop.Name);
				f.SetValue(target, Value(prop.Value, f.FieldType, root, assets));
			}
		}

		static object Value(JsonElement e, Type type, GameObject root, AssetSource assets)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.True:
				case JsonValueKind.False:
					return e.GetBoolean();
				case JsonValueKind.String:
					if (type.IsEnum)
						return Enum.Parse(type, e.GetString());
					return type == typeof(string) || type == typeof(object) ? e.GetString() : System.Convert.ChangeType(e.GetString(), type, CultureInfo.InvariantCulture);
				case JsonValueKind.Number:
					if (type.IsEnum)
						return Enum.ToObject(type, e.GetInt64());
					return System.Convert.ChangeType(e.GetDouble(), type == typeof(object) ? typeof(double) : type, CultureInfo.InvariantCulture);
				case JsonValueKind.Array:
					JsonElement[] items = e.EnumerateArray().ToArray();
					if (type.IsArray)
					{
						Array array = Array.CreateInstance(type.GetElementType(), items.Length);
						for (int i = 0; i < items.Length; i++)
							array.SetValue(Value(items[i], type.GetElementType(), root, assets), i);
						return array;
					}
					if (typeof(IList).IsAssignableFrom(type))
					{
						IList list = (IList)Activator.CreateInstance(type);
						Type element = type.GetGenericArguments()[0];
						foreach (JsonElement item in items)
							list.Add(Value(item, element, root, assets));
						return list;
					}
					object packed = Activator.CreateInstance(type);
					FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
					for (int i = 0; i < items.Length && i < fields.Length; i++)
						fields[i].SetValue(packed, Value(items[i], fields[i].FieldType, root, assets));
					return packed;
				default:
					if (e.TryGetProperty("ref", out JsonElement path))
					{
						Transform t = path.GetString() == "" ? root.transform : root.transform.Find(path.GetString());
						// A path that finds no object throws here, whereas in Unity a reference to
						// an object that is gone loads as a reference that compares equal to null.
						if (t == null)
							throw new InvalidOperationException("Prefab reference to a missing object " + path.GetString());
						return Pick(t.gameObject, e, type);
					}
					if (e.TryGetProperty("asset", out JsonElement asset))
					{
						Type wanted = e.TryGetProperty("type", out JsonElement tn) ? Engine.FindType(tn.GetString()) : type;
						return Resources.Load(asset.GetString(), wanted);
					}
					object value = Activator.CreateInstance(type, true);
					SetFields(value, e, root, assets);
					return value;
			}
		}

		static object Pick(GameObject go, JsonElement e, Type type)
		{
			if (e.TryGetProperty("type", out JsonElement tn))
				return go.GetComponent(Engine.FindType(tn.GetString()));
			if (type.IsAssignableFrom(typeof(GameObject)))
				return go;
			return go.GetComponent(type);
		}
	}
}
