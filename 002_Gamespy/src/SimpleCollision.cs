using UnityEngine;

/// <summary>
/// Simple Collision class. Create collision information from collider 
/// objects and surfaces.
/// </summary>
public static class SimpleCollision
{
	/// <summary>
	/// Holds one contact between a detecting collider and a recipient; justOccurred starts true so
	/// a new record reads as a fresh contact.
	/// </summary>
	public class CollisionInfo
	{
		public bool   		justOccurred = true;
		public bool         active;

		public SimpleColliderBehavior collisionDectector;
		public SimpleColliderBehavior colliderRecipient;
		public SimpleCollisionObject collisionObject;
		public SimpleCollisionObject collisionObjectRecipient;
		public  GameObject  		gameObject;
		public  Vector3     		location;
		public  Vector3     		surfaceNormal;
		

		/// <summary>
		/// Clears everything except collisionDectector, so a pooled record stays bound to its
		/// detector across reuse.
		/// </summary>
		public void Reset() 
		{
			colliderRecipient = null;
			collisionObject = null;
			collisionObjectRecipient = null;
			gameObject = null;
			location = Vector3.zero;
			surfaceNormal = Vector3.zero;
			active = false;
			justOccurred = true;
		}

		/// <summary>
		/// Copies every field but collisionDectector, keeping this record's detector while taking
		/// the other's contact data.
		/// </summary>
		public void Assign(CollisionInfo info) 
		{
			colliderRecipient 		 = info.colliderRecipient;
			collisionObject 		 = info.collisionObject;
			collisionObjectRecipient = info.collisionObjectRecipient;
			gameObject 				 = info.gameObject;
			location                 = info.location;
			surfaceNormal            = info.surfaceNormal;
			active                   = info.active;
			justOccurred			 = info.justOccurred;
		}
		
		/// <summary>
		/// Identity is only the detector/recipient pair; location, normal and objects are ignored,
		/// so two contacts between the same pair compare equal.
		/// </summary>
		public bool Equal(CollisionInfo info)
		{
			return (collisionDectector   == info.collisionDectector && 
			        colliderRecipient		 == info.colliderRecipient
				   );
		}
	}

	public static readonly float environmentSampleDistMax = 1.25f;
	/// <summary>
	/// Squared form lets callers compare against sqrMagnitude without a square root; 1.25 squared
	/// is 1.5625.
	/// </summary>
	public static readonly float environmentSampleDistMaxSqr = environmentSampleDistMax * environmentSampleDistMax;
	public static readonly int environmentSampleMax = 10;

	public static readonly float objectSampleDistMax = 1.25f;
	public static readonly float objectSampleDistMaxSqr = objectSampleDistMax * objectSampleDistMax;
	public static readonly int objectSampleMax = 3;

	public static readonly int simultaneousCollisionsMax = 4;

	/// <summary>
	/// Point-in-interval test, inclusive at both ends: valueA 3 against B 2 with extent 1 gives
	/// [1,3] and returns true.
	/// </summary>
	public static bool BoundsCheck(float valueA, float valueB, float extentB)
	{
		float min = valueB-extentB;
		float max = valueB+extentB;
		return (valueA >= min && valueA <= max);
	}

	/// <summary>
	/// One dimensional test for two bound collisions.
	/// </summary>
	/// <returns><c>true</c>, if check was bounded, <c>false</c> otherwise.</returns>
	/// <param name="valueA">Center point of object a.</param>
	/// <param name="extentA">Distance from center to size of object a.</param>
	/// <param name="valueB">Center point of object b.</param>
	/// <param name="extentB">Distance from center to size of object b.</param>
	public static bool BoundsCheck(float valueA, float extentA, float valueB, float extentB)
	{
		float minA = valueA-extentA;
		float maxA = valueA+extentA;
		float minB = valueB-extentB;
		float maxB = valueB+extentB;

		// Four clauses cover A's ends inside B and B's ends inside A, so containment in either
		// direction counts as overlap; touching ends count too.
		return (   (minA >= minB && minA <= maxB) 
		        || (maxA <= maxB && maxA >= minB)
		        || (minB >= minA && minB <= maxA)
		        || (maxB <= maxA && maxB >= minA)
		       );
	}

	/// <summary>
	/// Tests a quadratic formula.
	/// </summary>
	/// <returns><c>true</c>, if the formula holds, <c>false</c> otherwise.</returns>
	/// <param name="a">The constant value a.</param>
	/// <param name="b">The constant value b.</param>
	/// <param name="c">The constant value c.</param>
	/// <param name="r1">The result of (-b + sqrt(d)) / (2*a).</param>
	/// <param name="r2">The result of (-b - sqrt(d)) / (2*a).</param>
	public static bool QuadraticFormula(float a, float b, float c, ref float r1, ref float r2)
	{
		float d = b*b - 4.0f * (a*c);
		// Rejects a clearly negative discriminant; a tiny negative one from rounding is clamped
		// to zero so tangent touches still report a root.
		if (d < -0.000001f) return false;
		else if (d < 0.0f) d = 0.0f;

		float sqrtd = Mathf.Sqrt(d);
		// Stores the reciprocal of 2a so both roots use one multiply; a of zero gives an infinite
		// factor.
		float _2a = 1.0f / (2*a);
		r1 = (-b + sqrtd) * _2a;
		r2 = (-b - sqrtd) * _2a;
		return true;
	}

	/// <summary>
	/// Detect a collision between two spheres.
	/// </summary>
	public static bool SphereSphere(SphereCollisionObject sphereA, SphereCollisionObject sphereB, 
									ref float collision0, ref float collision1)
	{
		// P0 and P1 are per-frame displacements, not positions; L is the relative motion of B seen
		// from A over the frame.
		Vector3 P0 = sphereA.CenterDelta;
		Vector3 P1 = sphereB.CenterDelta;
		Vector3 L = P1 - P0;
		Vector3 L0 = sphereB.CenterLast - sphereA.CenterLast;
		float r = sphereA.Radius + sphereB.Radius;

		// Setup quadratic formula
		float a = Vector3.Dot(L, L);
		float b = 2*Vector3.Dot(L, L0); 
		// Solves |L0 + tL|^2 = r^2 for t, the fraction of this frame's relative motion at which
		// the spheres touch.
		float c = Vector3.Dot(L0, L0) - r*r;

		// Checked before the solve because overlap at the previous frame's positions means contact
		// from t = 0.
		if (L0.sqrMagnitude <= (r*r)) // Already overlaps
		{
			collision0 = 0.0f;
			collision1 = 0.0f;
			return true;
		}
		else if (QuadraticFormula(a, b, c, ref collision0, ref collision1))
		{
			if (collision0 > collision1) // Just to know which one comes first
			{
				float tmp = collision0;
				collision0 = collision1;
				collision1 = tmp;
			}
			
			if (collision0 > 0) // Careful of behind ray cast. 
			{
				// cool way to be sure current collision is done at end of frame movement.
				if (collision0 > 1.0f) // Out of bounds of last frame movement
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Detect a collision between two circles.
	/// </summary>
	public static bool CircleCircle(SphereCollisionObject circleA, SphereCollisionObject circleB, 
									ref float collision0, ref float collision1)
	{
		// Same test as SphereSphere but projected onto the XZ plane; y is ignored, so circles at
		// any height can collide.
		Vector2 P0 = new Vector2(
						circleA.Center.x - circleA.CenterLast.x, 
						circleA.Center.z - circleA.CenterLast.z
					);
		Vector2 P1 = new Vector2(
						circleB.Center.x - circleB.CenterLast.x, 
						circleB.Center.z - circleB.CenterLast.z
					);
		Vector2 L = P1 - P0;
		// Stored as Vector3 with z = 0, so its sqrMagnitude equals the 2D squared length.
		Vector3 L0 = new Vector2(
						circleB.CenterLast.x - circleA.CenterLast.x, 
						circleB.CenterLast.z - circleA.CenterLast.z
					);
		float r = circleA.Radius + circleB.Radius;

		// Setup quadratic formula
		float a = Vector2.Dot(L, L);
		float b = 2*Vector2.Dot(L, ( Vector2)L0);
		float c = Vector2.Dot((Vector2)L0, (Vector2)L0) - r*r;

		if (L0.sqrMagnitude <= (r*r)) // Already overlaps
		{
			collision0 = 0.0f;
			collision1 = 0.0f;
			return true;
		}
		else if (QuadraticFormula(a, b, c, ref collision0, ref collision1))
		{
			if (collision0 > collision1) // just to know which one comes first
			{
				float tmp = collision0;
				collision0 = collision1;
				collision1 = tmp;
			}
			
			if (collision0 > 0) // Careful of behind ray cast. 
			{
				// cool way to be sure current collision is done at end of frame movement.
				if (collision0 > 1.0f) // Out of bounds of last frame movement
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Detect a collision between a sphere and line. Also provides the ability to use the
	/// sphere as a psuedo ray cast.
	/// </summary>
	public static bool SphereLine(SphereCollisionObject sphere, Vector3 pointA, Vector3 pointB, 
								  ref float collision0, ref float collision1)
	{
		// Projects the center onto the infinite line through A and B; N is the parameter of the
		// closest point, 0 at A and 1 at B.
		Vector3 PC = sphere.Center - pointA;
		Vector3 BA = pointB - pointA;
		
		float A = Vector3.Dot(PC, BA);
		float B = Vector3.Dot(BA, BA);
		// pointA equal to pointB makes B zero and N a division by zero.
		float N = A/B; 

		Vector3 D = pointA + (BA * N);

		Vector3 H = sphere.Center - D;
		float sqrH = H.sqrMagnitude;
		float Rsqr = sphere.Radius * sphere.Radius;
		if (sqrH <= Rsqr)
		{
			// Half-chord length divided by |BA| converts distance into the same parameter units as
			// N; radius 2, distance 0 and |BA| 4 give N +/- 0.5.
			float shift = (Mathf.Sqrt(Rsqr - sqrH) / Mathf.Sqrt(B));
			collision0 = (N - shift);
			collision1 = (N + shift);
		}

		return sqrH <= Rsqr;
	}

	/// <summary>
	/// Detect a collision between a circle and line. Also provides the ability to use the
	/// circle as a psuedo ray cast.
	/// </summary>
	public static bool CircleLine(SphereCollisionObject circle, Vector3 pointA, Vector3 pointB, 
								  ref float collision0, ref float collision1)
	{
		Vector2 PC = new Vector2(circle.Center.x, circle.Center.z) - new Vector2(pointA.x, pointA.z);
		Vector2 BA = new Vector2(pointB.x, pointB.z) - new Vector2(pointA.x, pointA.z);
		
		float A = Vector2.Dot(PC, BA);
		float B = Vector2.Dot(BA, BA);
		float N =  A/B; 

		Vector2 D = new Vector2(pointA.x + (BA.x * N), pointA.z + (BA.y * N));

		Vector2 H = new Vector2(circle.Center.x, circle.Center.z) - D;
		float sqrH = H.sqrMagnitude;
		float Rsqr = circle.Radius * circle.Radius;
		if (sqrH <= Rsqr)
		{
			float shift = Mathf.Sqrt(Rsqr - sqrH) / Mathf.Sqrt(B);
			collision0 = (N - shift);
			collision1 = (N + shift);
		}

		// Unlike SphereLine, this accepts only an entry point strictly between A and B.
		return sqrH <= Rsqr && collision0 > 0 && collision0 < 1;
	}

	/// <summary>
	/// Detect a collision between an oriented plane and a ray.
	/// </summary>
	public static bool OrientedPlaneRay(PlaneCollisionObject plane, Ray ray, ref float collision)
	{
		float ndr = Vector3.Dot(plane.Normal,ray.direction);
		// Only rays travelling against the normal pass, so the plane is one-sided; parallel and
		// back-facing rays both return false.
		if (ndr >= 0.0f) // Parallel
		{
			return false;
		}
		else
		{
			collision = Vector3.Dot(plane.Normal, (plane.Center - ray.origin)) / ndr;
			if (collision < 0)
			{
				return false;
			}
			
			// Q is the hit point on the infinite plane; the corner loop then decides whether it
			// lies inside the polygon.
			Vector3 Q = ray.origin + ray.direction * collision;
			
			float sum = 0;
			float _2pi = (2.0f * Mathf.PI);
			float rMag = 0;
			Vector3 R;
			Vector3 R0;
			int pointCount = plane.cornerPoints.Length;
			for (int i = 0;i < pointCount;i++)
			{
				R = plane.cornerPoints[i] - Q;
				R0 = plane.cornerPoints[(i+1) % pointCount] - Q;
				// Cosine of the angle each edge subtends at Q; the angles sum to 2 pi only when Q
				// is inside a convex polygon.
				rMag = (  ( R.x * R0.x ) + ( R.y * R0.y ) + ( R.z * R0.z ) ) / (R.magnitude * R0.magnitude);
				sum += Mathf.Acos(rMag);
			}
			
			// Tolerance is very tight, so float rounding near edges or corners can reject hits.
			return sum >= (_2pi-0.00001f) && sum <= (_2pi+0.00001f);
		}
	}

	/// <summary>
	/// Detect a collision between an oriented rectangle and a ray.
	/// </summary>
	public static bool OrientedRectRay(RectCollisionObject rect, Ray ray, ref float collision0, ref float collision1)
	{
		Vector3 P = ray.origin;
		Vector3 D = ray.direction;
		// Moves the ray into the box's unrotated frame so the slab test below can use axis-aligned
		// min and max.
		if (rect.Rotation != Quaternion.identity)
		{
			rect.TransformPoint(ref P);
			D = rect.RotationInverse * D;
		}

		Vector3 min = new Vector3(rect.Min(0), rect.Min(1), rect.Min(2));
		Vector3 max = new Vector3(rect.Max(0), rect.Max(1), rect.Max(2));

		float tx0 = 0;
		float tx1 = 0;
		float ty0 = 0;
		float ty1 = 0;
		float tz0 = 0;
		float tz1 = 0;
		
		// Slab test: each axis gives the entry and exit t for its pair of planes, ordered by ray
		// direction so t0 is the entry.
		if (D.x >= 0)
		{
			tx0 = (min.x - P.x) / D.x;
			tx1 = (max.x - P.x) / D.x;
		}
		else
		{
			tx0 = (max.x - P.x) / D.x;
			tx1 = (min.x - P.x) / D.x;
		}
		
		if (D.y >= 0)
		{
			ty0 = (min.y - P.y) / D.y;
			ty1 = (max.y - P.y) / D.y;
		}
		else
		{
			ty0 = (max.y - P.y) / D.y;
			ty1 = (min.y - P.y) / D.y;
		}
		
		// The ray misses if one axis's interval ends before another's begins; otherwise keep the
		// overlap of the intervals.
		if (tx0 > ty1 || ty0 > tx1)
		{
			return false;
		}
		else
		{
			if (ty0 > tx0)
			{
				tx0 = ty0;
			}
			
			if (ty1 < tx1)
			{
				tx1 = ty1;
			}
		}
		
		if (D.z >= 0)
		{
			tz0 = (min.z - P.z) / D.z;
			tz1 = (max.z - P.z) / D.z;
		}
		else
		{
			tz0 = (max.z - P.z) / D.z;
			tz1 = (min.z - P.z) / D.z;
		}
		
		// Also rejects a box that lies entirely behind the ray origin.
		if (tx0 > tz1 || tz0 > tx1 || (tz0 < 0 && tx1 < 0))
		{
			return false;
		}
		else
		{
			if (tz0 > tx0)
			{
				tx0 = tz0;
			}
			
			if (tz1 < tx1)
			{
				tx1 = tz1;
			}
		}
		
		// Valid in the rectangle's local space
		collision0 = tx0;
		collision1 = tx1;
		
		return true;
	}

	/// <summary>
	/// Detect a collision between a sphere and an oriented rectangle.
	/// </summary>
	public static bool SphereOrientedRect(SphereCollisionObject sphere, RectCollisionObject rect)
	{
		// With any face check active, only the path of the center from last frame to this one is
		// tested against the faces; the radius is not used.
		if (rect.FaceChecksEnabled)
		{
			float f = 0;
			for (int i = 0;i < RectCollisionObject.NumFaces;i++)
			{
				if (OrientedPlaneLineSegment(rect.rectFaces[i], sphere.CenterLast, sphere.Center, ref f))
				{
					return true;
				}
			}
			return false;
		}
		else
		{	
			Vector3 P = sphere.Center;
			if (rect.Rotation != Quaternion.identity)
			{
				rect.TransformPoint(ref P);
			}

			// Sums squared distances from the local center to the box along axes where it lies
			// outside; inside axes add nothing.
			float dmin = 0;
			float dsqr = 0;
			for (int i = 0;i < 3;i++)
			{
				if (P[i] < rect.Min(i))
				{
					dmin = P[i] - rect.Min(i);
					dsqr += dmin*dmin;
				}
				else if (P[i] > rect.Max(i))
				{
					dmin = P[i] - rect.Max(i);
					dsqr += dmin*dmin;
				}
			}

			return dsqr <= (sphere.Radius * sphere.Radius);
		}
	}

	/// <summary>
	/// Uses the XZ footprint for the radius test and a separate y-interval overlap for height, with
	/// the cylinder's y taken untransformed.
	/// </summary>
	public static bool CylinderOrientedRect(CyliderCollisionObject cylinder, RectCollisionObject rect)
	{
		Vector3 P = cylinder.Center; 
		if (rect.Rotation != Quaternion.identity)
		{
			rect.TransformPoint(ref P);
		}

		float tx = Mathf.Clamp(P.x, rect.Min(0), rect.Max(0));
		float ty = Mathf.Clamp(P.z, rect.Min(2), rect.Max(2));

		float dx = P.x - tx;
		float dy = P.z - ty;
		float dsqr = (dx*dx+dy*dy);
		// Strict less-than, so a cylinder exactly touching the box side does not count.
		if (dsqr < (cylinder.Radius*cylinder.Radius))
		{
			// The cylinder is centred on Center.y, spanning half its height above and below.
			float miny = (cylinder.Center.y - (cylinder.Height/2.0f));
			float maxy = (cylinder.Center.y + (cylinder.Height/2.0f));
			float minr1 = rect.Min(1);
			float maxr1 = rect.Max(1);
			// Triple check for good measure.
			if (   (miny >= minr1 && miny <= maxr1) 
			    || (maxy <= maxr1 && maxy >= minr1) 
			    || (minr1 >= miny && minr1 <= maxy) 
			    || (maxr1 <= maxy && maxr1 >= miny)
			   )
			{
				return true; // Bounds check between cylinder top/center and rect
			}
		}

		return false;
	}

	/// <summary>
	/// Detect a collision between an oriented plane and a line segment. Also
	/// provides the ability to use the line segment as a psuedo ray cast.
	/// </summary>
	public static bool OrientedPlaneLineSegment(PlaneCollisionObject plane, Vector3 line1, Vector3 line2, ref float collision)
	{
		Vector3 L = line2 - line1;
		float ndl = Vector3.Dot(plane.Normal,L);
		// One-sided like OrientedPlaneRay: segments moving along or parallel to the normal are
		// ignored.
		if (ndl >= 0.0f) // Parallel
		{
			return false;
		}
		else
		{
			collision = Vector3.Dot(plane.Normal, (plane.Center - line1)) / ndl;
			// collision is the fraction along line1 to line2; values outside 0..1 mean the plane
			// is crossed beyond the segment.
			if (collision < 0 || collision > 1)
			{
				return false;
			}
			
			Vector3 Q = line1 + (L * collision);
			
			float sum = 0;
			float _2pi = (2.0f * Mathf.PI);
			float rMag = 0;
			Vector3 R;
			Vector3 R0;
			int pointCount = plane.cornerPoints.Length;
			for (int i = 0;i < pointCount;i++)
			{
				R = plane.cornerPoints[i] - Q;
				R0 = plane.cornerPoints[(i+1) % pointCount] - Q;
				rMag = (  ( R.x * R0.x ) + ( R.y * R0.y ) + ( R.z * R0.z ) ) / (R.magnitude * R0.magnitude);
				sum += Mathf.Acos(rMag);
			}
			
			return sum >= (_2pi-0.00001f) && sum <= (_2pi+0.00001f);
		}
	}
}
