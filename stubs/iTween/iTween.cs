// Stand-in for iTween, a third-party Unity tweening library: MoveTo slides an object to a position
// over game time, and Stop ends the slides running on an object.
using UnityEngine;

public class iTween : MonoBehaviour
{
	Vector3 from;
	Vector3 to;
	float duration;
	float elapsed;

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		Stop(target);
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.position;
		tween.to = position;
		tween.duration = time;
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			Destroy(tween);
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		transform.position = Vector3.Lerp(from, to, t);
		if (t >= 1f)
			Destroy(this);
	}
}
