using UnityEngine;

/// <summary>
/// The detail variants of an object, its materials and its particle meshes, handed to the
/// QualityManager when the object is processed, which keeps the ones for the device's quality.
/// </summary>
[AddComponentMenu("Scripts/Utility/QualityChooser")]
public class QualityChooser : MonoBehaviour
{
	public LODObject obj;
	public LODMaterial[] mat;
	public LODParticleMesh[] mesh;

	public void Process()
	{
		SingletonClass<QualityManager>.Instance.Process(gameObject, obj, mat, mesh);
	}
}
