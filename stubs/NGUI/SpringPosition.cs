// Stand-in for NGUI 2.x SpringPosition: springs the object's local position to a target over a few frames, then disables itself.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	/// <summary>Springs in real time, so the motion goes on while the game is paused (timeScale 0).</summary>
	public bool ignoreTimeScale = false;

	float mThreshold = 0f;
	bool mRealTimeStarted = false;
	float mRealTime = 0f;

	void OnEnable() { mRealTimeStarted = false; }

	void Update()
	{
		float delta = ignoreTimeScale ? RealTimeDelta() : Time.deltaTime;
		Transform t = transform;
		if (mThreshold == 0f)
			mThreshold = (target - t.localPosition).magnitude * 0.001f;
		t.localPosition = Vector3.Lerp(t.localPosition, target, SpringLerp(strength, delta));
		if (mThreshold >= (target - t.localPosition).magnitude)
		{
			t.localPosition = target;
			enabled = false;
		}
	}

	float RealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		float delta = mRealTimeStarted ? Mathf.Max(0f, now - mRealTime) : 0f;
		mRealTimeStarted = true;
		mRealTime = now;
		return delta;
	}

	/// <summary>NGUIMath.SpringLerp: the share of the way covered in deltaTime, stepping each millisecond.</summary>
	static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f)
			deltaTime = 1f;
		int ms = (int)Mathf.Round(deltaTime * 1000f);
		return 1f - Mathf.Pow(1f - Mathf.Clamp01(0.001f * strength), ms);
	}

	/// <summary>Springs go (adding a SpringPosition when it has none) to the local position pos.</summary>
	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null)
			sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		if (!sp.enabled)
		{
			sp.mThreshold = 0f;
			sp.enabled = true;
		}
		return sp;
	}
}
