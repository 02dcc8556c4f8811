/*
 * Collider built from flat PlaneCollisionObject faces. Init runs once, guarded by
 * planesInitialized; the bounds enclose every face's corner points. Object collision offers each
 * active face to eligible pooled colliders under the shared layer rule and cap. A sphere hits when
 * its centre's path crosses a face. Cylinders, rectangles and the environment never collide with
 * planes here. In the editor, gizmos outline each face and draw its normal.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Collision/SimplePlaneColliderBehavior")]
public class SimplePlaneColliderBehavior : SimpleColliderBehavior
{
	public PlaneCollisionObject[] planeCollisionObjects = new PlaneCollisionObject[0];
	/// <summary>
	/// Set after the first InitCollisionObjects, so later calls skip Init; entries added to the
	/// array afterwards are not initialised there.
	/// </summary>
	protected bool planesInitialized = false;
    public SimplePlaneColliderBehavior()
    {
    }
    public override void InitCollisionObjects()
	{
		if (!planesInitialized) {
			for (int i = 0; i < planeCollisionObjects.Length; i++) {
				planeCollisionObjects[i].Init();
				if (Debug.isDebugBuild) {
					if (planeCollisionObjects[i].extent.x < 0) {
						continue;
					} else if (planeCollisionObjects[i].extent.y < 0) {
						continue;
					}
				}
			}
			planesInitialized = true;
		}
	}
    public override void UpdateCollisionObjects()
	{
        for (int i = 0; i < planeCollisionObjects.Length; i++) {
            planeCollisionObjects[i].Update(gameObject);
        }
	}
    public override void UpdateFullBounds()
    {
        bounds.center = transform.position;
        // The bounds start at the transform and grow to each corner point; a plane whose
        // cornerPoints are still null adds nothing.
        bounds.size = Vector3.zero;

        PlaneCollisionObject plane = null;
        for (int i = 0; i < planeCollisionObjects.Length; i++) {
            plane = planeCollisionObjects[i];
            if (plane.cornerPoints != null) {
                for (int k = 0; k < plane.cornerPoints.Length; k++) {
                    bounds.Encapsulate(plane.cornerPoints[k]);
                }
            }
        }
    }
    public override Vector3 GetColliderCenter(int index)
    {
        return (index < planeCollisionObjects.Length) ? planeCollisionObjects[index].Center : Vector3.zero;
    }
    public override float GetColliderHeight(int index)
    {
        // Planes have no height, so every index, even an invalid one, returns 0.
        return 0;
    }
    protected override bool TestEnvironmentCollision()
	{
		return false;
	}
	protected override bool TestObjectCollision()
	{
		bool test = false;

        int componentCount = collidersToTest.ComponentCount;
        SimpleColliderBehavior tObj = null;
        PlaneCollisionObject plane = null;
        for (int k = 0; k < planeCollisionObjects.Length; k++) {
            plane = planeCollisionObjects[k];
            if (!plane.active) {
                continue;
            }
            for (int i = 0; i < componentCount; i++) {
                tObj = collidersToTest.componentPool[i];
                // The layer rule matches the other colliders: this mask against the other's layer,
                // or a trigger's mask against this layer.
                if (SimpleColliderBehavior.LayerTest((int)collisionLayerObject, tObj.objectLayer) || (tObj.isTrigger && SimpleColliderBehavior.LayerTest((int)tObj.collisionLayerObject, objectLayer))) {
                    if (tObj == this) {
                        continue;
                    }
                    // Success claims the next collisionList slot; the cap below stops the loop
                    // before the list overflows.
                    if (tObj.TestAgainstCollisionObject(plane, ref collisionList[collisionCount])) {
                        collisionList[collisionCount++].active = true;
                        test = true;
                        if (collisionCount >= SimpleCollision.simultaneousCollisionsMax) {
                            return test;
                        }
                    }
                }
            }
        }
		return test;
	}
    public override bool TestAgainstRay(Ray ray, float length, ref float distance)
    {
        bool result = false;
        float u = 0;
        PlaneCollisionObject face = null;
        for (int i = 0; i < planeCollisionObjects.Length; i++) {
            face = planeCollisionObjects[i];
            if (!face.active) {
                continue;
            }
            face.RayCastHit = SimpleCollision.OrientedPlaneRay(face, ray, ref u);
            if (face.RayCastHit) {
                // u from OrientedPlaneRay is compared with distance as it stands, with no scaling
                // by length as in the cylinder collider.
                if (u < distance) {
                    distance = u;
                    result = true;
                    rayCastHitCount++;
                }
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(SphereCollisionObject sphereObj, ref SimpleCollision.CollisionInfo info)
    {
        bool result = false;
        float u = 0;
        PlaneCollisionObject face = null;
        for (int i = 0; i < planeCollisionObjects.Length; i++) {
            face = planeCollisionObjects[i];
            if (!face.active) {
                continue;
            }
            // Only the sphere centre's move from CenterLast to Center is tested; the radius is not
            // passed, so a sphere that reaches the plane without its centre crossing is not
            // reported here.
            if (SimpleCollision.OrientedPlaneLineSegment(face, sphereObj.CenterLast, sphereObj.Center, ref u)) {
                info.colliderRecipient = this;
                info.collisionObjectRecipient = sphereObj;
                info.collisionObject = face;
                info.gameObject = gameObject;
                info.location = sphereObj.CenterLast + sphereObj.CenterDelta * u;
                // The normal is the face's own Normal, unlike the cylinder collider, which derives
                // it from the contact point.
                info.surfaceNormal = face.Normal;
                result = true;
                break;
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(CyliderCollisionObject cylinderObj, ref SimpleCollision.CollisionInfo info)
    {
        // Cylinders never collide with planes here.
        return false;
    }
    /// <summary>
    /// Nor do rectangles.
    /// </summary>
    public override bool TestAgainstCollisionObject(RectCollisionObject rectangleObj, ref SimpleCollision.CollisionInfo info)
    {
		return false;
	}
    public override void SetColliderObjectActive(int index, bool val)
    {
        if (index < planeCollisionObjects.Length) {
            planeCollisionObjects[index].active = val;
        }
    }
    public override int GetColliderObjectsCount()
    {
        return planeCollisionObjects.Length;
    }
    private void OnDrawGizmos()
    {
        if (!enabled) {
            return;
        }
        foreach (PlaneCollisionObject pObj in planeCollisionObjects) {
            if (pObj.display) {
                // In the editor every displayed plane is drawn; while playing, only the active
                // ones are.
                if (!Application.isPlaying || pObj.active) {
                    // Red marks a ray hit or any collision recorded this frame; otherwise the
                    // colour is cyan.
                    Gizmos.color = pObj.RayCastHit || (collisionCount > 0) ? Color.red : Color.cyan;
                    // Init and Update run on each draw, so the corners follow the transform even
                    // when not playing.
                    pObj.Init();
                    pObj.Update(gameObject);

                    // The outline joins corners 0 to 3 in order, so cornerPoints must hold at
                    // least four.
                    Gizmos.DrawLine(pObj.cornerPoints[0], pObj.cornerPoints[1]);
                    Gizmos.DrawLine(pObj.cornerPoints[1], pObj.cornerPoints[2]);
                    Gizmos.DrawLine(pObj.cornerPoints[2], pObj.cornerPoints[3]);
                    Gizmos.DrawLine(pObj.cornerPoints[3], pObj.cornerPoints[0]);

                    Ray r = new Ray(pObj.Center, pObj.Normal);
                    Gizmos.DrawRay(r);
                    // RayCastHit is cleared after drawing, so a ray hit shows red only until the
                    // next gizmo pass.
                    pObj.RayCastHit = false;
                }
            }
        }
        DrawBoundsGizmo();
    }
}
