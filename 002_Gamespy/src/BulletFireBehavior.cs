/*
 * Fires bullets, or hands each shot to an alternate attack, through a muzzle controller while
 * shooting, with a staged heat system that can block firing until the weapon has cooled fully.
 * StartAttacking sets a flag that LateUpdate checks each frame. LateUpdate adds or removes heat,
 * fires any muzzle that is ready when not overheated, and tints the matched materials by heat.
 * After StopAttacking, LateUpdate cools the weapon and polls the muzzle timers to decide when
 * Attacking turns false. The overheated state is also exposed as numeric variable index 2, with
 * lower indices left to the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/Combat/BulletFireBehavior")]
public class BulletFireBehavior : AttackBehaviorInterface
{
	protected enum BulletFireStateVariables
	{
		OverHeated = 2,
		VariableCount = 3
	}

	public MuzzleController muzzleController;

	public EntitySpawnManager bulletManager;

	public AttackBehaviorInterface alternateAttackInterface;

	public TargetingBehaviorInterface targetingInterface;

	public Transform firingDirectionNode;

	/// <summary>
	/// Degrees. RotateTowards gets it converted to radians, and a value of zero or below turns aim
	/// correction off.
	/// </summary>
	public float angleAdjustmentMax = 65f;

	public bool restrictAngleAdjustToYAxis = true;

	public bool disableAngleAdjust;

	public bool resetFireDelayOnAttackStop;

	/// <summary>
	/// Used only when positive, so the default of -1 keeps the spawned bullet's own speed.
	/// </summary>
	public float bulletSpeed = -1f;

	public MultiAudioObject fireAudio;

	public float overHeatUnitsPerSecond;

	/// <summary>
	/// Ascending heat thresholds, one per stage. An empty array turns heating, cooling and tinting
	/// off, and OverHeated then always reads false.
	/// </summary>
	public float[] overHeatStageLimits;

	/// <summary>
	/// Indexed by the current stage, which never goes above overHeatStageLimits.Length - 2, so it
	/// needs at least Length - 1 entries.
	/// </summary>
	public float[] coolDownUnitsPerSecond;

	public Material overHeatMaterial;

	public Color overHeatColor = Color.red;

	public MultiAudioObject overHeatFireAudioClip;

	private int overHeatStage;

	private float heat;

	private bool shooting;

	private bool waitingForMuzzles;

	/// <summary>
	/// Holds per-renderer copies made by Renderer.material, so the tint stays on this object.
	/// OnDestroy destroys these copies.
	/// </summary>
	private List<Material> overHeadMaterials;

	private bool overHeated;

	/// <summary>
	/// Stays true after stopping while waitingForMuzzles is set, that is, until the muzzle timers
	/// report finished.
	/// </summary>
	public override bool Attacking => shooting || waitingForMuzzles;

	public override bool OverHeated
	{
		get
		{
			if (overHeatStageLimits.Length > 0)
			{
				return overHeated;
			}
			return false;
		}
	}

	public override TargetingBehaviorInterface TargetingInterface
	{
		get
		{
			return targetingInterface;
		}
		set
		{
			targetingInterface = value;
		}
	}

	public float FiringCycleTime
	{
		get
		{
			if (muzzleController != null)
			{
				return muzzleController.FiringCycleTime;
			}
			return 0f;
		}
	}

	public override int ExposedVariablesCount => 3;

	private void Start()
	{
		if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref fireAudio);
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref overHeatFireAudioClip);
		}
		heat = 0f;
		overHeatStage = 0;
		overHeated = false;
		if (bulletManager != null)
		{
			bulletManager.RemoveOldestIfExhausted = true;
		}
		overHeadMaterials = new List<Material>();
		// Without an overheat material the list stays empty and no renderers are tinted.
		if (!(overHeatMaterial != null))
		{
			return;
		}
		SkinnedMeshRenderer[] componentsInChildren = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren)
		{
			// Matches on the shared material's name containing the overheat material's name.
			// Instance copies are collected only for the matching renderers.
			if (skinnedMeshRenderer.sharedMaterial.name.Contains(overHeatMaterial.name))
			{
				overHeadMaterials.Add(skinnedMeshRenderer.material);
			}
		}
		MeshRenderer[] componentsInChildren2 = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in componentsInChildren2)
		{
			if (meshRenderer.sharedMaterial.name.Contains(overHeatMaterial.name))
			{
				overHeadMaterials.Add(meshRenderer.material);
			}
		}
	}

	private void LateUpdate()
	{
		if (shooting)
		{
			if (overHeatStageLimits.Length > 0)
			{
				// While overheated, each frame cools instead of heating, and the overheat sound
				// keeps being requested until cooling clears the flag.
				if (OverHeated)
				{
					CoolDown();
					if (SingletonMonoBehavior<AudioPlayer>.Instance != null && OverHeated)
					{
						SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref overHeatFireAudioClip);
					}
				}
				else
				{
					AddHeat();
				}
			}
			// Rechecks shooting because cooling to zero calls StopAttacking, which clears
			// shooting. Without this check a stopped weapon would fire one more frame.
			if (!OverHeated && shooting)
			{
				muzzleController.UpdateShooting();
				FireBullet();
			}
		}
		else
		{
			if (overHeatStageLimits.Length > 0)
			{
				CoolDown();
			}
			// Attacking stays true while UpdateTimers returns false.
			waitingForMuzzles = !muzzleController.UpdateTimers();
		}
		if (overHeatStageLimits.Length > 0 && overHeatMaterial != null)
		{
			// Heat as a fraction of the last limit, capped at 1. For limits {10,20,30} and heat 15
			// this gives 0.5, a colour halfway from white to overHeatColor.
			float num = heat / overHeatStageLimits[overHeatStageLimits.Length - 1];
			num = ((num > 1f) ? 1f : num);
			Color color = Color.Lerp(Color.white, overHeatColor, num);
			for (int i = 0; i < overHeadMaterials.Count; i++)
			{
				overHeadMaterials[i].color = color;
			}
		}
	}

	private void OnDestroy()
	{
		if (overHeadMaterials != null)
		{
			for (int i = 0; i < overHeadMaterials.Count; i++)
			{
				if (overHeadMaterials[i] != null)
				{
					SingletonMonoBehavior<Loader>.Instance.DestroyObject(overHeadMaterials[i]);
				}
			}
			overHeadMaterials.Clear();
		}
	}

	private void AddHeat()
	{
		heat += overHeatUnitsPerSecond * Time.deltaTime;
		// Moves up at most one stage per frame. With limits {10,20,30}, heat above 10 moves stage
		// 0 to 1. Heat above 20 moves it to 2, which equals Length - 1, so the stage steps back to
		// 1 and the weapon overheats. The last limit only scales the tint.
		if (heat > overHeatStageLimits[overHeatStage] && overHeatStage < overHeatStageLimits.Length - 1)
		{
			overHeatStage++;
			if (overHeatStage >= overHeatStageLimits.Length - 1)
			{
				overHeatStage--;
				overHeated = true;
				if ((bool)alternateAttackInterface)
				{
					alternateAttackInterface.StopAttacking();
				}
				if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
				{
					SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref fireAudio);
					SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref overHeatFireAudioClip);
				}
			}
		}
	}

	private void CoolDown()
	{
		if (!(heat > 0f))
		{
			return;
		}
		// Cooling uses the rate for the current stage.
		heat -= coolDownUnitsPerSecond[overHeatStage] * Time.deltaTime;
		if (heat < 0f)
		{
			heat = 0f;
			overHeated = false;
			// The overheat flag clears only once heat falls below zero, so the lockout lasts
			// through every stage. Shooting then stops, and firing starts again only on a new
			// StartAttacking.
			StopAttacking();
			if ((bool)SingletonMonoBehavior<AudioPlayer>.Instance)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref overHeatFireAudioClip);
			}
		}
		// Drops at most one stage per call, once heat is below the threshold that led into the
		// current stage.
		if (overHeatStage > 0 && heat < overHeatStageLimits[overHeatStage - 1])
		{
			overHeatStage--;
		}
	}

	public override bool CanAttack()
	{
		if (muzzleController != null && muzzleController.CanFire())
		{
			return !OverHeated;
		}
		return false;
	}

	public override void StartAttacking()
	{
		if (!shooting)
		{
			shooting = true;
		}
	}

	public override void StopAttacking()
	{
		// With resetFireDelayOnAttackStop false, the muzzles keep their fire-rate delay and
		// Attacking stays true until it runs out.
		OnStopAttacking(!resetFireDelayOnAttackStop);
	}

	private void OnStopAttacking(bool waitForFireRate)
	{
		if (shooting)
		{
			if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref fireAudio);
				SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref overHeatFireAudioClip);
			}
			muzzleController.ResetMuzzles(waitForFireRate);
			shooting = false;
			waitingForMuzzles = waitForFireRate;
			if ((bool)alternateAttackInterface)
			{
				alternateAttackInterface.StopAttacking();
			}
		}
	}

	private void FireBullet()
	{
		// Sequential mode fires at most one muzzle per frame, whichever Fire() accepts. Otherwise
		// every muzzle index is tried in turn.
		if (muzzleController.sequentialFire)
		{
			if (muzzleController.Fire())
			{
				Vector3 bulletDirection = ((firingDirectionNode != null) ? firingDirectionNode.forward : muzzleController.GetMuzzleDirection());
				if (!disableAngleAdjust)
				{
					bulletDirection = OrientBulletDirectionAtTarget(muzzleController.GetMuzzlePosition(), bulletDirection);
				}
				FireBullet(muzzleController.GetMuzzleNode(), bulletDirection);
				muzzleController.DoMuzzleFlash();
			}
		}
		else
		{
			// A set firingDirectionNode gives one shared direction for all muzzles. Otherwise each
			// muzzle's own direction is used.
			Vector3 vector = ((firingDirectionNode != null) ? firingDirectionNode.forward : Vector3.zero);
			for (int i = 0; i < muzzleController.muzzles.Length; i++)
			{
				if (!muzzleController.Fire(i))
				{
					continue;
				}
				if (firingDirectionNode == null)
				{
					vector = muzzleController.GetMuzzleDirection(i);
				}
				if (!disableAngleAdjust)
				{
					vector = OrientBulletDirectionAtTarget(muzzleController.GetMuzzlePosition(i), vector);
				}
				FireBullet(muzzleController.GetMuzzleNode(i), vector);
				muzzleController.DoMuzzleFlash(i);
			}
		}
	}

	private Vector3 OrientBulletDirectionAtTarget(Vector3 origin, Vector3 direction)
	{
		if (targetingInterface != null && targetingInterface.HasValidTarget() && angleAdjustmentMax > 0f)
		{
			if (!restrictAngleAdjustToYAxis)
			{
				Vector3 normalized = (targetingInterface.GetTargetPosition() - origin).normalized;
				// Turns the direction toward the target by at most angleAdjustmentMax. Passing 1
				// as the magnitude limit lets the length change to match the target direction.
				direction = Vector3.RotateTowards(direction, normalized, (float)Math.PI / 180f * angleAdjustmentMax, 1f);
			}
			else
			{
				float yAxisAngle = GetYAxisAngle(direction);
				float yAxisAngle2 = GetYAxisAngle((targetingInterface.GetTargetPosition() - origin).normalized);
				// Compares pitch sizes only. With a barrel pitch of 10, a target pitch of -80 and
				// a maximum of 65, the difference 70 exceeds 65 by 5, so the target pitch becomes
				// -75.
				float num = Mathf.Abs(yAxisAngle2) - Mathf.Abs(yAxisAngle);
				if (num > angleAdjustmentMax)
				{
					if (yAxisAngle2 > 0f)
					{
						yAxisAngle2 -= num - angleAdjustmentMax;
					}
					else
					{
						yAxisAngle2 += num - angleAdjustmentMax;
					}
				}
				direction.y = 0f;
				Vector3 vector = direction;
				// Builds the axis (z, 0, -x), which is horizontal and perpendicular to the
				// flattened direction. For forward (0,0,1) this gives right (1,0,0), and a
				// positive angle then tilts the direction down.
				vector.y = 0f - vector.x;
				vector.x = vector.z;
				vector.z = vector.y;
				vector.y = 0f;
				vector.Normalize();
				// Rotates the horizontal direction by the target pitch, which is absolute rather
				// than relative to the barrel because the barrel pitch is flattened above.
				return Quaternion.AngleAxis(yAxisAngle2, vector) * direction;
			}
		}
		return direction;
	}

	/// <summary>
	/// Returns the pitch in degrees, from 0 to 90 in size: positive when pointing below the horizon
	/// and negative when pointing above it.
	/// </summary>
	private float GetYAxisAngle(Vector3 direction)
	{
		Vector3 from = direction;
		from.y = 0f;
		float num = Vector3.Angle(direction, from);
		if (direction.y > 0f)
		{
			num = 0f - num;
		}
		return num;
	}

	private void FireBullet(Transform origin, Vector3 direction)
	{
		if ((bool)alternateAttackInterface)
		{
			// Damage values are copied only when hitPoints is positive. A harmless weapon still
			// fires, but with zero damage.
			if (damageInfo.hitPoints > 0f)
			{
				alternateAttackInterface.damageInfo.AssignBaseValues(damageInfo);
			}
			alternateAttackInterface.Owner = owner;
			if (harmless)
			{
				alternateAttackInterface.damageInfo.hitPoints = 0f;
			}
			alternateAttackInterface.StartAttacking(origin, direction);
		}
		else
		{
			// The spawned entity may be a Bullet or an Actor, and each gets its own owner and
			// damage setup.
			Entity entity = bulletManager.SpawnEntity(origin.position, direction);
			Bullet bullet = entity as Bullet;
			if ((bool)bullet)
			{
				if (damageInfo.hitPoints > 0f)
				{
					bullet.ConfigureDamageInfo(damageInfo);
				}
				bullet.Owner = owner;
				if (harmless)
				{
					bullet.SetDamage(0f);
				}
				if (bulletSpeed > 0f)
				{
					bullet.speedMax = bulletSpeed;
					bullet.Speed = bulletSpeed;
				}
			}
			else
			{
				Actor actor = entity as Actor;
				if ((bool)actor)
				{
					actor.SetDamageOwner(owner);
					if (actor.ShieldRing != null)
					{
						ShieldRingSettings settings = null;
						if (SingletonMonoBehavior<GameplayManager>.InstanceExists && SingletonMonoBehavior<GameplayManager>.Instance.MissionSettings != null)
						{
							settings = SingletonMonoBehavior<GameplayManager>.Instance.MissionSettings.shieldRingSettings;
						}
						actor.ShieldRing.SpawnEntity(damageInfo.shieldRingType, settings);
					}
				}
			}
		}
		// The fire sound plays once for each shot on both paths.
		if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref fireAudio);
		}
	}

	public override void InactiveUpdate()
	{
		// Lets heat go down while this behaviour is not being updated as the active attack.
		if (overHeatStageLimits.Length > 0)
		{
			CoolDown();
		}
	}

	public override string GetVariableName(int index)
	{
		// Only index 2 is named here. Any other index goes to the base class.
		if (index >= 2 && index < 3)
		{
			return ((BulletFireStateVariables)index).ToString();
		}
		return base.GetVariableName(index);
	}

	public override int GetVariableIndex(string variableName)
	{
		for (int i = 2; i < 3; i++)
		{
			if (((BulletFireStateVariables)i).ToString() == variableName)
			{
				return i;
			}
		}
		return base.GetVariableIndex(variableName);
	}

	public override Type GetVariableType(int index)
	{
		switch ((BulletFireStateVariables)index)
		{
		case BulletFireStateVariables.OverHeated:
			return typeof(int);
		default:
			return base.GetVariableType(index);
		}
	}

	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		switch ((BulletFireStateVariables)index)
		{
		case BulletFireStateVariables.OverHeated:
			// Reports the overheated state as 1 or 0.
			numericValue = (OverHeated ? 1 : 0);
			return true;
		default:
			return base.GetNumericVariableValue(index, out numericValue);
		}
	}
}
