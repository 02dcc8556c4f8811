// Stand-in for UnityEngine.LayerMask: a 32-bit layer mask, and the table of layer names.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;

		// Unity's built-in layers (0-7), then the user layers (8-31) that the game asks for by name. The game's own
		// TagManager is not in the sources, so those are numbered here in alphabetical order from 8.
		static readonly string[] s_Names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
			"Boss", "Enemy", "Environment", "HUD", "Player", "Shadow", "UI OnTop",
		};

		public int value { get { return m_Mask; } }

		// -1 for a name that is not a layer.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			return Array.IndexOf(s_Names, layerName);
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}
	}
}
