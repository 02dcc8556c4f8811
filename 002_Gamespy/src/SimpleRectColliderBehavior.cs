/*
 * Collider made of oriented boxes. Each RectCollisionObject carries faces as PlaneCollisionObject
 * entries. Init runs once, guarded by facesInitialized, and the bounds enclose every face corner.
 * Object collision offers each active box to eligible pooled colliders under the shared layer rule
 * and cap. Ray queries keep the nearer of two parameters from OrientedRectRay. Sphere and cylinder
 * hits record the pair but no contact point. Boxes never collide with each other or with the
 * environment. Gizmos draw each checked face with its normal.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Collision/SimpleRectColliderBehavior")]
public class SimpleRectColliderBehavior : SimpleColliderBehavior
{
	public RectCollisionObject[] rectCollisionObjects = new RectCollisionObject[0];
	/// <summary>
	/// Set after the first InitCollisionObjects, so later calls, including the one from the gizmo
	/// code, skip Init.
	/// </summary>
	protected bool facesInitialized = false;
    public SimpleRectColliderBehavior()
    {
    }
    public override void InitCollisionObjects()
	{
		if (!facesInitialized) {
			for (int i = 0; i < rectCollisionObjects.Length; i++) {
				rectCollisionObjects[i].Init();
				if (Debug.isDebugBuild) {
					if (rectCollisionObjects[i].extent.x < 0) {
						continue;
                    } else if (rectCollisionObjects[i].extent.y < 0) {
						continue;
					} else if (rectCollisionObjects[i].extent.z < 0) {
						continue;
					}
				}
			}
			facesInitialized = true;
		}
	}
	public override void UpdateCollisionObjects()
	{
        for (int i = 0; i < rectCollisionObjects.Length; i++) {
            rectCollisionObjects[i].Update(gameObject);
        }
	}
    public override void UpdateFullBounds()
    {
        // The bounds restart as a zero-size box at the transform before the face corners are
        // added.
        bounds.center = transform.position;
        bounds.size = Vector3.zero;

        RectCollisionObject rect = null;
        for (int i = 0; i < rectCollisionObjects.Length; i++) {
            rect = rectCollisionObjects[i];
            // Boxes without faces and faces without corner points are skipped; shared corners are
            // enclosed more than once without changing the result.
            if (rect.rectFaces != null) {
                for (int j = 0; j < rect.rectFaces.Length; j++) {
                    PlaneCollisionObject plane = rect.rectFaces[j];
                    if (plane.cornerPoints != null) {
                        for (int k = 0; k < plane.cornerPoints.Length; k++) {
                            bounds.Encapsulate(plane.cornerPoints[k]);
                        }
                    }
                }
            }
        }
    }
    public override Vector3 GetColliderCenter(int index)
    {
        return (index < rectCollisionObjects.Length) ? rectCollisionObjects[index].Center : Vector3.zero;
    }
    public override float GetColliderHeight(int index)
    {
        // Boxes report no height, so every index returns 0.
        return 0;
    }
    protected override bool TestEnvironmentCollision()
    {
        // Boxes never report environment collision.
        return false;
    }
    protected override bool TestObjectCollision()
    {
        bool test = false;

        int componentCount = collidersToTest.ComponentCount;
        SimpleColliderBehavior tObj = null;
        RectCollisionObject rect = null;
        for (int k = 0; k < rectCollisionObjects.Length; k++) {
            rect = rectCollisionObjects[k];
            if (!rect.active) {
                continue;
            }
            for (int i = 0; i < componentCount; i++) {
                tObj = collidersToTest.componentPool[i];
                // The same layer rule as the other colliders applies.
                if (SimpleColliderBehavior.LayerTest((int)collisionLayerObject, tObj.objectLayer) || (tObj.isTrigger && SimpleColliderBehavior.LayerTest((int)tObj.collisionLayerObject, objectLayer))) {
                    if (tObj == this) {
                        continue;
                    }
                    // The other collider writes into the next collisionList slot; only a success
                    // marks it active and advances the count.
                    if (tObj.TestAgainstCollisionObject(rect, ref collisionList[collisionCount])) {
                        collisionList[collisionCount++].active = true;
                        test = true;
                        // Reaching simultaneousCollisionsMax returns at once, leaving the
                        // remaining boxes and colliders untested.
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
        float u0 = 0;
        float u1 = 0;
        float d = 0;
        RectCollisionObject rect = null;
        for (int i = 0; i < rectCollisionObjects.Length; i++) {
            rect = rectCollisionObjects[i];
            if (!rect.active) {
                continue;
            }
            rect.RayCastHit = SimpleCollision.OrientedRectRay(rect, ray, ref u0, ref u1);
            if (rect.RayCastHit) {
                // The smaller of the two parameters is the hit distance; for example, 4 and 2.5
                // keep 2.5, which is compared unscaled against distance.
                d = Mathf.Min(u0, u1);
                if (d < distance) {
                    distance = d;
                    result = true;
                    // This counts once for each nearer box hit, not for every intersection.
                    rayCastHitCount++;
                }
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(SphereCollisionObject sphereObj, ref SimpleCollision.CollisionInfo info)
    {
        bool result = false;
        RectCollisionObject rect = null;
        for (int i = 0; i < rectCollisionObjects.Length; i++) {
            rect = rectCollisionObjects[i];
            if (!rect.active) {
                continue;
            }
            // A sphere hit records which box and sphere met, but sets neither location nor
            // surfaceNormal, so those keep the slot's earlier values.
            if (SimpleCollision.SphereOrientedRect(sphereObj, rect)) {
                info.colliderRecipient = this;
                info.collisionObjectRecipient = sphereObj;
                info.collisionObject = rect;
                info.gameObject = gameObject;
                result = true;
                break;
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(CyliderCollisionObject cylinderObj, ref SimpleCollision.CollisionInfo info)
    {
        bool result = false;
        RectCollisionObject rect = null;
        for (int i = 0; i < rectCollisionObjects.Length; i++) {
            rect = rectCollisionObjects[i];
            if (!rect.active) {
                continue;
            }
            // Cylinders are handled the same way through CylinderOrientedRect, again without a
            // contact point or normal.
            if (SimpleCollision.CylinderOrientedRect(cylinderObj, rect)) {
                info.colliderRecipient = this;
                info.collisionObjectRecipient = cylinderObj;
                info.collisionObject = rect;
                info.gameObject = gameObject;
                result = true;
                break;
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(RectCollisionObject rectangleObj, ref SimpleCollision.CollisionInfo info)
    {
		// Two boxes never collide with each other here.
		return false;
	}
    public override void SetColliderObjectActive(int index, bool val)
    {
        // An index past the end is ignored; a negative one throws.
        if (index < rectCollisionObjects.Length) {
            rectCollisionObjects[index].active = val;
        }
    }
    public override int GetColliderObjectsCount()
    {
        return rectCollisionObjects.Length;
    }
    private void OnDrawGizmos()
    {
        if (!enabled) {
            return;
        }
        // Initialising here lets the editor draw boxes before play has set them up.
        if (!facesInitialized) {
            InitCollisionObjects();
        }
        foreach (RectCollisionObject rObj in rectCollisionObjects) {
            if (rObj.display) {
                if (!Application.isPlaying || rObj.active) {
                    Gizmos.color = rObj.RayCastHit || (collisionCount > 0) ? Color.red : Color.cyan;
                    // Init and Update run again on every draw, whatever the flag says, so the
                    // faces track the transform in the editor.
                    rObj.Init();
                    rObj.Update(gameObject);

                    for (int j = 0; j < RectCollisionObject.NumFaces; j++) {
                        // When face checks are enabled, a face whose activeFaceChecks entry is
                        // false is not drawn; otherwise all NumFaces faces are drawn.
                        if (rObj.FaceChecksEnabled && !rObj.activeFaceChecks[j]) {
                            continue;
                        }
                        // Faces come through the box's indexer; each is outlined by its four
                        // corners, with its normal drawn from its centre.
                        PlaneCollisionObject pObj = rObj[j];
                        Gizmos.DrawLine(pObj.cornerPoints[0], pObj.cornerPoints[1]);
                        Gizmos.DrawLine(pObj.cornerPoints[1], pObj.cornerPoints[2]);
                        Gizmos.DrawLine(pObj.cornerPoints[2], pObj.cornerPoints[3]);
                        Gizmos.DrawLine(pObj.cornerPoints[3], pObj.cornerPoints[0]);

                        Ray r = new Ray(pObj.Center, pObj.Normal);
                        Gizmos.DrawRay(r);
                    }
                    // The flag is cleared per box after all its faces are drawn, so a ray hit
                    // shows red only until the next pass.
                    rObj.RayCastHit = false;
                }
            }
        }
        DrawBoundsGizmo();
    }
}
