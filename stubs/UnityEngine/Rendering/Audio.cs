// Stand-in for UnityEngine.AudioClip, AudioSource and AudioListener: keep their settings and the play position; sound nothing.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// Unknown for a clip read from a file, so 0 (a clip of length 0 ends as soon as it plays).
		internal int m_Samples;
		internal int m_Frequency;

		internal AudioClip() { }

		public float length { get { return m_Frequency > 0 ? m_Samples / (float)m_Frequency : 0f; } }
		public int frequency { get { return m_Frequency; } }
	}

	// Plays on the real-time clock, as Unity's audio ignores Time.timeScale: isPlaying and time are
	// worked out when asked, from when Play was called, the pitch and the clip's length.
	public sealed class AudioSource : Behaviour, ISimulated
	{
		// Prefab fields: clip, volume, m_Pitch, loop, playOnAwake, priority, rolloffMode.
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public int priority = 128;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		float m_Pitch = 1f;

		enum State { Stopped, Playing, Paused }
		State state;
		float position;		// seconds into the clip when the clock read startClock
		float startClock;	// when playing: the clock time the position counts from (later than now while delayed)
		Activation activation;

		static float Clock { get { return Time.realtimeSinceStartup; } }

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				Refresh();
				if (state == State.Playing)
				{
					position = CurrentPosition();
					startClock = Math.Max(startClock, Clock);
				}
				m_Pitch = value;
			}
		}

		public bool isPlaying { get { Refresh(); return state == State.Playing; } }

		public float time
		{
			get
			{
				Refresh();
				return state == State.Playing ? Wrap(CurrentPosition()) : position;
			}
			set
			{
				Refresh();
				position = Math.Max(0f, value);
				if (state == State.Playing)
					startClock = Math.Max(startClock, Clock);
			}
		}

		// A source already playing starts over; a paused one goes on from where it was paused.
		public void Play()
		{
			Refresh();
			if (clip == null)
			{
				Debug.LogWarning("AudioSource.Play: no audio clip is set on " + name);
				return;
			}
			if (state == State.Playing)
				position = 0f;
			state = State.Playing;
			startClock = Clock;
			Refresh();
		}

		// The delay is a count of samples at 44100 Hz.
		public void Play(ulong delay)
		{
			Play();
			if (state == State.Playing)
				startClock = Clock + delay / 44100f;
		}

		public void Pause()
		{
			Refresh();
			if (state != State.Playing)
				return;
			position = Wrap(CurrentPosition());
			state = State.Paused;
		}

		public void Stop()
		{
			state = State.Stopped;
			position = 0f;
		}

		void ISimulated.Simulate(float deltaTime) { Refresh(); }

		// Plays on awake when the object becomes active, stops when it goes inactive, and ends a clip
		// that is not looped once its length has played.
		void Refresh()
		{
			Activation tracker = Activation.For(this, ref activation);
			if (tracker.Woke())
			{
				Stop();
				if (playOnAwake && clip != null)
				{
					state = State.Playing;
					startClock = Clock;
				}
			}
			else if (!tracker.Active && state != State.Stopped)
				Stop();
			if (state == State.Playing && !loop && CurrentPosition() >= ClipLength)
				Stop();
		}

		float ClipLength { get { return clip == null ? 0f : clip.length; } }
		float CurrentPosition() { return position + Math.Max(0f, Clock - startClock) * Math.Abs(m_Pitch); }
		float Wrap(float t)
		{
			float length = ClipLength;
			return loop && length > 0f ? t % length : t;
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
