using UnityEngine;

/// <summary>
/// The projector that casts the environment's overlay (shadows, ground decals) down on the play
/// area. The gameplay camera centres it on its target and scales it with its zoom.
/// </summary>
[AddComponentMenu("Scripts/Camera/EnvironmentProjector")]
public class EnvironmentProjector : MonoBehaviour
{
	/// <summary>
	/// Half the height of the area covered, as an orthographic size.
	/// </summary>
	public float projectorSize = 10.0f;
	public float nearClipPlane = 0.1f;
	public float farClipPlane = 100.0f;

	public float ProjectorSize
	{
		get { return projectorSize; }
		set { projectorSize = value; }
	}

	/// <summary>
	/// Depth of the projected volume, from near to far plane.
	/// </summary>
	public float CameraFrustumDepth
	{
		get { return farClipPlane - nearClipPlane; }
	}
}
