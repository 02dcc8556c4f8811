// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip: keep the clips, their states and play times; move nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Prefab fields: objectName (the name), m_Length (seconds; 0 when unknown, so the clip ends
		// as soon as it plays), wrapMode.
		public WrapMode wrapMode;
		float m_Length;

		public float length { get { return m_Length; } }
	}

	// A state's time runs on Time.time from when it was last set, at the state's speed, and is worked
	// out when asked. It grows past the clip's length, except in wrap mode Once (or Default with the
	// Animation's wrap mode Once or Default), where the state stops and rewinds at the clip's end.
	public sealed class AnimationState
	{
		internal readonly Animation animation;
		readonly AnimationClip clipRef;
		bool playing;
		float baseTime;		// the state's time when Time.time read baseClock
		float baseClock;
		float m_Speed = 1f;
		public WrapMode wrapMode;

		internal AnimationState(Animation animation, AnimationClip clip)
		{
			this.animation = animation;
			clipRef = clip;
			wrapMode = clip.wrapMode;
		}

		public string name { get { return clipRef.name; } }
		public AnimationClip clip { get { return clipRef; } }
		public float length { get { return clipRef.length; } }

		public bool enabled
		{
			get { Refresh(); return playing; }
			set
			{
				Rebase(CurrentTime());
				playing = value;
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Rebase(CurrentTime());
				m_Speed = value;
			}
		}

		// The speed in clip lengths per second.
		public float normalizedSpeed
		{
			get { return length > 0f ? m_Speed / length : 0f; }
			set { speed = value * length; }
		}

		public float time
		{
			get { return CurrentTime(); }
			set { Rebase(value); }
		}

		// A clip of length 0 is always at its end: 1 played forwards, 0 played backwards.
		public float normalizedTime
		{
			get
			{
				float t = CurrentTime();
				return length > 0f ? t / length : (m_Speed >= 0f ? 1f : 0f);
			}
			set { time = value * length; }
		}

		float CurrentTime()
		{
			Refresh();
			return playing ? baseTime + (Time.time - baseClock) * m_Speed : baseTime;
		}

		void Rebase(float value)
		{
			Refresh();
			baseTime = value;
			baseClock = Time.time;
		}

		void Refresh()
		{
			if (!playing)
				return;
			WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : animation.wrapMode;
			if (mode != WrapMode.Once && mode != WrapMode.Default)
				return;
			float t = baseTime + (Time.time - baseClock) * m_Speed;
			if (m_Speed >= 0f ? t >= length : t <= 0f)
				Stop();
		}

		internal void Stop()
		{
			playing = false;
			baseTime = 0f;
			baseClock = Time.time;
		}
	}

	public sealed class Animation : Behaviour, ISimulated
	{
		// Prefab fields: clip (the default clip), m_Animations (every clip), playAutomatically,
		// wrapMode, cullingType.
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public AnimationCullingType cullingType = AnimationCullingType.AlwaysAnimate;
		AnimationClip[] m_Animations = new AnimationClip[0];

		// One state per clip, made when first needed. A copy made by Instantiate shares the original's
		// list, so it makes its own, new from the clips, as Unity's copy starts.
		List<AnimationState> states;
		Activation activation;

		List<AnimationState> States
		{
			get
			{
				if (states != null && (states.Count == 0 || ReferenceEquals(states[0].animation, this)))
					return states;
				List<AnimationState> list = new List<AnimationState>();
				foreach (AnimationClip c in m_Animations)
					if (c != null && Find(list, c.name) == null)
						list.Add(new AnimationState(this, c));
				if (clip != null && Find(list, clip.name) == null)
					list.Add(new AnimationState(this, clip));
				return states = list;
			}
		}

		static AnimationState Find(List<AnimationState> list, string name)
		{
			foreach (AnimationState s in list)
				if (s.name == name)
					return s;
			return null;
		}

		public AnimationState this[string name]
		{
			get
			{
				Wake();
				return Find(States, name);
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// Stops the other states (all states are in one layer, so both modes stop them all), then plays
		// the state from its time: a state already playing goes on without rewinding.
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in States)
				if (s != target)
					s.Stop();
			if (!target.enabled)
				target.enabled = true;
			return true;
		}

		// Stops and rewinds every state.
		public void Stop()
		{
			Wake();
			foreach (AnimationState s in States)
				s.Stop();
		}

		// Poses nothing.
		public void Sample() { Wake(); }

		void ISimulated.Simulate(float deltaTime) { Wake(); }

		// Plays the default clip when the object becomes active, if playAutomatically.
		void Wake()
		{
			if (!Activation.For(this, ref activation).Woke() || !playAutomatically || clip == null)
				return;
			AnimationState main = Find(States, clip.name);
			foreach (AnimationState s in States)
				if (s != main)
					s.Stop();
			main.enabled = true;
		}
	}
}
