/*
 * A singleton component that plays pooled sound effects, one background music track with
 * crossfades, and stingers that interrupt the music. Effects are registered first: each distinct
 * clip gets an audioList entry holding a pool of AudioSources, and AudioObject.index and instance
 * record which entry and source a caller used. Music and stingers are driven only from Update.
 * Each frame it reads musicObject, newMusicObject and stingerObject and steps their volumes with
 * FadeAudio using real time. Update also treats a timeScale of 0 as a pause, and pauses or resumes
 * the pooled effect sources.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Audio/AudioPlayer")]
public class AudioPlayer : SingletonMonoBehavior<AudioPlayer> {
	
	/// <summary>
	/// These are the current enable flags. The Music and SFX setters also save them to PlayerPrefs,
	/// while Mute changes only these fields.
	/// </summary>
	bool								music					= true;
	bool								sfx						= true;
	
	float								sfxVolume				= 1.0f;
	
	/// <summary>
	/// This is the number of seconds for a full fade between volume 0 and 1. At 0.5 seconds with a
	/// frame delta of 0.1, the volume moves by 0.2 per frame.
	/// </summary>
	float								musicFadeDuration		= 0.5f;
	/// <summary>
	/// Each PlayStingerClip call overwrites this value. A value of 0 makes timeDelta/duration
	/// infinite in float, so the music fade-out finishes in a single Update.
	/// </summary>
	float								stingerFadeDuration		= 0.0f;
	bool								stingerStopMusic		= false;

	/// <summary>
	/// There is one entry per registered clip, and AudioObject.index is a position in this list.
	/// Entries are removed only all at once, by Clear.
	/// </summary>
	List<InternalAudioObject>			audioList				= new List<InternalAudioObject>();
	
	/// <summary>
	/// musicObject is the track that is playing or fading. newMusicObject waits until that track
	/// has faded out and then replaces it.
	/// </summary>
	InternalAudioObject					musicObject				= null;
	InternalAudioObject					newMusicObject			= null;
	
	InternalAudioObject					stingerObject			= null;
	
	bool								paused					= false;
	/// <summary>
	/// Fades are timed with realtimeSinceStartup rather than scaled time, so they keep advancing
	/// while timeScale is 0.
	/// </summary>
	float								previousRealTime		= 0.0f;
	
	bool								muted					= false;
	
	public static byte instantiateOnAccess = 0;
	
	public bool Music
	{
		set
		{
			music = value;
			// The flag is stored as 1 or 0 so that Awake and Mute(false) can restore it.
			PlayerPrefs.SetInt( "music", music ? 1 : 0 );
		}
		get { return music; }
	}

	public bool SFX
	{
		set
		{
			sfx = value;
			PlayerPrefs.SetInt( "sfx", sfx ? 1 : 0 );
		}
		get { return sfx; }
	}
	
	public float SFXVolume
	{
		set
		{
			// Reset volume
			float v = Mathf.Clamp( value, 0.0f, 1.0f );
			if( sfxVolume != v ) {
				sfxVolume = v;
				ApplySFXVolume();
			}
		}
		get { return sfxVolume; }
	}
	
	/*******************************************************************************************
	 * Initialization
	 *******************************************************************************************/
	
	void Awake()
	{				
		// Preferences are read only when InitInstance returns true, and a missing key counts as
		// enabled. Audio objects are parented to objectInstance, so DontDestroyOnLoad keeps them
		// across scene loads as well.
		if( InitInstance() )
		{
			// Music and SFX enabled on first instantiation of this object
			if( PlayerPrefs.HasKey( "music" ) ) music = PlayerPrefs.GetInt( "music" ) == 1 ? true : false;
			else music = true;
			
			if( PlayerPrefs.HasKey( "sfx" ) ) sfx = PlayerPrefs.GetInt( "sfx" ) == 1 ? true : false;
			else sfx = true;
			
			// Don't destroy this object
			DontDestroyOnLoad( objectInstance );
			
			// Store starting real time
			previousRealTime = Time.realtimeSinceStartup;
		}
	}
	
	/*******************************************************************************************
	 * Mute
	 *******************************************************************************************/

	public void Mute( bool mute )
	{
		// The fields are written directly rather than through the properties. Muting therefore
		// leaves the saved preferences untouched, and unmuting reloads them.
		if( mute != muted )
		{
			if( mute )
			{
				sfx = false;
				music = false;
			}
			else
			{
				// Restore stored music and SFX settings
				if( PlayerPrefs.HasKey( "music" ) ) music = PlayerPrefs.GetInt( "music" ) == 1 ? true : false;
				else music = true;
				
				if( PlayerPrefs.HasKey( "sfx" ) ) sfx = PlayerPrefs.GetInt( "sfx" ) == 1 ? true : false;
				else sfx = true;
			}
			muted = mute;
		}
	}
	
	/*******************************************************************************************
	 * Update
	 *******************************************************************************************/
	
	void Update()
	{		
		// Detect pause
		if( Time.timeScale == 0 )
		{
			// paused records the last state, so PauseAudio and ResumeAudio each run once per
			// transition rather than every frame.
			if( paused == false )
			{
				PauseAudio();
			}
		}
		else
		{
			if( paused == true )
			{
				ResumeAudio();
			}
		}
		
		// Real time passed
		float dt = ( Time.realtimeSinceStartup - previousRealTime );
		previousRealTime = Time.realtimeSinceStartup;
		
		// The music state machine runs only while music is enabled and the track is not flagged to
		// stop. A stinger takes priority, then a pending track change, then fading back up to full
		// volume.
		if( musicObject != null )
		{
			if( music == true && musicObject.stop == false )
			{
				// Stop music for a stinger
				if( stingerObject != null )
				{
					// While the music is still audible, it fades out over stingerFadeDuration and
					// the stinger starts on the frame the fade completes. Later frames see volume
					// 0 and take the else branch, which waits for the stinger to end and then
					// destroys it.
					if( musicObject.source[0].volume > 0.0f )
					{
						if( FadeAudio( musicObject, dt, stingerFadeDuration, -1 ) == true )
						{
							// Start stinger 
							stingerObject.gameObject.active = true;
							stingerObject.source[0].Play();
							
							// If we should stop the music track entirely
							if( stingerStopMusic == true )
							{
								Destroy( musicObject.gameObject );
								musicObject = null;
							}
						}
					}
					else
					{
						// Start stinger if music was already silent
						if( stingerObject.gameObject.active == false )
						{
							stingerObject.gameObject.active = true;
							stingerObject.source[0].Play();
						}
						// Destroy stinger once played entirely
						else if( stingerObject.source[0].isPlaying == false )
						{
							Destroy( stingerObject.gameObject );
							stingerObject = null;
						}
					}
				}
				else
				{
					// Fade audio
					if( newMusicObject != null )
					{
						// A pending track waits until the current one reaches 0. After the swap
						// its volume is 0, so the following frames take the fade-in branch below.
						if( FadeAudio( musicObject, dt, musicFadeDuration, -1 ) == true )
						{
							// Destroy old music
							Destroy( musicObject.gameObject );
							musicObject = newMusicObject;
							newMusicObject = null;
						}
					}
					// Transition back from stinger
					else if( musicObject.source[0].volume < 1.0f )
					{
						FadeAudio( musicObject, dt, musicFadeDuration, 1 );	
					}
				}
			}
			else
			{
				// Fade out music
				if( musicObject.source[0].volume > 0.0f )
					FadeAudio( musicObject, dt, musicFadeDuration, -1 );
			}
		}
		else
		{
			// No music playing
			if( stingerObject != null )
			{
				// Start stinger if it was blocked on music
				if( stingerObject.gameObject.active == false && music == true )
				{
					stingerObject.gameObject.active = true;
					stingerObject.source[0].Play();
				}
				// Destroy stinger once played entirely
				else if( stingerObject.source[0].isPlaying == false )
				{
					Destroy( stingerObject.gameObject );
					stingerObject = null;
				}
			}
		}
	}
	
	/*******************************************************************************************
	 * Music
	 *******************************************************************************************/
	
	bool FadeAudio( InternalAudioObject audioObject, float timeDelta, float duration, int direction )
	{
		if( direction == 1 )
		{
			// Play audio
			if( audioObject.source[0].volume == 0.0f )
			{
				audioObject.source[0].time = audioObject.musicTime; // reset start position
				audioObject.source[0].Play();
			}
			
			// Fade in
			audioObject.source[0].volume += timeDelta / duration;
			
			// Return true once faded in entirely
			if( audioObject.source[0].volume > 1.0f )
			{
				audioObject.source[0].volume = 1.0f;
				return true;
			}
		}
		else if( direction == -1 )
		{	
			// Fade out
			audioObject.source[0].volume -= timeDelta / duration;
			
			// Return true once faded out entirely
			if( audioObject.source[0].volume <= 0.0f )
			{
				audioObject.source[0].volume = 0.0f;
				audioObject.musicTime = audioObject.source[0].time; // store time
				audioObject.source[0].Stop();
				return true;
			}
		}
		
		return false;
	}
	
	/*******************************************************************************************
	 * Audio clip management
	 *******************************************************************************************/
	
	public bool RegisterAudioClip( ref AudioObject audioObject )
	{
		// Returns false for a null object or a null clip. The clip is matched by reference in
		// audioList and its entry reused; otherwise a new entry is appended with a child
		// GameObject named after the clip. Either way, audioObject.index is set. A repeat
		// registration overwrites the entry's playDuringPause.
		if( audioObject == null || audioObject.audioClip == null )
			return false;
		
		bool audioObjectCreated = true;
		
		for( int i = 0; i < audioList.Count; ++i )
		{		
			if( audioList[i].audioClip == audioObject.audioClip )
			{
				audioObject.index = i;
				audioList[i].playDuringPause = audioObject.playDuringPause;
				audioObjectCreated = false;
				break;
			}
		}
		
		// Create new audio object
		if( audioObjectCreated == true )
		{
			// Create audio object
			InternalAudioObject newAudioObject = new InternalAudioObject();
			newAudioObject.audioClip = audioObject.audioClip;
			
			// Create audio object's game object
			newAudioObject.gameObject = new GameObject( audioObject.audioClip.name );
			newAudioObject.gameObject.transform.parent = AudioPlayer.objectInstance.transform;
			newAudioObject.playDuringPause = audioObject.playDuringPause;
			
			audioObject.index = audioList.Count;
			audioList.Add( newAudioObject );
		}
		
		// Create additional audio objects
		while( audioObject.maximumInstances > audioList[audioObject.index].source.Count )
		{
			AudioSource source = (AudioSource)audioList[audioObject.index].gameObject.AddComponent<AudioSource>();
			source.clip = audioObject.audioClip;
			source.rolloffMode = AudioRolloffMode.Linear; // Disable 3D rolloff
			source.playOnAwake = false;
			audioList[audioObject.index].source.Add( source );
		}

		
		return true;
	}

	public void RegisterAudioClip( ref MultiAudioObject audioObject )
	{
		// Init builds the sub-objects first. The AudioObject overload rejects any that stay null
		// because their clip was not assigned.
		audioObject.Init();
		RegisterAudioClip( ref audioObject.introAudioObject );
		RegisterAudioClip( ref audioObject.loopAudioObject );
		RegisterAudioClip( ref audioObject.outroAudioObject );
	}
	
	public void Clear()
	{
		// After this runs, AudioObjects keep their old index values, which no longer refer to any
		// entry.
		for( int i = 0; i < audioList.Count; ++i )
		{
			audioList[i].source.Clear();
			Destroy( audioList[i].gameObject );
		}
		audioList.Clear();
	}
	
	/*******************************************************************************************
	 * SFX
	 *******************************************************************************************/
	
	public bool PlayAudioClip( ref AudioObject audioObject )
	{
		return PlayAudioClip( ref audioObject, Vector3.zero );
	}
	
	public bool PlayAudioClip( ref AudioObject audioObject, Vector3 pos )
	{
		return PlayAudioClip( ref audioObject, pos, -1.0f );
	}
	
	public bool PlayAudioClip( ref AudioObject audioObject, Vector3 pos, float delay )
	{
		// A registered object plays through its own entry. An unregistered one (index -1) is
		// matched by clip and, if that fails, falls back to an untracked one-shot. The overall
		// result is true when a source was assigned or a one-shot was created.
		if( audioObject.index != -1 )
		{
			// Don't restart a looping clip that is still playing
			if( audioObject.loop == true && audioObject.instance != -1 && audioList[audioObject.index].source[audioObject.instance].isPlaying == true )
				return false;
			
			// Pitch variance
			if( audioObject.pitchVariance > 0.0f )
				audioObject.pitch = Random.Range( 1.0f - audioObject.pitchVariance, 1.0f + audioObject.pitchVariance );
			
			// Play audio clip by id
			audioObject.instance = PlayAudioClip( audioObject.index, audioObject.pitch, audioObject.loop, pos, delay );

			if( audioObject.instance != -1 ) {
				return true;
			}
		}
		else if( audioObject.audioClip != null )
		{		
			// Search for instance based on audio clip
			for( int i = 0; i < audioList.Count; ++i )
			{
				if( audioList[i].audioClip == audioObject.audioClip )
				{
					if( audioObject.pitchVariance > 0.0f )
						audioObject.pitch = Random.Range( 1.0f - audioObject.pitchVariance, 1.0f + audioObject.pitchVariance );
				
					// If every source in the matching entry is busy, this returns -1 and control
					// falls through to the one-shot.
					audioObject.instance = PlayAudioClip( i, audioObject.pitch, audioObject.loop, pos, delay );
					if( audioObject.instance != -1 )
						return true;
				}
			}
			
			// Play a one shot
			if( sfx == true )
			{
				// Create
				GameObject oneShot = new GameObject( "One shot audio" );
				AudioSource oneShotSource = (AudioSource)oneShot.AddComponent<AudioSource>();
				oneShotSource.clip = audioObject.audioClip;
				oneShotSource.rolloffMode = AudioRolloffMode.Linear; // Disable 3D rolloff
				
				// Play
				if( delay > 0.0f )
				{
					// The delay in seconds is converted using the clip's frequency, so 0.5 seconds
					// of a 44100 Hz clip gives 22050.
					oneShotSource.Play( (ulong)(oneShotSource.clip.frequency * delay) );
				}
				else
					oneShotSource.Play();
				
				// Destroy
				Destroy( oneShot, (float)audioObject.audioClip.length );
				
				return true;
			}
		}
		
		return false;
	}

	public bool PlayAudioClip( ref MultiAudioObject audioObject )
	{
		return PlayAudioClip( ref audioObject, Vector3.zero );
	}

	public bool PlayAudioClip( ref MultiAudioObject audioObject, Vector3 pos )
	{
		// Intro and loop share one pitch. Random.Range returns exactly 1 when the variance is 0.
		// The loop is queued with delay = intro length / pitch, so a 2-second intro at pitch 1.25
		// starts the loop after 1.6 seconds. The outro only receives the pitch, ready for
		// StopAudioClip. When a loop exists, the return value is the loop's result.
		audioObject.Init();
		bool ret = false;
		float delay = -1.0f;
		float pitch = Random.Range( 1.0f - audioObject.pitchVariance, 1.0f + audioObject.pitchVariance );
		if( audioObject.introAudioObject != null )
		{
			audioObject.introAudioObject.pitch = pitch;
			ret = PlayAudioClip( ref audioObject.introAudioObject, pos );
			delay = audioObject.introAudioClip.length / audioObject.introAudioObject.pitch;
		}

		if( audioObject.loopAudioObject != null )
		{
			audioObject.loopAudioObject.pitch = pitch;
			ret = PlayAudioClip( ref audioObject.loopAudioObject, Vector3.zero, delay );
		}

		if( audioObject.outroAudioObject != null )
		{
			audioObject.outroAudioObject.pitch = pitch;
		}
		return ret;
	}

	int PlayAudioClip( int index, float pitch, bool loop, Vector3 pos, float delay )
	{
		// Uses the first source in the entry that is not playing and returns its slot, or -1 when
		// all maximumInstances sources are busy. The slot is returned even when SFX is off, so the
		// caller records an instance that is configured but silent.
		for( int i = 0; i < audioList[index].source.Count; ++i )
		{
			AudioSource source = audioList[index].source[i];
			if( source != null && source.isPlaying == false )
			{
				// All sources share one GameObject, so only a single-source entry is moved to pos.
				if( audioList[index].source.Count == 1 )
					audioList[index].gameObject.transform.position = pos;

				source.pitch = pitch;
				source.loop = loop;
				source.volume = sfxVolume;

				if( sfx == true )
				{
					// Play
					if( delay > 0.0f )
						source.Play( (ulong)(source.clip.frequency * delay) );
					else
						source.Play();
					
					// Pause
					if( paused == true && audioList[index].playDuringPause == false )
						source.Pause();
				}
				
				return i;
			}
		}
		
		return -1;
	}
	
	public void StopAudioClip( ref AudioObject audioObject )
	{
		// The index path checks bounds because Clear may have emptied the list after the index was
		// assigned. instance goes back to -1 so that a looping clip can be started again.
		if( audioObject != null && audioObject.instance != -1 )
		{
			// Index based association
			if( audioObject.index != -1 )
			{
				if( audioObject.index < audioList.Count )
				{
					if( audioObject.instance < audioList[audioObject.index].source.Count && audioList[audioObject.index].source[audioObject.instance] != null )
						audioList[audioObject.index].source[audioObject.instance].Stop();
				}
				audioObject.instance = -1;
			}
			// Audio clip based association
			else
			{
				for( int i = 0; i < audioList.Count; ++i )
				{
					if( audioList[i].audioClip == audioObject.audioClip )
					{
						audioList[i].source[audioObject.instance].Stop();
						audioObject.instance = -1;
					}
				}
			}
		}
	}

	public void StopAudioClip( ref MultiAudioObject audioObject )
	{
		// Stopping a multi-part sound stops the intro and loop and then plays the outro.
		if( audioObject.introAudioObject != null )
			StopAudioClip( ref audioObject.introAudioObject );
		if( audioObject.loopAudioObject != null )
			StopAudioClip( ref audioObject.loopAudioObject );
		if( audioObject.outroAudioObject != null )
			PlayAudioClip( ref audioObject.outroAudioObject );
	}

	public void StopAudioClip( ref MultiAudioObject audioObject, bool noOutro )
	{
		// When noOutro is true, the outro is stopped instead of played.
		if( audioObject.introAudioObject != null )
			StopAudioClip( ref audioObject.introAudioObject );
		if( audioObject.loopAudioObject != null )
			StopAudioClip( ref audioObject.loopAudioObject );
		if( audioObject.outroAudioObject != null )
		{
			if( noOutro )
			{
				StopAudioClip( ref audioObject.outroAudioObject );
			}
			else
			{
				PlayAudioClip( ref audioObject.outroAudioObject );
			}
		}
	}
	
	/*******************************************************************************************
	 * Music
	 *******************************************************************************************/
	
	public void PlayMusicClip( AudioClip musicClip )
	{
		// Delete pending music
		if( newMusicObject != null )
			Destroy( newMusicObject.gameObject );
		
		// Create music
		newMusicObject = new InternalAudioObject();
		newMusicObject.audioClip = musicClip;
		
		// Create music game object
		newMusicObject.gameObject = new GameObject( "Music" );
		newMusicObject.gameObject.transform.parent = AudioPlayer.objectInstance.transform;
		
		// Create music audio source
		AudioSource source = (AudioSource)newMusicObject.gameObject.AddComponent( "AudioSource" );
		source.clip = musicClip;
		source.rolloffMode = AudioRolloffMode.Linear; // Disable 3D rolloff
		source.priority = 0;
		source.loop = true;
    source.volume = 0.0f;
		newMusicObject.source.Add( source );
		
		// Start and reset music time
		newMusicObject.musicTime = (float)0.0f;
		
		// No active music
		if( musicObject == null )
		{
			musicObject = newMusicObject;
			newMusicObject = null;
			source.Play();
		}
		else // Start new music
		{
			musicObject.stop = false;
		}
	}
	
	public void StopMusicClip()
	{
      // This only flags the track. Update then fades it out, and the object is kept.
      if (musicObject != null) {
        musicObject.stop = true;
      }
	}
	
	public AudioClip GetMusicClip()
	{
		if( musicObject != null )
			return musicObject.audioClip;
		
		return null;
	}

	public void PlayStingerClip( AudioClip stingerClip, float fadeDuration ) {
		PlayStingerClip( stingerClip, fadeDuration, false );
	}

	public void PlayStingerClip( AudioClip stingerClip, float fadeDuration, bool stopMusic )
	{
		// Create stinger
		stingerObject = new InternalAudioObject();
		stingerObject.audioClip = stingerClip;
		
		// Create stinger game object
		stingerObject.gameObject = new GameObject( "Stinger" );
		stingerObject.gameObject.transform.parent = AudioPlayer.objectInstance.transform;
		
		// Create stinger audio source
		AudioSource source = (AudioSource)stingerObject.gameObject.AddComponent( "AudioSource" );
		source.clip = stingerClip;
		source.rolloffMode = AudioRolloffMode.Linear; // Disable 3D rolloff
		source.priority = 0;
		source.loop = false;
		stingerObject.source.Add( source );
		
		// Start hidden until music is faded out
		stingerObject.gameObject.active = false;
		
		// Fade duration
		stingerFadeDuration = fadeDuration;
		stingerStopMusic = stopMusic;
	}
	
	/*******************************************************************************************
	 * Sounds
	 *******************************************************************************************/
	
	void PauseAudio()
	{
		// Iterate
		for( int i = 0; i < audioList.Count; ++i )
		{
			for( int j = 0; j < audioList[i].source.Count; ++j )
			{
				// Pause
				if( audioList[i].source[j].isPlaying == true )
					audioList[i].source[j].Pause();
			}
		}
		
		paused = true;
	}
	
	void ResumeAudio()
	{
		// Iterate
		for( int i = 0; i < audioList.Count; ++i )
		{
			for( int j = 0; j < audioList[i].source.Count; ++j )
			{
				// Resume play
				if( audioList[i].source[j].isPlaying == false && 
					audioList[i].source[j].time > 0.0f )
				{
					audioList[i].source[j].Play();
				}
			}
		}
		
		paused = false;
	}
	
	void ApplySFXVolume()
	{
		// Iterate
		for( int i = 0; i < audioList.Count; ++i )
		{
			for( int j = 0; j < audioList[i].source.Count; ++j )
			{
				// Look for non-null sound objects that are not playing but still have data in them
				if( audioList[i].source[j] != null && 
					audioList[i].source[j].isPlaying == false && 
					audioList[i].source[j].time > 0.0f )
				{
					audioList[i].source[j].volume = sfxVolume;
				}
			}
		}
	}
}
