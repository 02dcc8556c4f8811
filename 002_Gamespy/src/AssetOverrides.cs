/*
 * Applies text-driven edits to Unity objects, where each edit is four comma-separated fields: a
 * target, a component, a field path and a value. LoadedOverrides parses a file into per-asset
 * groups, and ProcessAsset later replays a group onto a prefab instance through ProcessComponent.
 * ProcessSceneData applies its rows directly to scene objects found by name. ProcessComponent
 * handles the component prefixes, NavMeshAgent settings and reparenting, and passes every other
 * edit to ProcessField. ProcessField walks dotted and indexed field paths by reflection, creating
 * or growing objects and arrays as it goes. Each step reports whether a value actually changed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AssetOverrides
{
	/// <summary>
	/// One group per asset and bundle pair. The three lists are parallel, so index j across them is
	/// one override row, kept in file order.
	/// </summary>
	private class OverrideDetails
	{
		public string assetName;
		public string bundleName;
		public List<string> componentName = new List<string>();
		public List<string> fieldName = new List<string>();
		public List<string> valueString = new List<string>();
	}
	
	/// <summary>
	/// Filled by LoadedOverrides and emptied only by ResetOverrides, so loading twice without a
	/// reset stacks duplicate rows.
	/// </summary>
	List<OverrideDetails> overrideDetails = new List<OverrideDetails>();
	
	public AssetOverrides()
	{
	}
	
	public void LoadedOverrides(TextAsset fileContents, System.Object assetData)
	{
		if ( fileContents != null && fileContents.text.Length > 0 )
		{
			// Splits on commas only. Values therefore can't contain commas, and a newline is not a
			// separator, so it stays inside the field it touches.
			string[] fileLines = fileContents.text.Split(","[0]);
	
    	    // Steps four fields at a time. The field count must be a multiple of four, because a
    	    // partial last group indexes past the end and throws.
    	    for (int i=0;i<fileLines.Length;i+=4)
			{
				string assetPath = fileLines[i+0];
				string componentName = fileLines[i+1];
				string fieldName = fileLines[i+2];
				string valueString = fileLines[i+3];
				
				// extract asset name and bundle name
				string fixedPath = assetPath.Substring(22);
				// After the fixed 22-character prefix, the first segment is the bundle, and the
				// rest minus seven characters for .prefab is the asset name. A remainder of
				// weapons/Gun.prefab gives bundle weapons and asset Gun. A remainder with no slash
				// makes the Substring call below throw.
				int slash = fixedPath.IndexOf("/");
				string bundleName = fixedPath.Substring(0, slash);
				string assetPathInBundle = fixedPath.Substring(slash + 1);
				string assetName = assetPathInBundle.Substring(0, assetPathInBundle.Length - ".prefab".Length);
				
				// Rows for an asset already seen join its existing group, so each group collects
				// all its rows in file order.
				int assetIndex = GetOverrideAssetIndex(assetName,bundleName);
				if ( assetIndex == -1 )
				{
					assetIndex = overrideDetails.Count;
					OverrideDetails details = new OverrideDetails();
					details.assetName = assetName;
					details.bundleName = bundleName;
					overrideDetails.Add(details);
				}
				
				overrideDetails[assetIndex].componentName.Add(componentName);
				overrideDetails[assetIndex].fieldName.Add(fieldName);
				overrideDetails[assetIndex].valueString.Add(valueString);
			}
		}
	}
	
	/// <summary>
	/// Call this before loading a new override file, because LoadedOverrides only appends.
	/// </summary>
	public void ResetOverrides()
	{
		overrideDetails.Clear();
	}
	
	/// <summary>
	/// Linear search; returns -1 when no group matches both names.
	/// </summary>
	int GetOverrideAssetIndex(string assetName,string bundleName)
	{
		int count = overrideDetails.Count;
		for (int i=0;i<count;i++)
		{
			if ( assetName == overrideDetails[i].assetName && bundleName == overrideDetails[i].bundleName )
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Applies every row of the matching group in file order, so a later row on the same field
	/// wins. Returns true if any row changed a value; an asset with no group is left alone and
	/// returns false.
	/// </summary>
	public bool ProcessAsset(string assetName,string bundleName,GameObject go)
	{
		bool changed = false;
				
		for (int i=0;i<overrideDetails.Count;i++)
		{
			if ( assetName == overrideDetails[i].assetName && bundleName == overrideDetails[i].bundleName )
			{
				for (int j=0;j<overrideDetails[i].componentName.Count;j++)
				{
					if ( ProcessComponent(go,overrideDetails[i].componentName[j],overrideDetails[i].fieldName[j],overrideDetails[i].valueString[j]) )
						changed = true;
				}
			}
		}

		return changed;
	}
	
	/// <summary>
	/// Strips one optional prefix and honours only the first that matches. Replace| destroys the
	/// existing component so that a fresh one is added. DoNotCreate| edits only a component that
	/// already exists.
	/// </summary>
	public static bool ProcessComponent(GameObject go, string componentName, string fieldName, string valueString)
	{
		bool changed = false;

		bool replace = false;
		string replaceWord = "Replace|";
		bool doNotCreate = false;
		string doNotCreateWord = "DoNotCreate|";
		if ( componentName.StartsWith(replaceWord) )
		{
			componentName = componentName.Substring(replaceWord.Length);
			replace = true;
		}
		else if ( componentName.StartsWith(doNotCreateWord) )
		{
			componentName = componentName.Substring(doNotCreateWord.Length);
			doNotCreate = true;
		}
		
		// NavMeshAgent settings are properties, which ProcessField would not find because it looks
		// up fields only, so the four supported names are set here. Other names and a missing
		// agent are ignored, and the agent is never added.
		if ( componentName == "NavMeshAgent" )
		{
			NavMeshAgent navMeshAgent = go.GetComponent<NavMeshAgent>();
			if ( navMeshAgent )
			{
				if ( fieldName == "radius" )
				{
					float val = float.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
					if ( navMeshAgent.radius != val )
					{
						navMeshAgent.radius = val;
						changed = true;
					}
				}
				else if ( fieldName == "acceleration" )
				{
					float val = float.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
					if ( navMeshAgent.acceleration != val )
					{
						navMeshAgent.acceleration = val;
						changed = true;
					}
				}
				else if ( fieldName == "angularSpeed" )
				{
					float val = float.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
					if ( navMeshAgent.angularSpeed != val )
					{
						navMeshAgent.angularSpeed = val;
						changed = true;
					}
				}
				else if ( fieldName == "height" )
				{
					float val = float.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
					if ( navMeshAgent.height != val )
					{
						navMeshAgent.height = val;
						changed = true;
					}
				}
			}
		}
		else if ( componentName == string.Empty )
		{
			// An empty component name addresses the object itself. Only Parent is handled: it
			// moves the object under the object named by the value, if one exists, and this is not
			// reported as a change.
			if ( fieldName == "Parent" )
			{
				GameObject parent = GameObject.Find(valueString);
				if ( parent != null )
				{
					go.transform.parent = parent.transform;
				}
			}
		}
		else
		{
			Component component = go.GetComponent(componentName);

			if ( replace && component != null )
			{
				// Passing true lets DestroyImmediate remove the component even when it belongs to
				// an asset such as a loaded prefab.
				UnityEngine.Object.DestroyImmediate(component,true);
				component = null;
			}

			// Uses Unity's object truth test, so a missing or destroyed component counts as absent
			// and is recreated unless DoNotCreate| was given.
			if ( component == false && doNotCreate == false )
			{
				component = go.AddComponent(componentName);
			}

			// An empty value skips the field edit entirely, so a row can be used just to add or
			// replace a component.
			if ( component && componentName.Length > 0 && valueString.Length > 0 )
			{
				if ( ProcessField(go,component,fieldName,valueString) )
				{
					changed = true;
				}
			}
		}

		return changed;
	}
	
	/// <summary>
	/// Rows here name scene objects in the form GameObject.Find accepts. Each row finds or creates
	/// its object and applies one edit. The result lists each touched object once, in the order
	/// first seen.
	/// </summary>
	public static GameObject[] ProcessSceneData(string fileContents)
	{
		List<GameObject> assets = new List<GameObject>();
		
		if ( fileContents != null )
		{
			string newline1 = "\n";
			string newline2 = "\r";
			// Removes one trailing \n and then one trailing \r, so a file ending in \r\n loses
			// both and the last value doesn't carry the line ending.
			if ( fileContents.EndsWith(newline1) )
			{
				fileContents = fileContents.Substring(0,fileContents.Length - newline1.Length);
			}
			if ( fileContents.EndsWith(newline2) )
			{
				fileContents = fileContents.Substring(0,fileContents.Length - newline2.Length);
			}

			string[] fileLines = fileContents.Split(","[0]);

			string replaceWord = "Replace|";
			// The <= Length-4 bound drops a trailing group of fewer than four fields instead of
			// indexing past the end.
			for (int i=0;i<=fileLines.Length-4;i+=4)
			{
				string gameObjectPath = fileLines[i+0];
				string componentName = fileLines[i+1];
				string fieldName = fileLines[i+2];
				string valueString = fileLines[i+3];
				
				GameObject go = null;
				
				// A Replace| path removes any existing object through Loader, so the row starts
				// again from a new empty object named after the path.
				if ( gameObjectPath.StartsWith(replaceWord) )
				{
					gameObjectPath = gameObjectPath.Substring(replaceWord.Length);
					go = (GameObject)GameObject.Find(gameObjectPath);
					if ( go != null )
					{
						Loader.Instance.DestroyObject(go);
						go = null;
					}
				}
				else
				{
					go = (GameObject)GameObject.Find(gameObjectPath);
				}
					
				// A missing object is created with the path text as its name, so for a plain name
				// a later row with the same name finds it.
				if ( !go )
				{
					go = new GameObject();
					go.name = gameObjectPath;
				}
				
				// The change flag is not used here; every processed object is returned whether or
				// not it changed.
				if ( ProcessComponent(go,componentName,fieldName,valueString) )
				{
				}
				
				if ( go != null && !assets.Contains(go) )
				{
					assets.Add(go);
				}
			}
		}
		
		return assets.ToArray();
	}
	
	/// <summary>
	/// Resolves one step of a field path on any object and recurses for the rest. The path forms
	/// are name, name.rest and name[i].rest. Whichever of [ and . comes first decides the form, and
	/// an index of -1 means every element.
	/// </summary>
	static bool ProcessField(GameObject go, System.Object component, string fieldName, string valueString)
	{
		bool changed = false;

		Type typeAssetOverride = typeof(AssetOverrides);
		Type typeComponent = component.GetType();

		bool isArray = false;
		// A name without brackets leaves the index at 0, so a plain name on one of the primitive
		// or string array fields below edits its first element.
		int arrayIndex = 0;
		string subFields = string.Empty;
		
    	int arrayOpen = fieldName.IndexOf("[");
		int subField = fieldName.IndexOf(".");
		if ( arrayOpen != -1 && subField != -1 )
		{
			if ( arrayOpen < subField )
			{
				subField = -1;
			}
			else
			{
				arrayOpen = -1;
			}
		}
		if ( arrayOpen != -1 )
		{
        	// For points[2].x, [ is at 6 and ] is at 8, so the index text is 2. The subfield
        	// length is 11 - 8 - 2 = 1, which gives x after skipping "].", and the field name
        	// becomes points.
        	int arrayClose = fieldName.IndexOf("]");
			int numCharsForIndex = arrayClose-arrayOpen-1;
			string arrayIndexString = fieldName.Substring(arrayOpen+1,numCharsForIndex);
			arrayIndex = int.Parse(arrayIndexString);
			int numCharsForSubFields = fieldName.Length - arrayClose - 2;
			if ( numCharsForSubFields > 0 )
				subFields = fieldName.Substring(arrayClose+2,numCharsForSubFields);
				
			fieldName = fieldName.Substring(0,arrayOpen);
			isArray = true;
		}
		else if ( subField != -1 )
		{
			subFields = fieldName.Substring(subField+1);
			fieldName = fieldName.Substring(0,subField);
	    }
		
		// GetField with no binding flags finds only public fields. Private or property-backed
		// settings therefore either fall through to the GameObject case at the end or are ignored.
		FieldInfo fi = typeComponent.GetField(fieldName);
		if ( fi != null )
		{
			// Scalar fields are written only when the parsed value differs, so the result reflects
			// a real change. Float and double parse with the invariant culture, so 1.5 always uses
			// a dot.
			if ( fi.FieldType == typeof(float) )
			{
				float val = float.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
				float oldVal = (float)fi.GetValue(component);
				if ( val != oldVal )
				{
					fi.SetValue(component,val);
					changed = true;
				}
			}
            if (fi.FieldType == typeof(double))
            {
                double val = double.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
                double oldVal = (double)fi.GetValue(component);
                if (val != oldVal)
                {
                    fi.SetValue(component, val);
                    changed = true;
                }
            }
			else if ( fi.FieldType == typeof(int) )
			{
				int val = int.Parse(valueString);
				int oldVal = (int)fi.GetValue(component);
				if ( val != oldVal )
				{
					fi.SetValue(component,val);
					changed = true;
				}
			}
			else if ( fi.FieldType == typeof(bool) )
			{
				// Boolean.Parse accepts True or false in any letter case and throws on other text
				// such as 1.
				bool val = System.Boolean.Parse(valueString);
				bool oldVal = (bool)fi.GetValue(component);
				if ( val != oldVal )
				{
					fi.SetValue(component,val);
					changed = true;
				}
			}
			else if ( fi.FieldType == typeof(string) )
			{
				// Strings are always written and always reported as changed.
				fi.SetValue(component, valueString);
				changed = true;
			}
			else if ( fi.FieldType == typeof(float[]) )
			{
				var val = float.Parse(valueString, System.Globalization.CultureInfo.InvariantCulture);
				var oldVals = (float[])fi.GetValue(component);
				// With index -1, every existing element gets the value in place. The field must
				// already hold an array, and an empty array is left unchanged. The int, bool and
				// string array branches below follow the same pattern.
				if ( arrayIndex == -1 )
				{
					if ( oldVals.Length > 0 )
					{
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldVals[i] = val;
						}
						changed = true;
					}
				}
				else
				{
					// A missing or too-short array is replaced by one of length index+1, keeping
					// the old entries and leaving new slots at their default. For example, setting
					// [4] on a length-2 array gives length 5, with slots 2 and 3 at zero.
					if ( oldVals == null )
					{
						oldVals = new float[arrayIndex+1];
						changed = true;
					}
					else if ( arrayIndex > oldVals.Length-1 )
					{
						var oldValsNew = new float[arrayIndex+1];
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldValsNew[i] = oldVals[i];
						}
						oldVals = oldValsNew;
						changed = true;
					}
		
					if ( val != oldVals[arrayIndex] )
					{
						oldVals[arrayIndex] = val;
						changed = true;
					}
				}
		
				// Only set the value when something changed!
				if ( changed )
				{
					// Writing back matters when a new array was made; in-place edits already show
					// through the shared reference.
					fi.SetValue(component,oldVals);
				}
			}
			else if ( fi.FieldType == typeof(int[]) )
			{
				var val = int.Parse(valueString);
				var oldVals = (int[])fi.GetValue(component);
				if ( arrayIndex == -1 )
				{
					if ( oldVals.Length > 0 )
					{
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldVals[i] = val;
						}
						changed = true;
					}
				}
				else
				{
					if ( oldVals == null )
					{
						oldVals = new int[arrayIndex+1];
						changed = true;
					}
					else if ( arrayIndex > oldVals.Length-1 )
					{
						var oldValsNew = new int[arrayIndex+1];
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldValsNew[i] = oldVals[i];
						}
						oldVals = oldValsNew;
						changed = true;
					}
		
					if ( val != oldVals[arrayIndex] )
					{
						oldVals[arrayIndex] = val;
						changed = true;
					}
				}
		
				// Only set the value when something changed!
				if ( changed )
				{
					fi.SetValue(component,oldVals);
				}
			}
			else if ( fi.FieldType == typeof(bool[]) )
			{
				var val = bool.Parse(valueString);
				var oldVals = (bool[])fi.GetValue(component);
				if ( arrayIndex == -1 )
				{
					if ( oldVals.Length > 0 )
					{
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldVals[i] = val;
						}
						changed = true;
					}
				}
				else
				{
					if ( oldVals == null )
					{
						oldVals = new bool[arrayIndex+1];
						changed = true;
					}
					else if ( arrayIndex > oldVals.Length-1 )
					{
						var oldValsNew = new bool[arrayIndex+1];
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldValsNew[i] = oldVals[i];
						}
						oldVals = oldValsNew;
						changed = true;
					}
		
					if ( val != oldVals[arrayIndex] )
					{
						oldVals[arrayIndex] = val;
						changed = true;
					}
				}
		
				// Only set the value when something changed!
				if ( changed )
				{
					fi.SetValue(component,oldVals);
				}
			}
			else if ( fi.FieldType == typeof(string[]) )
			{
				var oldVals = (string[])fi.GetValue(component);
				if ( arrayIndex == -1 )
				{
					if ( oldVals.Length > 0 )
					{
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldVals[i] = valueString;
						}
						changed = true;
					}
				}
				else
				{
					if ( oldVals == null )
					{
						oldVals = new string[arrayIndex+1];
						changed = true;
					}
					else if ( arrayIndex > oldVals.Length-1 )
					{
						var oldValsNew = new string[arrayIndex+1];
						for ( var i = 0; i < oldVals.Length; i++ )
						{
							oldValsNew[i] = oldVals[i];
						}
						oldVals = oldValsNew;
						changed = true;
					}
		
					if ( valueString != oldVals[arrayIndex] )
					{
						oldVals[arrayIndex] = valueString;
						changed = true;
					}
				}
		
				// Only set the value when something changed!
				if ( changed )
				{
					fi.SetValue(component,oldVals);
				}
			}
			else if ( fi.FieldType == typeof(GameObject) )
			{
				var oldGameObject = (GameObject)fi.GetValue(component);
				// Acts only when the field is unset or points at an object with another name. The
				// named object is found or created and then reparented under go, even if it sat
				// elsewhere in the scene, and this is not reported as a change.
				if ( oldGameObject == null || oldGameObject.name != valueString )
				{
					GameObject parent = GameObject.Find(valueString);
					if ( parent == null )
					{
						parent = new GameObject();
						parent.name = valueString;
					}
					parent.transform.parent = go.transform;
					fi.SetValue(component,parent);
				}
			}
			else if ( fi.FieldType == typeof(GameObject[]) )
			{
			}
			else
			{
				// Other field types are treated as nested objects. A null value is filled in
				// first; then either the rest of the path is applied to it or, for an enum, the
				// value is matched by name.
				if ( !isArray )
				{
					// Get the object, if it's null create it (and set it)!
					var val = fi.GetValue(component);
					if ( val == null )
					{
						if ( fi.FieldType.IsSubclassOf(typeof(MonoBehaviour)) )
						{
							// special case for the monobehavior: find it in the existing hierarchy instead of creating a new one
							GameObject newObject = GameObject.Find(valueString);
							if (newObject != null) {
								System.Object newComponent = newObject.GetComponent(fi.FieldType);
								if (newComponent != null)
								{
									// Cast and NewObject are looked up by name through reflection,
									// so renaming either one breaks these lookups. The generic
									// method is built for the field's declared type.
									MethodInfo methodInfo = typeAssetOverride.GetMethod("Cast").MakeGenericMethod(new Type[] { fi.FieldType });
									System.Object cast = methodInfo.Invoke(null, BindingFlags.Static, null, new System.Object[] { newComponent }, null);
									fi.SetValue(component, cast);
									val = fi.GetValue(component);
								}
							}
						}
						else
						{
							// The field type needs a public parameterless constructor, or
							// Activator throws.
							MethodInfo methodInfo = typeAssetOverride.GetMethod("NewObject").MakeGenericMethod(new Type[] { fi.FieldType });
							System.Object newObject = methodInfo.Invoke(null, BindingFlags.Static, null, new System.Object[] { }, null);
							fi.SetValue(component,newObject);
							val = fi.GetValue(component);
						}
					}
					
					// If we have subfields then recurse to let the object process those fields!
					if ( subFields.Length > 0 )
					{
						changed = ProcessField(go,val,subFields,valueString);
						// A struct field comes back as a boxed copy, so the recursion's edits
						// stick only once the box is written back; class instances are edited in
						// place.
						if ( changed && fi.FieldType.IsValueType )
						{
							fi.SetValue(component,val);
						}
					}
					else if ( fi.FieldType.IsEnum )
					{
						// Matches the value against enum member names exactly and
						// case-sensitively. No match leaves the field untouched, and a match is
						// not reported as a change.
						Array myEnumValues = Enum.GetValues(fi.FieldType);
						for ( int j = 0; j < myEnumValues.Length; j++)
						{
                            if ( myEnumValues.GetValue(j).ToString() == valueString )						{
								val = myEnumValues.GetValue(j);
								fi.SetValue(component,val);
                                break;
                            }
						}
					}
				}
				else
				{
					// Get the array and create it / resize it if necessary!
					var vals = (System.Array)fi.GetValue(component);
					if ( arrayIndex == -1 )
					{
						// Set all values in the array - only useful if subFields is non-zero
						if ( subFields.Length > 0 && vals.Length > 0 )
						{
							for ( int j = 0; j < vals.Length; j++ )
							{
								System.Object elem = vals.GetValue(j);
								if ( ProcessField(go,elem,subFields,valueString) )
								{
									// Each element is written back after processing so that struct
									// elements keep their edits.
									vals.SetValue(elem,j);
									changed = true;
								}
							}
						}
					}
					else
					{
						// A null or short array is grown to index+1 by ResizeArray, which fills
						// the new slots with fresh instances so that the element can be processed.
						if ( vals == null || arrayIndex >= vals.Length )
						{
							MethodInfo methodInfo = typeAssetOverride.GetMethod("ResizeArray").MakeGenericMethod(new Type[] { fi.FieldType.GetElementType( )} );
							System.Object newVals = methodInfo.Invoke(null,BindingFlags.Static,null,new System.Object[] { vals, arrayIndex+1 },null);
							fi.SetValue(component,newVals);
							vals = (System.Array)fi.GetValue(component);
						}
						
						// If we have subfields then the value string is actually not a value string - it's the subfields and the array element needs processing!
						if ( subFields.Length > 0 )
						{
							System.Object elem = vals.GetValue(arrayIndex);
							changed = ProcessField(go,elem,subFields,valueString);
							// Writes the element back so that edits to a struct element are not
							// lost.
							vals.SetValue(elem,arrayIndex);
						}					
					}
				}
			}
		}
		else if ( component as GameObject != null )
		{
			// When the target is itself a GameObject with no such field, the first path segment is
			// read as a component name and the rest as that component's field. For example,
			// NavMeshAgent.radius sets the agent's radius.
			changed = ProcessComponent((GameObject)component,fieldName,subFields,valueString);
		}
		
		return changed;
	}
	
	/// <summary>
	/// Copies the first min(old, new) entries and fills the remaining slots with Activator-created
	/// instances; a null source counts as length 0. An element type without a parameterless
	/// constructor, such as string, makes CreateInstance throw.
	/// </summary>
	public static T[] ResizeArray<T>(System.Object o,int newSize)
	{
		T[] t = new T[newSize];
		int length = o == null ? 0 : ((T[])o).Length;
		for ( int i = 0; i < newSize; i++ )
		{
			if ( i < length )
			{
				t[i] = ((T[]) o)[i];
			}
			else
			{
				t[i] = (T)Activator.CreateInstance(typeof(T));
			}
		}
		return t;
	}
	
	/// <summary>
	/// NewObject and Cast are generic so that ProcessField can create and assign values whose type
	/// is known only at run time, through MakeGenericMethod.
	/// </summary>
	public static T NewObject<T>()
	{
		var t = (T)Activator.CreateInstance(typeof(T));
		return t;
	}

	public static T Cast<T>(System.Object o)
	{
		var t = (T)o;
		return t;
	}
}
