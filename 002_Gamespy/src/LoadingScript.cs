/*
 * Runs the whole scene transition as one coroutine. It resets per-scene managers, optionally
 * refreshes downloadable bundles, and prepares mission pools. It then loads the target scene, plus
 * the HUD scene additively for gameplay, and waits for the Loader, multiplayer and any movie
 * before clearing settings.SceneLoading and destroying itself. GameSettings supplies the inputs
 * (LoadingToGameplay, SceneToLoad, HUDSceneToLoad) and receives the status text. Mission objects
 * are parented under this DontDestroyOnLoad object so they cross the scene change, and are
 * detached just before it is destroyed.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("")]
public class LoadingScript : MonoBehaviour {
	
	/// <summary>
	/// Suffix tried first on gameplay scene names; Start falls back to the plain name when the
	/// suffixed level does not load.
	/// </summary>
	public static readonly string GameplayLevelSuffix = "_Baked";
	
	public AudioSource onPlaySound;
	
	private AsyncOperation mainSceneLoad;
	private AsyncOperation hudSceneLoad;
	
	private GameObject entityPoolRoot;
	private GameObject healthBarsRoot;
	private GameObject indicatorsRoot;
	private GameObject pfxPoolManager;
	
	private GameSettings settings;
	
	IEnumerator Start()
	{
		SingletonMonoBehavior<AudioPlayer>.Instance.Clear();
		
		SingletonClass<EntityManager>.ResetInstance();
		SingletonClass<EnvironmentManager>.ResetInstance();
		SingletonClass<SimpleColliderManager>.ResetInstance();
		SingletonMonoBehavior<MultiplayerPacketManager>.Instance.Reset();
		
		settings = SingletonClass<GameSettings>.Instance;
		
		DontDestroyOnLoad(this.gameObject);
		
		Time.timeScale = 1.0f;
		
		// The bundle refresh runs only when it was requested and multiplayer is IDLE. Status texts
		// are written only while the loading screen is open.
		if( SingletonMonoBehavior<Loader>.Instance.BundleRefreshRequested && SingletonMonoBehavior<Multiplayer>.Instance.State == Multiplayer.MultiplayerState.IDLE )
		{
			if(settings.LoadingScreenOpen)
			{
				settings.LoadingScreenStatusText = Localization.instance.Get("Content_Checking");
			}
			
			// Retrieve the bundle version data
			yield return StartCoroutine( SingletonMonoBehavior<Loader>.Instance.RetrieveBundleVersionData() );
			
			if( SingletonMonoBehavior<Loader>.Instance.BundleUpdatesAvailable && settings.LoadingScreenOpen )
			{
				settings.LoadingScreenStatusText = Localization.instance.Get("Content_Downloading");
			}
			
			yield return StartCoroutine( SingletonMonoBehavior<Loader>.Instance.RetrieveAndCacheBundles() );
			
			yield return StartCoroutine( GameApp.Instance.UpdateDynamicContent() );
			
			if(settings.LoadingScreenOpen)
			{
				// The language may have changed so get a newly localized string just to be safe.
				settings.LoadingScreenStatusText = settings.LoadingToGameplay ? Localization.instance.Get("Loading_Mission") : Localization.instance.Get("Loading_Menus");
			}
		}
		
		if( settings.LoadingToGameplay )
		{
			if(SingletonClass<QualityManager>.Instance.GetQuality() == QualityManager.Quality.LOW_RES)
			{
				SingletonMonoBehavior<PlayHavenHandler>.Instance.Destroy();
			}
			else
			{
				SingletonMonoBehavior<PlayHavenHandler>.Instance.CancelContentRequest();
			}

			// The pool roots must exist before the pool file loads, because
			// LoadMissionPoolComplete parents its objects under entityPoolRoot.
			InitialMissionObjects();
			string poolFile = SingletonClass<PlanetDataManager>.Instance.GetMissionPoolFileName(settings.Planet, settings.Mission, settings.GameMode);
			SingletonMonoBehavior<Loader>.Instance.LoadText(poolFile, Loader.BundleType.Data, LoadMissionPoolComplete);
			yield return StartCoroutine(WaitForLoaderFinish());
		}
		else
		{
			SingletonMonoBehavior<PlayHavenHandler>.Instance.Restore();
		}

		// Automatic bundle loading is paused only while the main scene loads asynchronously, and
		// is resumed right after.
		SingletonMonoBehavior<Loader>.Instance.PauseAutomaticBundleLoading = true;
		if( settings.LoadingToGameplay == false )
		{
			mainSceneLoad = Application.LoadLevelAsync(settings.SceneToLoad);
		}
		else
		{
			mainSceneLoad = Application.LoadLevelAsync(settings.SceneToLoad + GameplayLevelSuffix);
			// LoadLevelAsync returns null when the suffixed level is not available, so the
			// unsuffixed scene is loaded instead. If both are null, the wait is skipped.
			if(mainSceneLoad == null)
			{
				mainSceneLoad = Application.LoadLevelAsync(settings.SceneToLoad);
			}
		}
		
		if(mainSceneLoad != null)
		{
			yield return mainSceneLoad;
		}
		
		SingletonMonoBehavior<Loader>.Instance.PauseAutomaticBundleLoading = false;
		
		if( settings.LoadingToGameplay )
		{
			yield return StartCoroutine(WaitForLoaderFinish());
			if(SingletonClass<QualityManager>.Instance.GetQuality() == QualityManager.Quality.LOW_RES)
			{
				PlayRandomAudio[] randomAudio = Resources.FindObjectsOfTypeAll(typeof(PlayRandomAudio)) as PlayRandomAudio[];
				for(int i = 0; i < randomAudio.Length; ++i)
				{
					randomAudio[i].Optimize();
				}
			}
			hudSceneLoad = Application.LoadLevelAdditiveAsync(settings.HUDSceneToLoad);			
		}
		
		// hudSceneLoad is set only on the gameplay path, so the menu path skips both the HUD wait
		// and the unused-asset unload.
		if(hudSceneLoad != null)
		{
			yield return hudSceneLoad;
			yield return StartCoroutine(SingletonClass<QualityManager>.Instance.UnloadUnusedAssets(true));
		}
		
		yield return StartCoroutine(WaitForLoaderFinish());
		yield return StartCoroutine(WaitForMultiplayerState());
		yield return StartCoroutine(WaitForMovieFinish());
		
		SingletonMonoBehavior<AudioPlayer>.Instance.Mute(false);
		settings.SceneLoading = false;
		
		//Remove all of LoadingScript's children, 
		//  they are top-level in the new scene
		if( settings.LoadingToGameplay )
		{
			// Destroying this object would also destroy its children. Each pass unparents the last
			// child, which lowers childCount until the loop ends.
			while(this.gameObject.transform.childCount > 0)
			{
				Transform childTransform = this.gameObject.transform.GetChild(this.gameObject.transform.childCount - 1);
				childTransform.parent = null;
			}
		}		
		
		Destroy(this.gameObject);
	}

	private void InitialMissionObjects()
	{
		entityPoolRoot = new GameObject(EntitySpawnManager.ExternalPoolRootName);
		entityPoolRoot.transform.parent = this.gameObject.transform;

		healthBarsRoot = EnemyHealthBar.InitRootGameObject();
		healthBarsRoot.transform.parent = this.gameObject.transform;

		indicatorsRoot = OffscreenObjectIndicator.InitRootGameObject();
		indicatorsRoot.transform.parent = this.gameObject.transform;
		
		pfxPoolManager = ParticlePoolManager.InitSingletonInstance();
		pfxPoolManager.transform.parent = this.gameObject.transform;
	}
	
	private void LoadMissionPoolComplete(TextAsset loadedText, object assetInfo)
	{
		if (loadedText != null && loadedText.text != null && loadedText.text.Length > 0)
		{
			// Only non-empty text is processed. Each object built from the JSON joins
			// entityPoolRoot, so it travels with this object until Start detaches it.
			string jsonString = new string(loadedText.text.ToCharArray());
			
			GameObject[] gameObjects = AssetOverrides.ProcessSceneData(jsonString);
			foreach (GameObject go in gameObjects)
			{
				go.transform.parent = entityPoolRoot.transform;
			}
		}
	}
	
	
	
	private IEnumerator WaitForLoaderFinish()
	{
		// Always waits at least 0.2 s before the first IsBusy check, then polls every 0.2 s.
		yield return new WaitForSeconds(0.2f);
		while( SingletonMonoBehavior<Loader>.Instance.IsBusy )
		{
			yield return new WaitForSeconds(0.2f);
		}
	}
	
	private IEnumerator WaitForMultiplayerState()
	{
		// Polls every 0.2 s until the state is IDLE or an exit case applies. LOST_CONNECTION
		// disconnects the match before leaving. GAMEPLAY, a SamsungMagnet INVITED_SET_PROFILE
		// state or an available invite end the wait directly. Each pass in LOADING reports
		// FinishedLoading to both Multiplayer and MultiplayerPacketManager.
		Multiplayer multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		
		Multiplayer.MultiplayerState currentState = multiplayer.State;
		
		while( currentState != Multiplayer.MultiplayerState.IDLE )
		{
			if( currentState == Multiplayer.MultiplayerState.LOADING ) 
			{
				multiplayer.FinishedLoading();
				SingletonMonoBehavior<MultiplayerPacketManager>.Instance.FinishedLoading();		
				
				if( multiplayer.State == Multiplayer.MultiplayerState.WAITING_FOR_REMOTE_TO_LOAD )
				{
					settings.LoadingScreenStatusText = Localization.instance.Get("Loading_WaitForPlayers");
				}
			}
			else if( currentState == Multiplayer.MultiplayerState.LOST_CONNECTION )
			{
				multiplayer.DisconnectMultiplayerMatch();
				break;	
			}
			else if( currentState == Multiplayer.MultiplayerState.GAMEPLAY )
			{
				break;
			}
			else if(SingletonMonoBehavior<Multiplayer>.Instance.multiplayerType == Multiplayer.MultiplayerType.SamsungMagnet && currentState == Multiplayer.MultiplayerState.INVITED_SET_PROFILE)
			{
				break;
			}
			else if(GameApp.Instance.isInviteAvailable)
			{
				break;
			}
			
			yield return new WaitForSeconds(0.2f);
			currentState = multiplayer.State;

		}
	}
	
	private IEnumerator WaitForMovieFinish()
	{
		// Polls every 0.2 s while ZenmetorMoviePlayer reports that it is playing.
		while( ZenmetorMoviePlayer.IsPlaying() )
		{
			yield return new WaitForSeconds(0.2f);		
		}
		
	}
}
