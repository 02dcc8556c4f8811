/*
 * Creates a holder object that loads one character instance per player through the Loader,
 * asynchronously. Each loaded instance is kept inactive as a child of the holder. The count is
 * DefaultCount, or the player count once the multiplayer session is ready. Slot 0 loads the player
 * prefab, and the other slots load the remote prefab in multiplayer or the AI prefab otherwise.
 * The load callback fills slots by index, and the parameterless BroLoadComplete and
 * WaitForBroLoadingToFinish let callers poll until every slot is filled.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("")] // don't show this in the add component menu
public class BroLoader : MonoBehaviour
{
	public static readonly string LoaderObjectName = "BroLoader";
	public static readonly int DefaultCount = 2;

	public GameObject[] bro;
	public Actor[] broActor;
	public int broCount;
	
	void OnDestroy()
	{
		Loader bm = SingletonMonoBehavior<Loader>.Instance;
		// Pending loads are cancelled so the callback can't write into a destroyed component;
		// loaded instances are then unparented so they outlive the holder.
		bm.Cancel(BroLoadComplete);
		
		for( int i = 0; i < broCount; i++ )
		{
			if( bro[i] != null )
			{
				bro[i].transform.parent = null;
			}
		}
	}

	public void InitBroObjects()
	{		
		broCount = DefaultCount;
		if(SingletonMonoBehavior<Multiplayer>.Instance.IsReady())
		{
			// The player count replaces the default, so the arrays below are sized to the session.
			broCount = SingletonMonoBehavior<Multiplayer>.Instance.GetNumberPlayers();
		}
		bro = new GameObject[broCount];
		broActor = new Actor[broCount];
		
		for( int i = 0; i < broCount; i++ )
		{
			if( i == 0 )
			{
				// The final argument is the slot index, handed back to the callback as broIndex.
				SingletonMonoBehavior<Loader>.Instance.LoadObject( BroCharacterManager.PlayerPrefab, Loader.BundleType.Bro, BroLoadComplete, false, i );
			}
			else if(SingletonMonoBehavior<Multiplayer>.Instance.IsReady())
			{
				SingletonMonoBehavior<Loader>.Instance.LoadObject( BroCharacterManager.RemotePrefab, Loader.BundleType.Bro, BroLoadComplete, false, i ); 
			}
			else
			{
				SingletonMonoBehavior<Loader>.Instance.LoadObject( BroCharacterManager.NPCPrefab, Loader.BundleType.Bro, BroLoadComplete, false, i );
			}
		}
	}
	
	void BroLoadComplete( GameObject instance, object broIndex )
	{
		// A null instance leaves its slot empty, so the completion check stays false and the wait
		// loop keeps polling.
		if( instance != null )
		{
			int index = (int)broIndex;
			bro[index] = instance;
			broActor[index] = bro[index].GetComponent<Actor>();
			
			if(SingletonMonoBehavior<Multiplayer>.Instance.IsReady())
			{
				broActor[index].multiplayerIndex = index;
				broActor[index].multiplayerHashId = SingletonMonoBehavior<Multiplayer>.Instance.GetPlayerHashId(index);
			}
			
			broActor[index].Init();
			broActor[index].instanced = false;
            // Instances are stored inactive; something else must activate them.
            bro[index].active = false;
			bro[index].transform.parent = gameObject.transform;
		}
	}

	/// <summary>
	/// True only when every slot from 0 to broCount-1 holds an instance; with broCount 0 it is true
	/// at once.
	/// </summary>
	public bool BroLoadComplete()
	{
		bool isComplete = true;
		for( int i = 0; i < broCount; i++ )
		{
			if( bro[i] == null )
			{
				isComplete = false;
			}
		}
		return isComplete;
	}
	/// <summary>
	/// Checks every 0.2 seconds, including once before the first check, so it finishes no sooner
	/// than 0.2 seconds after starting.
	/// </summary>
	public IEnumerator WaitForBroLoadingToFinish()
	{
		yield return new WaitForSeconds( 0.2f );
		while( !BroLoadComplete() )
		{
			yield return new WaitForSeconds( 0.2f );
		}
	}

	public static GameObject InitLoaderGameObject()
	{
		// create the bro loader
		GameObject broLoader = new GameObject( LoaderObjectName );
		BroLoader broScript = broLoader.AddComponent<BroLoader>();
		// Loading starts right after the component is added, without waiting for Start.
		broScript.InitBroObjects();

		return broLoader;
	}
}
