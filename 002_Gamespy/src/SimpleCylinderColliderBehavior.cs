/*
 * Cylinder-shaped collider that keeps an array of CyliderCollisionObject entries and implements
 * the SimpleColliderBehavior overrides for them. Each active cylinder is offered to every pooled
 * collider in collidersToTest that passes the layer rule, and successes fill the shared
 * collisionList up to simultaneousCollisionsMax. Ray, sphere and cylinder queries first test the
 * shape's circle, then check that the vertical spans overlap. Rectangle queries go through
 * CylinderOrientedRect, and environment collision is never reported.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Collision/SimpleCylinderColliderBehavior")]
public class SimpleCylinderColliderBehavior : SimpleColliderBehavior
{
	/// <summary>
	/// Empty by default: then every loop does nothing, the bounds stay a zero-size box at the
	/// transform, and every test returns false.
	/// </summary>
	public CyliderCollisionObject[] cylinderCollisionOjbects = new CyliderCollisionObject[0];
    public SimpleCylinderColliderBehavior()
    {
    }
    public override void InitCollisionObjects()
    {
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            // This collider has no initialised flag, unlike the plane and rect colliders, so each
            // call re-runs Init on every entry.
            cylinderCollisionOjbects[i].Init();
            if (Debug.isDebugBuild) {
                if (cylinderCollisionOjbects[i].radius < 0) {
                    continue;
                }
                if (cylinderCollisionOjbects[i].height < 0) {
                    continue;
                }
            }
        }
    }
    public override void UpdateCollisionObjects()
    {
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            cylinderCollisionOjbects[i].Update(gameObject);
        }
    }
    public override void UpdateFullBounds()
    {
        // The bounds restart as a zero-size box at the transform position, so the pivot always
        // stays inside them, even when every cylinder is offset.
        bounds.center = transform.position;
        bounds.size = Vector3.zero;

        CyliderCollisionObject cc = null;
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            cc = cylinderCollisionOjbects[i];
            Vector3 c = cc.GetCenter(gameObject);
            // Each cylinder adds a box reaching its radius on x and z and its full height on y
            // either side of its centre; centre (0,1,0), radius 1 and height 2 add (1,3,1) and
            // (-1,-1,-1).
            Vector3 e = Vector3.one * cc.GetRadius(gameObject);
            e.y = cc.GetHeight(gameObject);
            bounds.Encapsulate(c + e);
            bounds.Encapsulate(c - e);
        }
    }
    public override Vector3 GetColliderCenter(int index)
    {
        // Only the upper bound is checked: an index at or past the length yields Vector3.zero,
        // while a negative index throws.
        return (index < cylinderCollisionOjbects.Length) ? cylinderCollisionOjbects[index].Center : Vector3.zero;
    }
    public override float GetColliderHeight(int index)
    {
        // The height comes from GetHeight(gameObject), whereas the centre above is the entry's
        // stored Center.
        return (index < cylinderCollisionOjbects.Length) ? cylinderCollisionOjbects[index].GetHeight(gameObject) : 0;
    }
    protected override bool TestEnvironmentCollision()
    {
        // Cylinder colliders never report environment hits; they are found only through object
        // collision and through queries from other colliders.
        return false;
    }
	protected override bool TestObjectCollision()
	{
		bool test = false;

        int componentCount = collidersToTest.ComponentCount;
        SimpleColliderBehavior tObj = null;
        CyliderCollisionObject cc = null;
        for (int k = 0; k < cylinderCollisionOjbects.Length; k++) {
            cc = cylinderCollisionOjbects[k];
            if (!cc.active) {
                continue;
            }
            for (int i = 0; i < componentCount; i++) {
                tObj = collidersToTest.componentPool[i];
                // A pair counts if this collider's mask includes the other's layer, or if the
                // other is a trigger whose mask includes this layer. So a trigger can register
                // this object even when this mask ignores it.
                if (SimpleColliderBehavior.LayerTest((int)collisionLayerObject, tObj.objectLayer) || (tObj.isTrigger && SimpleColliderBehavior.LayerTest((int)tObj.collisionLayerObject, objectLayer))) {
                    if (tObj == this) {
                        continue;
                    }
                    // The other collider fills the next free collisionList slot; the slot is
                    // marked active and collisionCount advances only when that test succeeds.
                    if (tObj.TestAgainstCollisionObject(cc, ref collisionList[collisionCount])) {
                        collisionList[collisionCount++].active = true;
                        test = true;
                        // Stopping at simultaneousCollisionsMax keeps collisionCount inside
                        // collisionList; with a limit of 4, the fourth hit returns at once and the
                        // remaining pairs go untested.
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
        // distance is both input and output: it holds the nearest hit so far, which the caller
        // seeds, and a hit counts only when it is nearer.
        bool result = false;
        float rayCollisionU0 = 0;
        float rayCollisionU1 = 0;
        float d = 0;
        CyliderCollisionObject cc = null;
        // delta spans the whole queried segment, so CircleLine's parameters run from 0 at the ray
        // origin to 1 at its far end.
        Vector3 delta = ray.direction * length;
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            cc = cylinderCollisionOjbects[i];
            if (!cc.active) {
                continue;
            }
            cc.RayCastHit = SimpleCollision.CircleLine(cc, ray.origin, ray.origin + delta, ref rayCollisionU0, ref rayCollisionU1);
            if (cc.RayCastHit) {
                Vector3 start = ray.origin + delta * rayCollisionU0;
                // The exit parameter is clamped to 1, so the height check only considers the part
                // of the crossing inside the segment.
                Vector3 end = ray.origin + delta * Mathf.Min(rayCollisionU1, 1f);
                // A hit counts when the vertical span of the circle crossing overlaps half the
                // height around the centre.
                if (Mathf.Min(start.y, end.y) <= cc.Center.y + cc.Height / 2 && Mathf.Max(start.y, end.y) >= cc.Center.y - cc.Height / 2) {
                    // The comparison and the stored distance both use d * length.
                    // Length 10 and d 0.3 store 3.
                    d = Mathf.Min(rayCollisionU0, rayCollisionU1);
                    if (d * length < distance) {
                        distance = d * length;
                        result = true;
                        // rayCastHitCount grows once for each nearer hit, so several cylinders can
                        // add to it in one call.
                        rayCastHitCount++;
                    }
                } else {
                    // A crossing outside the height band clears RayCastHit, so this cylinder is
                    // not treated as struck.
                    cc.RayCastHit = false;
                }
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(SphereCollisionObject sphereObj, ref SimpleCollision.CollisionInfo info)
    {
        bool result = false;
        float u0 = 0;
        float u1 = 0;
        CyliderCollisionObject cc = null;
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            cc = cylinderCollisionOjbects[i];
            if (!cc.active) {
                continue;
            }
            // The sphere must overlap the circle, and its centre height plus or minus its radius
            // must meet the cylinder's half-height span; the first cylinder that passes fills info
            // and ends the loop.
            if (SimpleCollision.CircleCircle(sphereObj, cc, ref u0, ref u1)) {
                if (SimpleCollision.BoundsCheck(cc.Center.y, cc.Height / 2, sphereObj.Center.y, sphereObj.Radius)) {
                    info.colliderRecipient = this;
                    info.collisionObjectRecipient = sphereObj;
                    info.collisionObject = cc;
                    info.gameObject = gameObject;
                    // The contact lies on the sphere's move, u0 of the way along CenterDelta from
                    // CenterLast; surfaceNormal points from the cylinder centre to it and is not
                    // normalised.
                    info.location = sphereObj.CenterLast + sphereObj.CenterDelta * u0;
                    info.surfaceNormal = info.location - cc.Center;
                    result = true;
                    break;
                }
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(CyliderCollisionObject cylinderObj, ref SimpleCollision.CollisionInfo info)
    {
        bool result = false;
        float u0 = 0;
        float u1 = 0;
        CyliderCollisionObject cc = null;
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            cc = cylinderCollisionOjbects[i];
            if (!cc.active) {
                continue;
            }
            if (SimpleCollision.CircleCircle(cylinderObj, cc, ref u0, ref u1)) {
                // Both cylinders go to BoundsCheck as centre and half-height pairs; for example,
                // centres at y 0 and 3 with heights 4 and 2 pass (0, 2) and (3, 1).
                if (SimpleCollision.BoundsCheck(cc.Center.y, cc.Height / 2, cylinderObj.Center.y, cylinderObj.Height / 2)) {
                    info.colliderRecipient = this;
                    info.collisionObjectRecipient = cylinderObj;
                    info.collisionObject = cc;
                    info.gameObject = gameObject;
                    info.location = cylinderObj.CenterLast + cylinderObj.CenterDelta * u0;
                    info.surfaceNormal = info.location - cc.Center;
                    result = true;
                    break;
                }
            }
        }
        return result;
    }
    public override bool TestAgainstCollisionObject(RectCollisionObject rectangleObj, ref SimpleCollision.CollisionInfo info)
    {
        bool result = false;
        CyliderCollisionObject cc = null;
        for (int i = 0; i < cylinderCollisionOjbects.Length; i++) {
            cc = cylinderCollisionOjbects[i];
            if (!cc.active) {
                continue;
            }
            // No location or surfaceNormal is written for rectangles, so those fields keep what
            // the collisionList slot already held.
            if (SimpleCollision.CylinderOrientedRect(cc, rectangleObj)) {
                info.colliderRecipient = this;
                info.collisionObjectRecipient = rectangleObj;
                info.collisionObject = cc;
                info.gameObject = gameObject;
                result = true;
                break;
            }
        }
        return result;
    }
    public override void SetColliderObjectActive(int index, bool val)
    {
        // An index past the end is ignored, though a negative one still throws.
        if (index < cylinderCollisionOjbects.Length) {
            cylinderCollisionOjbects[index].active = val;
        }
    }
    public override int GetColliderObjectsCount()
    {
        return cylinderCollisionOjbects.Length;
    }
    /// <summary>
    /// Only the overall bounds are drawn; individual cylinders get no gizmo.
    /// </summary>
    private void OnDrawGizmos()
    {
        DrawBoundsGizmo();
    }
}
