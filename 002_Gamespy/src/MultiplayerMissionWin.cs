/*
 * Outside multiplayer gameplay this component shuts itself off; otherwise it reports a mission win
 * to the HUD, then each frame deactivates its object once every player slot holds an inactive or
 * idle player.
 */
using UnityEngine;

public class MultiplayerMissionWin : MonoBehaviour
{
	void Start() 
	{
		if(SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay() == false)
		{
			gameObject.active = false;			
			return;
		}
		
		if(SingletonMonoBehavior<HUDController>.Instance)
		{
			SingletonMonoBehavior<HUDController>.Instance.OnMissionWin();
		}
	}
	
	void Update()
	{
		int activeEntities = 0;
		for(int i = 0; i < Multiplayer.maximumPlayers; ++i)
		{
			// Slot 0 is the local player and other slots are remote players; empty slots add
			// nothing.
			Actor player = (i == 0) ? SingletonClass<EntityManager>.Instance.Player : SingletonClass<EntityManager>.Instance.GetRemotePlayer(i);
			if(player != null)
			{
				if(player.active == false)
				{
					++activeEntities;
				}
				else
				{
					if(player.GetState() == "Idle")
					{
						++activeEntities;
					}
				}
			}
		}
		
		// With two players, both idle, the count is 2 and the object turns off.
		if(activeEntities == SingletonMonoBehavior<Multiplayer>.Instance.GetNumberPlayers())
		{
			gameObject.active = false;
		}
	}
	
}
