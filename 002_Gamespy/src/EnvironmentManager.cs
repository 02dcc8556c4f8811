/*
 * Singleton that answers terrain height and normal queries and holds the navmesh layer masks that
 * decide where actors may walk or fly. Terrain sources sit in a fixed array of TerrainDetails
 * indexed by TerrainType and are filled by RegisterTerrain or ImportProperties. Height lookups
 * sample a Unity Terrain when one is set and, for SimpleCollision, fall back to a downward ray
 * against SimpleColliderManager. Every walkable or flyable mask change is pushed straight to each
 * Actor registered with EntityManager.
 */
using UnityEngine;

public sealed class EnvironmentManager : SingletonClass<EnvironmentManager> 
{
	/// <summary>
	/// HeightMap shares index 3 with NavMeshCount, so the array has five slots (0 to 4), and the
	/// overloads that pass NavMeshCount read the HeightMap slot.
	/// </summary>
	public enum TerrainType
	{
		NavMeshDefault = 0,
		NavMeshDefaultEnemyOnly,
		NavMeshFlyZone,
		NavMeshCount,
		
		HeightMap = NavMeshCount,
		SimpleCollision,
		TerrainTypeCount
	}
	
	/// <summary>
	/// Bit set of the Default and Environment layers, used as the ray mask when no SimpleCollision
	/// details are stored.
	/// </summary>
	int simpleCollisionMask = 0;

	#region World Properties

	/// <summary>
	/// Each mask has an initial copy that the Reset methods restore.
	/// </summary>
	int initialWalkableMask = 5;
	int walkableMask = 5;
	
	int initialEnemyWalkableMask = 21;
	int enemyWalkableMask = 21;

	int initialFlyableMask = 8;
	int flyableMask = 8;
	
	// Terrain details.
	TerrainDetails[] terrainDetails = new TerrainDetails[(int)TerrainType.TerrainTypeCount];
	#endregion
	
	public EnvironmentManager()
	{
		simpleCollisionMask = (1 << LayerMask.NameToLayer( "Default" )) |
								(1 << LayerMask.NameToLayer( "Environment" ));
	}

	#region Properties
	public int WalkableMask{
		get { return walkableMask;}
	}
	#endregion

	#region Terrain Height
	
	public void RegisterTerrain( FlyZoneTerrain terrain )
	{
		// Creates the slot on first use and then overwrites its fields; a rayCastTestMask set
		// earlier through ImportProperties is kept.
		if( terrainDetails[ (int)TerrainType.NavMeshFlyZone ] == null )
			terrainDetails[ (int)TerrainType.NavMeshFlyZone ] = new TerrainDetails() ;
		terrainDetails[ (int)TerrainType.NavMeshFlyZone ].gameObject = terrain.gameObject;
		terrainDetails[ (int)TerrainType.NavMeshFlyZone ].unityTerrain = terrain.GetComponent<Terrain>();
		terrainDetails[ (int)TerrainType.NavMeshFlyZone ].heightOffsetMin = terrain.heightOffsetMin;
		terrainDetails[ (int)TerrainType.NavMeshFlyZone ].heightOffsetMax = terrain.heightOffsetMax;
	}
	
	public void RegisterTerrain( EnvironmentTerrain terrain )
	{
		// Only the object and terrain are set; the height offsets keep their earlier or default
		// values.
		if( terrainDetails[ (int)TerrainType.HeightMap ] == null )
			terrainDetails[ (int)TerrainType.HeightMap ] = new TerrainDetails();
		terrainDetails[ (int)TerrainType.HeightMap ].gameObject = terrain.gameObject;
		terrainDetails[ (int)TerrainType.HeightMap ].unityTerrain = terrain.GetComponent<Terrain>();
	}

	public void ImportProperties( TerrainType type, TerrainDetails details )
	{
		// A null details argument is ignored; Assign copies the values into this manager's own
		// slot object rather than storing details itself.
		if( details != null && type < TerrainType.TerrainTypeCount )
		{
			if( terrainDetails[(int)type] == null )
				terrainDetails[(int)type] = new TerrainDetails();
			
			terrainDetails[(int)type].Assign( details );
		}
	}
	
	// Get the interpolated height at a given point.
	public bool GetSampledHeightAndNormal( Vector3 position, TerrainType terrainType, ref float height, ref Vector3 normal )
	{
		// Fails without touching height or normal when the slot is empty or holds no Unity
		// terrain.
		if( terrainDetails[(int)terrainType] != null && terrainDetails[(int)terrainType].unityTerrain != null )
		{
			height = terrainDetails[(int)terrainType].unityTerrain.SampleHeight( position );
			
			Vector3 size = terrainDetails[(int)terrainType].unityTerrain.terrainData.size;
			
			// Converts world XZ into 0 to 1 coordinates across the terrain: a terrain at x 100
			// with size 200 maps x 150 to 0.25.
			float x = ( position.x - terrainDetails[(int)terrainType].unityTerrain.transform.position.x ) / size.x;
			float y = ( position.z - terrainDetails[(int)terrainType].unityTerrain.transform.position.z ) / size.z;

			normal = terrainDetails[(int)terrainType].unityTerrain.terrainData.GetInterpolatedNormal( x, y );

			return true;
		}
		
		return false;
	}
	
	public bool GetSampledHeightAndNormal( Vector3 position, ref float height, ref Vector3 normal )
	{
		return GetSampledHeightAndNormal( position, TerrainType.NavMeshCount, ref height, ref normal );
	}

	// Get the interpolated height at a given point.
	// Returns whether or not a height was found.
	public bool GetSampledHeight( Vector3 position, TerrainType terrainType, ref float height )
	{
		// A Unity terrain in the slot wins for any type, SimpleCollision included.
		if( terrainDetails[(int)terrainType] != null && terrainDetails[(int)terrainType].unityTerrain != null )
		{
			height = terrainDetails[(int)terrainType].unityTerrain.SampleHeight( position );
			
			return true;
		}
		
		switch( terrainType )
		{
		case TerrainType.SimpleCollision:
		{
			// Without stored details the ray starts 5 above the point and travels 10, ending 5
			// below it.
			float rayOffset = 5.0f;

			int mask = simpleCollisionMask;
			GameObject outGameObject = null;
			
			Ray ray = new Ray( position + new Vector3( 0.0f, rayOffset, 0.0f ),
								new Vector3( 0.0f, -1.0f, 0.0f ) );
			
			TerrainDetails details = terrainDetails[(int)terrainType];
			if( details != null )
			{
				// The ray starts above the clamped height band by the band's span plus 0.5 and
				// runs twice that far, so it crosses the whole band: min 0, max 10 and y 12 give
				// origin 20.5 and length 21, ending at -0.5.
				rayOffset = (details.heightOffsetMax - details.heightOffsetMin) + 0.5f;
				
				mask = (int)details.rayCastTestMask;

				ray.origin = new Vector3( position.x, Mathf.Clamp( position.y, details.heightOffsetMin, details.heightOffsetMax ) + rayOffset, position.z );
			}
			
			Vector3 outPos = Vector3.zero;
			if( SingletonClass<SimpleColliderManager>.Instance.RayCastAgainstColliders( ray,
            			    														rayOffset*2.0f,
																					true,
																					(LayerMask) mask,
                       																ref outGameObject,
																					ref outPos ) )
			{
				// On a miss height is left unchanged and the method returns false.
				height = outPos.y;
			}
			else
				return false;	// No height found.
				
			break;
		}
		default:
			// Other terrain types have no fallback once their slot lacks a Unity terrain.
			return false;
		}
		
		return true;
	}
	
	public bool GetSampledHeight( Vector3 position, ref float height )
	{
		// Tries the HeightMap slot first, then the SimpleCollision slot or its raycast.
		if( !GetSampledHeight( position, TerrainType.NavMeshCount, ref height ) )
		{
			return GetSampledHeight( position, TerrainType.SimpleCollision, ref height );
		}
			

		return true;
	}
	
	// Get the interpolated normal at a given point.
	public bool GetSampledNormal( Vector3 position, TerrainType terrainType, ref Vector3 normal )
	{
		if( terrainDetails[(int)terrainType] != null && terrainDetails[(int)terrainType].unityTerrain != null )
		{			
			Vector3 size = terrainDetails[(int)terrainType].unityTerrain.terrainData.size;
			
			float x = ( position.x - terrainDetails[(int)terrainType].unityTerrain.transform.position.x ) / size.x;
			float y = ( position.z - terrainDetails[(int)terrainType].unityTerrain.transform.position.z ) / size.z;

			normal = terrainDetails[(int)terrainType].unityTerrain.terrainData.GetInterpolatedNormal( x, y );
			
			return true;
		}
		
		return false;
	}
	
	public bool GetSampledNormal( Vector3 position, ref Vector3 normal )
	{
		return GetSampledNormal( position, TerrainType.NavMeshCount, ref normal );
	}

	// Get the game object of the given height zone at a given point.
	public GameObject GetHeightObject( Vector3 position, TerrainType terrainType )
	{
		// Returns the slot's registered GameObject, or null if the slot is empty.
		if( terrainDetails[(int)terrainType] != null )
		{
			return terrainDetails[(int)terrainType].gameObject;
		}
		
		return null;
	}
	
	public GameObject GetHeightObject( Vector3 position )
	{
		return GetHeightObject( position, TerrainType.NavMeshCount );
	}
	
	public bool HasHeightObject()
	{
		// True once any slot exists, even one that holds no terrain.
		foreach( TerrainDetails detail in terrainDetails )
		{
			if( detail != null )
				return true;
		}
		
		return false;
	}

	// Get the maximum height offset of the given height zone.
	public float GetHeightOffsetMax( TerrainType terrainType )
	{
		// An empty slot reports 0 for both offsets.
		if( terrainDetails[(int)terrainType] != null )
		{
			return terrainDetails[(int)terrainType].heightOffsetMax;
		}
		
		return 0.0f;
	}
	
	// Get the minimum height offset of the given height zone.
	public float GetHeightOffsetMin( TerrainType terrainType )
	{
		if( terrainDetails[(int)terrainType] != null )
		{
			return terrainDetails[(int)terrainType].heightOffsetMin;
		}
		
		return 0.0f;
	}

	#endregion

	#region World Properties

	#region World Properties - Default
	public void SetWalkable( string layerName, bool walkable )
	{
		// The name is turned into a navmesh layer index through Unity's NavMesh and passed to the
		// int overload.
		SetWalkable( UnityEngine.NavMesh.GetNavMeshLayerFromName( layerName ), walkable );
	}

	public void SetWalkable( bool enemy, string layerName, bool walkable )
	{
		SetWalkable( enemy, UnityEngine.NavMesh.GetNavMeshLayerFromName( layerName ), walkable );
	}

	public void SetWalkable( int layerId, bool walkable )
	{
		// Without the enemy flag both masks change together. The & 0x1F keeps the shift between 0
		// and 31, so layer 3 sets or clears the bit worth 8.
		if( walkable )
		{
			enemyWalkableMask |= ( 1 << (layerId & 0x1F) );
			walkableMask |= ( 1 << (layerId & 0x1F) );
		}
		else
		{
			enemyWalkableMask &= ~( 1 << (layerId & 0x1F) );
			walkableMask &= ~( 1 << (layerId & 0x1F) );
		}
		
		SetMaskOnActiveActors();
	}
	
	public void SetWalkable( bool enemy, int layerId, bool walkable )
	{
		if( walkable )
		{
			// Changes only the mask chosen by enemy.
			if( enemy )
				enemyWalkableMask |= ( 1 << (layerId & 0x1F) );
			else
				walkableMask |= ( 1 << (layerId & 0x1F) );
		}
		else
		{
			if( enemy )
				enemyWalkableMask &= ~( 1 << (layerId & 0x1F) );
			else
				walkableMask &= ~( 1 << (layerId & 0x1F) );
		}
		
		SetMaskOnActiveActors();
	}
	
	public void ResetWalkable()
	{
		enemyWalkableMask = initialEnemyWalkableMask;
		walkableMask = initialWalkableMask;
		
		SetMaskOnActiveActors();
	}

	public void ResetWalkable( bool enemy )
	{
		if( enemy )
		{
			enemyWalkableMask = initialEnemyWalkableMask;
		}
		else
		{
			walkableMask = initialWalkableMask;
		}
		
		SetMaskOnActiveActors();
	}

	public int GetWalkable(  bool enemy )
	{
		if( enemy )
			return enemyWalkableMask;

		return walkableMask;
	}
	#endregion	// World Properties - Default
	
	
	#region World Properties - Fly
	public void SetFlyable( string layerName, bool flyable )
	{
		SetFlyable( UnityEngine.NavMesh.GetNavMeshLayerFromName( layerName ), flyable );
	}
	
	public void SetFlyable( int layerId, bool flyable )
	{
		if( flyable )
		{
			flyableMask |= ( 1 << (layerId & 0x1F) );
		}
		else
		{
			flyableMask &= ~( 1 << (layerId & 0x1F) );
		}
		
		SetMaskOnActiveActors();
	}
	
	public void ResetFlyable()
	{
		flyableMask = initialFlyableMask;
		
		SetMaskOnActiveActors();
	}
	
	public int GetFlyable()
	{
		return flyableMask;
	}

	#endregion	// World Properties - Fly
	
	private void SetMaskOnActiveActors()
	{
		// Walks every registered entity by index and updates only those that are Actors.
		ComponentManager<Entity> entities = EntityManager.Instance.Entities;
		Actor actor = null;
		
		for( int i = 0; i < entities.ComponentCount; ++i )
		{
			actor = entities[i] as Actor;
			
			if( actor != null )
			{
				// Fly-zone actors take the flyable mask; all other actors take the enemy or player
				// walkable mask according to IsEnemy.
				if( actor.WalkableTerrainType == TerrainType.NavMeshFlyZone )
				{
					actor.WalkableLayer = flyableMask;
				}
				else
				{
					if( actor.IsEnemy )
					{
						actor.WalkableLayer = enemyWalkableMask;
					}
					else
					{
						actor.WalkableLayer = walkableMask;
					}
				}
			}
		}
	}
	
	#endregion	//	World Properties
}
