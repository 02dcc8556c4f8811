// Stand-in for Unity's legacy particles (ParticleEmitter, ParticleAnimator, ParticleRenderer): keep their settings and when particles live; draw nothing.
using System;

namespace UnityEngine
{
	// No particle is made: the emitter only knows until when its latest particles live (maxEnergy
	// seconds after they were emitted). While emit is on it emits each frame, or, when one-shot, a
	// burst each time its particles have all died.
	public sealed class ParticleEmitter : Component, ISimulated
	{
		// Prefab fields: emit, minEnergy, maxEnergy, m_OneShot.
		public bool emit = true;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		bool m_OneShot;

		bool hasEmitted;
		float aliveUntil = float.NegativeInfinity;
		float lastTime = float.NegativeInfinity;
		Activation activation;

		internal bool HasEmitted { get { return hasEmitted; } }
		internal bool HasParticles { get { return Time.time < aliveUntil; } }

		void ISimulated.Simulate(float deltaTime)
		{
			float now = Time.time;
			if (Activation.For(this, ref activation).Woke())
			{
				hasEmitted = false;
				aliveUntil = lastTime = float.NegativeInfinity;
			}
			bool hadParticles = lastTime < aliveUntil;
			if (emit && (!m_OneShot || !hadParticles))
			{
				aliveUntil = Math.Max(aliveUntil, now + Math.Max(minEnergy, maxEnergy));
				hasEmitted = true;
			}
			lastTime = now;
		}
	}

	// With autodestruct, the object is destroyed once its emitter has emitted and no particle is left.
	public sealed class ParticleAnimator : Component, ISimulated
	{
		public bool autodestruct;

		void ISimulated.Simulate(float deltaTime)
		{
			if (!autodestruct)
				return;
			ParticleEmitter emitter = GetComponent<ParticleEmitter>();
			if (emitter != null && emitter.HasEmitted && !emitter.HasParticles)
				Destroy(gameObject);
		}
	}

	public sealed class ParticleRenderer : Renderer
	{
	}
}
