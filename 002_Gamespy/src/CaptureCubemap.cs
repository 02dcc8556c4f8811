/*
 * Renders the object's surroundings into a cubemap render texture from a hidden, disabled camera
 * placed at the object's position, and binds that texture to the renderer's shared material as
 * "_Cube". Start creates the camera, and when onStart is set it captures all six faces once.
 * Otherwise LateUpdate recaptures every frame, either all faces or one face per frame in turn.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CaptureCubemap : MonoBehaviour
{
	public enum FaceSize {_16 = 16, _32 = 32, _64 = 64, _128 = 128, _256 = 256, _512 = 512, _1024 = 1024, _2048 = 2048}
	public bool onStart = true;
	public FaceSize cubemapSize = FaceSize._64;
	public LayerMask excludeLayer = 0;
	public bool oneFacePerFrame = false;
	public float nearClipPlane = 0.2f;
	public float farClipPlane = 200;
	
	// CANT RESIZE RENDERTEXTURES, SO WE RECREATE THEN
	private RenderTexture m_Cubemap;
	private Camera m_Camera;
   
	private void Capture (int faceMask)
	{
		// The texture is rebuilt when it is missing or when cubemapSize no longer matches its
		// width. The material is rebound to each new texture.
		if (m_Cubemap == null || m_Cubemap.width != (int)cubemapSize)
		{
			m_Cubemap = new RenderTexture((int)cubemapSize, (int)cubemapSize, 16);
			m_Cubemap.isCubemap = true;
			m_Cubemap.hideFlags = HideFlags.HideAndDontSave;
			
			renderer.sharedMaterial.SetTexture("_Cube", m_Cubemap);
		}
		
		// Clamps the clip planes so near is at least 0.01 and far is never below near.
		if (nearClipPlane < 0.01f)	nearClipPlane = 0.01f;
		if (farClipPlane < nearClipPlane)	farClipPlane = nearClipPlane;
		
		m_Camera.nearClipPlane = nearClipPlane;
		m_Camera.farClipPlane = farClipPlane;
		m_Camera.transform.position = transform.position;
		m_Camera.RenderToCubemap(m_Cubemap, faceMask);
	}
	     
	private void Start ()
	{
		GameObject go = new GameObject(name + " __CaptureCubemap__", typeof(Camera));
		go.hideFlags = HideFlags.HideAndDontSave;
		go.transform.rotation = Quaternion.identity;
		m_Camera = go.camera;
		m_Camera.enabled = false;
		m_Camera.cullingMask = ~excludeLayer.value;				
		
		if (onStart)
		{
			// 63 sets all six face bits, so every face is captured.
			Capture(63);
		}
	}
   
	private void LateUpdate()
	{
		if (!onStart)
		{
			int faceMask;
			if (oneFacePerFrame)
			{
				// One face per frame, in rotation: frameCount 14 gives 14 % 6 = 2, so the mask is
				// 4. All six faces refresh every six frames.
				faceMask = 1 << (Time.frameCount % 6);
			}
			else
			{
				faceMask = 63;
			}
			Capture(faceMask);
		}
	}
   
	private void OnDestroy()
	{
		m_Camera = null;
		DestroyImmediate(m_Cubemap);
		m_Cubemap = null;
	}
}
