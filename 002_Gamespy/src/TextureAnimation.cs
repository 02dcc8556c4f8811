/*
 * Plays a sprite strip of frames laid side by side in one texture by shifting the _MainTex x
 * offset one frame width every frameRate seconds. OnEnable resets the animation to frame 0 and
 * shows the renderer. After the last frame it either wraps or hides the renderer and disables
 * itself.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/TextureAnimation")]
public class TextureAnimation : MonoBehaviour
{
	public float frameRate;
	public int 	 frames;
	public bool  looping;
	
	private MeshRenderer meshRenderer;
	private int 		 frame;
	private float 		 frameOffset;
	private Vector2 	 uv;
	private float  		 timer;
	private Material 	 material;
	
	private void Init()
	{
		meshRenderer = GetComponent<MeshRenderer>();
		frameOffset = 1.0f/frames;
		if (meshRenderer == null)
		{
			return;
		}
		material = meshRenderer.material;
	}
	
	private void OnEnable()
	{
		// frameRate is a countdown in seconds per frame, so frame 0 stays on screen for the full
		// interval.
		timer = frameRate;
		frame = 0;
		uv.Set(0.0f, 0.0f);
		// Example: frames 4 gives a frame width of 0.25 in texture space.
		frameOffset = 1.0f/frames;
		if (meshRenderer == null)
		{
			meshRenderer = GetComponent<MeshRenderer>();
		}
		if (meshRenderer != null)
		{
			meshRenderer.enabled = true;
			material = meshRenderer.material;
			material.SetTextureOffset("_MainTex", uv);
		}
	}
	
	private void OnDisable()
	{
		if (meshRenderer != null)
		{
			meshRenderer.enabled = false;
		}
	}
	
	private void Update()
	{
		if (meshRenderer != null)
		{
			timer -= Time.deltaTime;
			if (timer <= 0.0f)
			{
				frame++;
				// Running past the last frame either wraps to frame 0 or, when not looping, hides
				// the renderer and stops Update.
				if (frame >= frames)
				{
					if (looping)
					{
						frame = 0;
					}
					else 
					{
						meshRenderer.enabled = false;
						enabled = false;
						return;
					}
				}
				timer = frameRate;
				// Example: frame 3 of 4 gives uv.x 0.75.
				uv.x = frameOffset * frame;
				material.SetTextureOffset("_MainTex", uv);
			}
		}
	}
	
	private void OnDestroy()
	{
		if(material != null)
		{
			// Destroys the per-renderer material instance obtained from the material accessor.
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(material);
		}
	}
	
	public void SetColor(string propName, Color color)
	{
		// Has no effect until a material has been fetched, which happens in OnEnable when a
		// MeshRenderer is present.
		if(material != null)
		{
			material.SetColor(propName, color);
		}
	}
}
