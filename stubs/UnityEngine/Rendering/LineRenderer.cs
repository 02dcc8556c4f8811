// Stand-in for UnityEngine.LineRenderer: keeps its points and settings; draws nothing.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		// Prefab fields: useWorldSpace, m_Positions.
		public bool useWorldSpace = true;
		Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		internal Vector3 GetPosition(int index) { return m_Positions[index]; }
		internal int positionCount { get { return m_Positions.Length; } }
	}
}
