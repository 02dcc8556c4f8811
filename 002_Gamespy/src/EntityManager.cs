/*
 * Singleton that owns the registry of spawned entities, sends game events out to them, and keeps
 * slots for the local, AI and remote players. Entities add and remove themselves through the
 * Entities property, while BroadcastEvent and FindMultiplayerEntity walk that registry in order.
 */
using UnityEngine;

public class EntityManager : SingletonClass<EntityManager>
{
	public EntityManager()
	{
		// Field initializers run before this body, so the list already exists and the capacity is
		// already 1000 here.
		entities.Allocate( entityCountMax );
		
		entities.ComponentAddedEvent += OnEntityAdded;
		entities.ComponentRemovedEvent += OnEntityRemoved;
	}

	ComponentManager<Entity> entities = new ComponentManager<Entity>();

	int entityCountMax = 1000;

	
	Player player 		= null;
	AIPlayer aiPlayer	= null;
	
	AIPlayer[] remotePlayer = new AIPlayer[Multiplayer.maximumPlayers];
	
	public ComponentManager<Entity> Entities {
		get { return entities; }
	}

	public override void Dispose()
	{
		base.Dispose();

		entities.ComponentAddedEvent -= OnEntityAdded;
		entities.ComponentRemovedEvent -= OnEntityRemoved;
		
		entities.Clear();
	}

	public Player Player{
		get { return player;}
		set{ player = value;}
	}
	public AIPlayer AIPlayer{
		get { return aiPlayer;}
		set{ aiPlayer = value;}
	}

	public void BroadcastEvent( GameEvent e )
	{
		foreach( Entity entity in entities )
		{
			entity.OnGameEvent( e );
		}
	}

	public void BroadcastEvent( int eventId )
	{
		GameEvent ge = new GameEvent( eventId );
		foreach( Entity entity in entities )
		{
			entity.OnGameEvent( ge );
		}
	}

	public void BroadcastEvent( GameEvent e, LayerMask layerMask )
	{
		foreach( Entity entity in entities )
		{
			// An entity qualifies when the bit for its layer is set in the mask; layer 8 needs the
			// bit worth 256.
			if( ( ( 1 << entity.gameObject.layer ) & layerMask ) > 0 )
			{
				entity.OnGameEvent( e );
			}
		}
	}

	public void BroadcastEvent( int eventId, LayerMask layerMask )
	{
		GameEvent ge = new GameEvent( eventId );
		foreach( Entity entity in entities )
		{
			if( ( ( 1 << entity.gameObject.layer ) & layerMask ) > 0 )
			{
				entity.OnGameEvent( ge );
			}
		}
	}


	public AIPlayer GetRemotePlayer( int index )
	{
		return remotePlayer[index];
	}

	public void SetRemotePlayer( int index, AIPlayer player )
	{
		remotePlayer[index] = player;
	}

	public void RemoveRemotePlayer( int index )
	{
		// An index outside the array throws before any shift. After clearing, one pass from slot 1
		// pulls each next player down into an empty slot, so later players close the gap; slot 0
		// is never filled by the shift.
		remotePlayer[index] = null;

		for( int i = 1; i < Multiplayer.maximumPlayers-1; ++i )
		{
			if( remotePlayer[i] == null )
			{
				remotePlayer[i] = remotePlayer[i+1];
				remotePlayer[i+1] = null;
			}
		}
	}

	public Entity FindMultiplayerEntity( int id, uint channel )
	{
		foreach( Entity entity in entities )
		{
			// Returns the first entity matching both id and channel, or null when none does.
			if( entity.multiplayerId == id &&
			    entity.multiplayerChannel == channel )
			{
				return entity;
			}
		}
		
		return null;
	}
	
	private void OnEntityAdded( Entity newEntity )
	{
	}
	
	private void OnEntityRemoved( Entity oldEntity )
	{
	}
}
