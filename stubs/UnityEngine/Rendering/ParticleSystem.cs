// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer: keep their settings and whether and since when they play; emit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// isPlaying and time are worked out when asked, from Time.time: a system that does not loop stops
	// playing once its duration has passed.
	public sealed class ParticleSystem : Component, ISimulated
	{
		// Prefab fields: m_Duration, loop, playOnAwake, startSize.
		public bool loop = true;
		public bool playOnAwake = true;
		public float startSize = 1f;
		float m_Duration = 5f;

		bool playing;
		float playTime;		// the system's time when Time.time read startClock
		float startClock;
		float stoppedTime;
		Activation activation;

		public float duration { get { return m_Duration; } }

		public bool isPlaying { get { Refresh(); return playing; } }

		public float time
		{
			get
			{
				Refresh();
				if (!playing)
					return stoppedTime;
				float t = Elapsed();
				return loop && m_Duration > 0f ? t % m_Duration : Math.Min(t, m_Duration);
			}
			set
			{
				Refresh();
				if (playing)
				{
					playTime = Math.Max(0f, value);
					startClock = Time.time;
					Refresh();
				}
				else
					stoppedTime = Math.Max(0f, value);
			}
		}

		// Play, Stop and Clear reach the systems below this one too, unless withChildren is false.
		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.PlayThis();
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.StopThis();
		}
		// Removes the particles, which are not counted here: whether it plays is left as it was.
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.Refresh();
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren || gameObject == null)
				return new[] { this };
			return gameObject.GetComponentsInChildren<ParticleSystem>(true);
		}

		void PlayThis()
		{
			Refresh();
			if (playing)
				return;
			playing = true;
			playTime = !loop && stoppedTime >= m_Duration ? 0f : stoppedTime;
			startClock = Time.time;
			Refresh();
		}

		void StopThis()
		{
			Refresh();
			playing = false;
			stoppedTime = 0f;
		}

		void ISimulated.Simulate(float deltaTime) { Refresh(); }

		// Plays on awake when the object becomes active, stops when it goes inactive, and stops a
		// system that does not loop once its duration has passed.
		void Refresh()
		{
			Activation tracker = Activation.For(this, ref activation);
			if (tracker.Woke())
			{
				playing = false;
				stoppedTime = 0f;
				if (playOnAwake)
				{
					playing = true;
					playTime = 0f;
					startClock = Time.time;
				}
			}
			else if (!tracker.Active && playing)
			{
				playing = false;
				stoppedTime = 0f;
			}
			if (playing && !loop && Elapsed() >= m_Duration)
			{
				playing = false;
				stoppedTime = m_Duration;
			}
		}

		float Elapsed() { return playTime + Math.Max(0f, Time.time - startClock); }
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public Mesh mesh;
	}
}
