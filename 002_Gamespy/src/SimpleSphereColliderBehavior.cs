/*
 * Gives the simple collision system a collider built from a set of spheres. Each update the
 * spheres are refreshed from the game object, and the combined bounds are grown to cover all of
 * them. Environment tests sweep each sphere from its last center to its current one against the
 * sampled ground height. Object tests pass each active sphere to every candidate collider whose
 * layers match, and the TestAgainstCollisionObject overloads answer such requests from the other
 * side for spheres, cylinders, planes and rectangles. Hits from the environment and object tests
 * go into the shared collision list at collisionCount.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Collision/SimpleSphereColliderBehavior")]
public class SimpleSphereColliderBehavior : SimpleColliderBehavior 
{
	// vars
	public SphereCollisionObject[] sphereCollisionObjects = new SphereCollisionObject[0];
	
	// methods
	public override void InitCollisionObjects()
	{
		for(int i = 0; i < sphereCollisionObjects.Length; i++)
		{
			sphereCollisionObjects[i].Init();
		}
	}
	
	public override void UpdateCollisionObjects()
	{
		for(int i = 0; i < sphereCollisionObjects.Length; i++)
		{
			sphereCollisionObjects[i].Update(gameObject);
		}
	}
	
	public override void UpdateFullBounds()
	{
		// reset bounds
		bounds.center = transform.position;
		bounds.size = Vector3.zero;
		
		// sphere collision objects
		SphereCollisionObject so = null;
		for(int i = 0; i < sphereCollisionObjects.Length; i++)
		{
			so = sphereCollisionObjects[i];
			Vector3 c = so.GetCenter(gameObject);
			// Each sphere is covered by the cube from center minus radius to center plus radius on
			// every axis. Example: center (0, 2, 0) with radius 1 adds the corners (1, 3, 1) and
			// (-1, 1, -1).
			Vector3 h = Vector3.one * so.GetRadius(gameObject);
			bounds.Encapsulate(c + h);
			bounds.Encapsulate(c - h);
		}
	}

	public override Vector3 GetColliderCenter(int index)
	{
		// An index past the end gives the zero vector instead of throwing.
		return ((index < sphereCollisionObjects.Length) ? sphereCollisionObjects[index].Center : Vector3.zero);
	}
	
	public override float GetColliderHeight(int index)
	{
		// The height reported for a sphere is its diameter.
		return ((index < sphereCollisionObjects.Length) ? (sphereCollisionObjects[index].radius * 2.0f) : 0.0f);
	}
	
	protected override bool TestEnvironmentCollision()
	{
		Vector3 center = Vector3.zero;
		Vector3 impact = Vector3.zero;
		
		bool hit = false;
		foreach(SphereCollisionObject sphereObj in sphereCollisionObjects)
		{
			
			// figure out sample frequency
			float dist2 = sphereObj.CenterDelta.sqrMagnitude;
			// Spheres that have not moved since the last update are not tested against the
			// environment.
			if(dist2 > 0.0f)
			{
				// The step count is the squared move length divided by the squared maximum sample
				// spacing, plus one. Example: with that square at 1 and a move of 2 units (dist2
				// 4), sampleSteps is 5, testing at 0.2, 0.4 and so on up to 1.0 along the move.
				// When the count exceeds environmentSampleMax, only one sample at the current
				// center is taken.
				int sampleSteps = (int)(dist2 / SimpleCollision.environmentSampleDistMaxSqr) + 1;
				if(sampleSteps > SimpleCollision.environmentSampleMax)
					sampleSteps = 1;
				float invSteps = (float)sampleSteps;
				float div = 0.0f;
				
				// take test samples
				for(int s = 0; s < sampleSteps; s++)
				{
					// Samples start one step past the last center and end exactly on the current
					// one; the first hit stops sampling for this sphere.
					div = (float)(s + 1) / invSteps;
					center = Vector3.Lerp(sphereObj.CenterLast, sphereObj.Center, div);
					bool sampleHit = TestEnvironmentCollision(center, sphereObj.Radius, ref impact);
					if(sampleHit)
					{
						hit = true;
						// The entry records the height object and the sampled surface normal at
						// the hit sample, so each sphere adds at most one entry.
						collisionList[collisionCount].gameObject = SingletonClass<EnvironmentManager>.Instance.GetHeightObject(center);
						
						collisionList[collisionCount].location = center;
						SingletonClass<EnvironmentManager>.Instance.GetSampledNormal(center, ref collisionList[collisionCount].surfaceNormal);
						collisionList[collisionCount++].active = true;
						
						break;
					}
				}
			}
		
		}
		
		// Returns true if any sphere recorded a hit.
		return hit;
	}
	
	private bool TestEnvironmentCollision(Vector3 center, float radius, ref Vector3 impactNormal)
	{
		float height = 0.0f;
		SingletonClass<EnvironmentManager>.Instance.GetSampledHeight(center, ref height);
		// A hit means the sphere's bottom has dipped below the ground. Example: ground at 0 and
		// radius 0.5 give a limit of 0.5, so a center at y 0.3 hits.
		height += radius;

		if(center.y < height)
		{
			return true;
		}
		
		return false;
	}
	
	protected override bool TestObjectCollision()
	{
		// test against gameobjects, segment check test no tunneling
		bool hit = false;
		int count = collidersToTest.ComponentCount;
		SimpleColliderBehavior collider = null;
		SphereCollisionObject sphereObj = null;
		
		// test against all sphere collision objects
		for(int i = 0; i < sphereCollisionObjects.Length; i++)
		{
			sphereObj = sphereCollisionObjects[i];
			// Inactive spheres are skipped here and in every other test in this class.
			if(!sphereObj.active)
				continue;	// disabled
			
			for(int j = 0; j < count; j++)
			{
				collider = collidersToTest.componentPool[j];
				
				// layer check
				if(SimpleColliderBehavior.LayerTest((int)collisionLayerObject, collider.objectLayer ) || (collider.isTrigger && SimpleColliderBehavior.LayerTest((int)(collider.collisionLayerObject), objectLayer)))
				{
					if(collider == this)
						continue;
					
					// test object to object
					bool objectHit = collider.TestAgainstCollisionObject(sphereObj, ref collisionList[collisionCount]);
					if(objectHit)
					{						
						// whoo hoo
						collisionList[collisionCount++].active = true;
						hit = true;
						// Testing stops once the shared list holds simultaneousCollisionsMax
						// entries.
						if(collisionCount >= SimpleCollision.simultaneousCollisionsMax)
						{
							return hit;	// too many collisions
						}
					}
				}
			}
		}
		return hit;
	}
	
	/// <summary>
	/// distance is compared and written back in world units,
	/// so callers pass in the current nearest distance.
	/// </summary>
	public override bool TestAgainstRay(Ray ray, float length, ref float distance)
	{
		// test against gameobjects
		bool hit = false;
		
		float tEnter = 0.0f;
		float tExit = 0.0f;
		float t = 0.0f;
		
		SphereCollisionObject sphereObj = null;
		for(int i = 0; i < sphereCollisionObjects.Length; i++)
		{
			sphereObj = sphereCollisionObjects[i];
			if(!sphereObj.active)
				continue;	// disabled
			
			// The parameters are fractions along the segment of the given length, so t times
			// length is what gets compared with distance; rayCastHitCount counts only hits that
			// shorten distance.
			sphereObj.RayCastHit = SimpleCollision.SphereLine(sphereObj, ray.origin, ray.origin + ray.direction * length, ref tEnter, ref tExit);
			if(sphereObj.RayCastHit)
			{
				//has an intersect - use smaller
				t = Mathf.Min(tEnter, tExit);
				
				if(t * length < distance)
				{
					distance = t*length;
					hit = true;
					rayCastHitCount++;
				}
			}
		}
		
		return hit;
	}
	
	public override bool TestAgainstCollisionObject(SphereCollisionObject sphereObj, ref SimpleCollision.CollisionInfo info)
	{
		bool hit = false;
		float t0 = 0.0f;
		float t1 = 0.0f;
		SphereCollisionObject sphereObjRecipient = null;
		
		// test against collision objects
		// sphere vs sphere check
		for(int j = 0; j < sphereCollisionObjects.Length; j++)
		{
			sphereObjRecipient = sphereCollisionObjects[j];
			if(!sphereObjRecipient.active)
				continue;	// disabled
			
	        // The first sphere that matches wins; later spheres are not checked.
	        if( SimpleCollision.SphereSphere(sphereObj, sphereObjRecipient, ref t0, ref t1) )
			{
				info.colliderRecipient = this;
				info.collisionObjectRecipient = sphereObj;
				info.collisionObject = sphereObjRecipient;
				info.gameObject = gameObject;
				// The location is the incoming sphere's position at the first contact parameter
				// along its last move. The normal points from this sphere's center toward that
				// location and is not normalized.
				info.location = sphereObj.CenterLast + (sphereObj.CenterDelta * t0);
				info.surfaceNormal = (info.location - sphereObjRecipient.Center);
				
				hit = true;
				break;
			}
		}
		
		return hit;
	}
	
	public override bool TestAgainstCollisionObject(CyliderCollisionObject cylinderObj, ref SimpleCollision.CollisionInfo info)
	{
		bool hit = false;
		float t0 = 0.0f;
		float t1 = 0.0f;
		SphereCollisionObject sphereObj = null;
		// test against collision objects
		// circle vs circle check
		for(int j = 0; j < sphereCollisionObjects.Length; j++)
		{
			sphereObj = sphereCollisionObjects[j];
			if(!sphereObj.active)
				continue;	// disabled
			
	        // The cylinder is first tested as a circle in the horizontal plane, then its vertical
	        // extent, half its height around its center, is checked against the sphere's center
	        // and radius.
	        if( SimpleCollision.CircleCircle(cylinderObj, sphereObj, ref t0, ref t1) )
			{
				// height check
				if(SimpleCollision.BoundsCheck(cylinderObj.Center.y, cylinderObj.Height * 0.5f, sphereObj.Center.y, sphereObj.Radius))
				{
					info.colliderRecipient = this;
					info.collisionObjectRecipient = cylinderObj;
					info.collisionObject = sphereObj;
					info.gameObject = gameObject;
					info.location = sphereObj.CenterLast + (cylinderObj.CenterDelta * t0);
					info.surfaceNormal = (info.location - sphereObj.Center);
					
					hit = true;
					break;
				}
			}
		}	
		return hit;
	}

	public override bool TestAgainstCollisionObject(PlaneCollisionObject planeObj, ref SimpleCollision.CollisionInfo info)
	{
		bool hit = false;
		float t0 = 0.0f;
		SphereCollisionObject sphereObj = null;
		// test against collision objects
		for(int j = 0; j < sphereCollisionObjects.Length; j++)
		{
			sphereObj = sphereCollisionObjects[j];
			if(!sphereObj.active)
				continue;	// disabled
			
	        // Only the path of the sphere's center is tested against the plane, so the radius
	        // plays no part.
	        if( SimpleCollision.OrientedPlaneLineSegment(planeObj, sphereObj.CenterLast, sphereObj.Center, ref t0) )
			{
				info.colliderRecipient = this;
				info.collisionObjectRecipient = planeObj;
				info.collisionObject = sphereObj;
				info.gameObject = gameObject;
				info.location = sphereObj.CenterLast + (sphereObj.CenterDelta * t0);
				info.surfaceNormal = planeObj.Normal;
				
				hit = true;
				break;
			}
		}
		return hit;
	}
	
	public override bool TestAgainstCollisionObject(RectCollisionObject rectangleObj, ref SimpleCollision.CollisionInfo info)
	{
		// test against collision objects
		bool hit = false;
		SphereCollisionObject sphereObj = null;
		// orthorects
		for(int j = 0; j < sphereCollisionObjects.Length; j++)
		{
			sphereObj = sphereCollisionObjects[j];
			if(!sphereObj.active)
				continue;	// disabled
	        // Rectangle hits fill in the colliders and game object but leave location and surface
	        // normal unset in info.
	        if(SimpleCollision.SphereOrientedRect(sphereObj, rectangleObj))
			{
				info.colliderRecipient = this;
				info.collisionObjectRecipient = rectangleObj;
				info.collisionObject = sphereObj;
				info.gameObject = gameObject;
				hit = true;
				break;
			}
		}

		return hit;
	}
	
	public override void SetColliderObjectActive(int index, bool val)
	{
		// Indices past the end are ignored.
		if(index < sphereCollisionObjects.Length)
		{
			sphereCollisionObjects[index].active = val;
		}
	}
	
	public override int GetColliderObjectsCount()
	{
		return sphereCollisionObjects.Length;
	}

	void OnDrawGizmos()
	{
		if(!enabled)
			return;
		
		foreach(SphereCollisionObject sco in sphereCollisionObjects)
		{
			if(sco.display)
			{
				// In edit mode every displayed sphere is drawn; in play mode only active ones are.
				if(!Application.isPlaying || sco.active)
				{
					//  encapsulating sphere
					Gizmos.color = ((sco.RayCastHit || collisionCount > 0) ? Color.red : Color.cyan);
					float r = sco.GetRadius(gameObject);
					Gizmos.DrawWireSphere(sco.GetCenter(gameObject), r);
						
					// collision sphere pool
					if(collisionCount > 0)
					{
						// collisions
						Gizmos.color = Color.red;
						for(int i = 0; i < collisionCount; i++)
						{
							Gizmos.DrawWireSphere(collisionList[i].location, r * 0.5f);
						}
						
						// history
						Gizmos.color = Color.green;
						Gizmos.DrawWireSphere(sco.CenterLast, r / 3.0f);
					}
					
					// clear test flag
					sco.RayCastHit = false;
				}
			}
		}
		DrawBoundsGizmo();
	
	}
	
	
}
