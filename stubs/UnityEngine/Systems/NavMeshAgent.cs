// Stand-in for UnityEngine.NavMeshAgent, which walks straight toward its destination.
namespace UnityEngine
{
	// Each frame the agent steps toward its destination at its speed, turning at angularSpeed, and
	// stops within stoppingDistance.
	public sealed class NavMeshAgent : Behaviour, ISimulated
	{
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float acceleration = 8f;
		public float stoppingDistance;
		public float radius = 0.5f;
		public float height = 2f;
		public float baseOffset;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public int walkableMask = -1;
		public Vector3 velocity;

		Vector3 target;
		bool pathSet;
		bool stopped;
		bool simulated;
		Vector3 simulatedPosition;
		bool onLink;
		OffMeshLinkData linkData;

		const float ArriveEpsilon = 1e-4f;

		// Where the agent stands on the mesh: its transform less the base offset.
		Vector3 Position { get { return transform.position - new Vector3(0f, baseOffset, 0f); } }

		public Vector3 destination { get { return target; } set { SetDestination(value); } }
		public bool hasPath { get { return pathSet; } }
		/// <summary>
		/// This is always false because the straight path is known at once, whereas Unity may
		/// compute a path over several frames and reports true meanwhile.
		/// </summary>
		public bool pathPending { get { return false; } }
		public float remainingDistance { get { return pathSet ? (target - Position).magnitude : 0f; } }
		public Vector3 steeringTarget { get { return pathSet ? target : Position; } }
		public Vector3 nextPosition { get { return updatePosition || !simulated ? Position : simulatedPosition; } }
		public bool isOnOffMeshLink { get { return onLink; } }
		public OffMeshLinkData currentOffMeshLinkData { get { return linkData; } }

		public NavMeshPath path
		{
			get
			{
				NavMeshPath p = new NavMeshPath();
				if (pathSet)
					p.SetStraight(Position, target);
				return p;
			}
		}

		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
				return false;
			}
			this.target = target;
			pathSet = true;
			// A new path starts the agent again after Stop, as Unity 4's agents do.
			stopped = false;
			return true;
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			return NavMesh.CalculatePath(Position, targetPosition, walkableMask, path);
		}

		public void Stop() { Stop(false); }
		/// <summary>
		/// stopUpdates is ignored here; in Unity, true also stops the agent from updating its
		/// transform's position and rotation.
		/// </summary>
		public void Stop(bool stopUpdates)
		{
			stopped = true;
			velocity = Vector3.zero;
		}

		public void Resume() { stopped = false; }

		public void ResetPath()
		{
			pathSet = false;
			velocity = Vector3.zero;
		}

		public void CompleteOffMeshLink()
		{
			onLink = false;
			linkData = new OffMeshLinkData();
		}

		public void Move(Vector3 offset)
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogError("\"Move\" can only be called on an active agent that has been placed on a NavMesh.");
				return;
			}
			Place(Position + offset);
		}

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition + new Vector3(0f, baseOffset, 0f);
			simulatedPosition = newPosition;
			simulated = true;
			return true;
		}

		void Place(Vector3 position)
		{
			simulatedPosition = position;
			simulated = true;
			if (updatePosition)
				transform.position = position + new Vector3(0f, baseOffset, 0f);
		}

		void ISimulated.Simulate(float deltaTime)
		{
			if (!enabled)
			{
				// A switched-off agent leaves the mesh and forgets its path, as in Unity.
				pathSet = false;
				stopped = false;
				onLink = false;
				velocity = Vector3.zero;
				return;
			}
			Vector3 position = Position;
			simulatedPosition = position;
			simulated = true;
			if (!pathSet || stopped || onLink || deltaTime <= 0f)
			{
				velocity = Vector3.zero;
				return;
			}
			Vector3 toTarget = target - position;
			float distance = toTarget.magnitude;
			float left = distance - stoppingDistance;
			if (left <= ArriveEpsilon || speed <= 0f)
			{
				velocity = Vector3.zero;
				return;
			}
			Vector3 direction = toTarget / distance;
			// Velocity jumps straight to speed, and acceleration, radius and obstacle avoidance
			// are never used, whereas Unity speeds up at acceleration and steers round other
			// agents.
			float step = Mathf.Min(speed * deltaTime, left);
			velocity = direction * (step / deltaTime);
			Place(position + direction * step);
			if (updateRotation)
			{
				Vector3 flat = new Vector3(direction.x, 0f, direction.z);
				if (flat.sqrMagnitude > 1e-8f)
					transform.rotation = RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * deltaTime);
			}
		}

		static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegrees)
		{
			float dot = Mathf.Min(Mathf.Abs(Quaternion.Dot(from, to)), 1f);
			float angle = Mathf.Acos(dot) * 2f * Mathf.Rad2Deg;
			if (angle <= maxDegrees || angle < 1e-3f)
				return to;
			return Quaternion.Slerp(from, to, maxDegrees / angle);
		}
	}
}
