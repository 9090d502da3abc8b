/*
 * Plays and mixes the game's audio: a fixed set of car, nitro, brake and music sources assigned in
 * the editor, plus pools of one-shot clips built at Start. Start turns each AudioPool's clips into
 * child AudioSources under a new root object, indexes the pools by AudioType, applies the stored
 * volumes and picks a random music track. Volume events from DataController and pause, resume and
 * restart events from GameController are subscribed in OnEnable and removed in OnDisable. The
 * cached sfxVolume and musicVolume are the levels that the start and fade-in methods restore.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundController : MonoBehaviour {

	/// <summary>
	/// Last value passed to sfxVolumeChanged. The brake, engine and nitro starts and the engine
	/// fade-in all reuse it.
	/// </summary>
	private float sfxVolume;
	private float musicVolume;

	public AudioSource audioCarEngine;
	
	public AudioSource audioCarNitroStart;
	
	public AudioSource audioCarNitroLoop;
	
	public AudioSource audioCarNitroEnd;
	
	public AudioSource audioCarBrake;
	
	/// <summary>
	/// Running brake fade-out coroutine, kept so startBrakeSound can cancel it. It is null when no
	/// fade is running.
	/// </summary>
	private IEnumerator audioCarBrakeEnumerator;
	
	public AudioSource audioMusic;

	public AudioClip[] musicSounds;

	public AudioPool[] pool;
	
	private Dictionary<AudioType, AudioPool> audioList;

	private static SoundController _instance;
	
	/// <summary>
	/// Finds the scene's controller on first access and caches it. It stays null while no active
	/// SoundController exists.
	/// </summary>
	public static SoundController instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<SoundController>();
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means a disabled controller stops reacting
	/// to the static events.
	/// </summary>
	void OnEnable()
	{
		DataController.sfxVolumeChanged += sfxVolumeChanged;
		DataController.musicVolumeChanged += musicVolumeChanged;
		GameController.gamePaused += gamePaused;
		GameController.gameResumed += gameResumed;
		GameController.gameRestarted += gameRestarted;
	}

	void OnDisable()
	{
		DataController.sfxVolumeChanged -= sfxVolumeChanged;
		DataController.musicVolumeChanged -= musicVolumeChanged;
		GameController.gamePaused -= gamePaused;
		GameController.gameResumed -= gameResumed;
		GameController.gameRestarted -= gameRestarted;
	}

	// Use this for initialization
	void Start () {

		GameObject parentObject = new GameObject();
		parentObject.name = "AudioPool";
		
		audioList = new Dictionary<AudioType, AudioPool> ();
		
		// Each pool gets one AudioSource per clip. Pool playback then rotates through separate
		// sources, so a new play does not cut off the previous one.
		foreach (AudioPool obj in pool) {
			
			obj.length = obj.clips.Length;
			obj.sources = new AudioSource[obj.length];
			
			for(int i = 0; i < obj.length ; i ++){
				AudioClip ac = obj.clips[i];
				GameObject go = new GameObject();
				go.name = ac.name;
				go.transform.parent = parentObject.transform;
				go.AddComponent<AudioSource>();
				go.GetComponent<AudioSource>().clip = ac;
				obj.sources[i] = go.GetComponent<AudioSource>();
			}
			
			// A later pool with the same type replaces the earlier one in the lookup, although
			// sources are still created for both.
			audioList[obj.type] = obj;
		}


		// sfxVolumeChanged walks audioList, so the stored volumes are applied only here, after the
		// pools are built.
		sfxVolumeChanged(DataController.instance.sfxVolume);
		musicVolumeChanged(DataController.instance.musicVolume);

		startMusic ();
	}

	public void playFromPool (AudioType audioType)
	{
		// Throws KeyNotFoundException if no pool of that type was configured.
		audioList [audioType].play ();
	}

	public void startBrakeSound(){
		
		// A fade still running from endBrakeSound would keep lowering the volume and then stop the
		// clip, so it is cancelled before the restart.
		if(audioCarBrakeEnumerator != null){
			StopCoroutine (audioCarBrakeEnumerator);
			audioCarBrakeEnumerator = null;
		}
		
		// A random pitch between 0.9 and 1.1 makes repeated brake sounds differ.
		audioCarBrake.pitch = Random.Range(0.9f, 1.1f);
		audioCarBrake.volume = sfxVolume;
		audioCarBrake.Play ();
	}

	public void endBrakeSound (){
		audioCarBrakeEnumerator = endBrakeSoundEnumerator();
		StartCoroutine (audioCarBrakeEnumerator);
	}

	/// <summary>
	/// Lerps the brake volume from sfxVolume to zero over 0.3 s of Time.time, stepping once per
	/// frame, and then stops the clip. Example: 0.15 s in with sfxVolume 0.8 gives 0.8 + (0 - 0.8)
	/// * 0.5 = 0.4.
	/// </summary>
	public IEnumerator endBrakeSoundEnumerator ()
	{
		float timeStart = Time.time;
		float duration = 0.3f;
		float timeEnd = timeStart + duration;
		
		float startVolume = sfxVolume;
		float endVolume = 0.0f;
		
		while(Time.time < timeEnd){
			
			audioCarBrake.volume = Mathf.Lerp(startVolume, endVolume, (Time.time - timeStart)/ duration);
			
			yield return new WaitForEndOfFrame();
		}
		
		audioCarBrake.Stop ();
		audioCarBrakeEnumerator = null;
	}

	/// <summary>
	/// Pausing fades out both the music and the engine. Resuming fades both back to their cached
	/// volumes. Restarting restores only the music.
	/// </summary>
	void gamePaused ()
	{
		fadeOutAll ();
	}

	void gameResumed ()
	{
		fadeInAll ();
	}

	void gameRestarted ()
	{
		fadeInMusicVolume ();
	}

	/// <summary>
	/// Applies the effects volume at once to the engine and to every pool source. The brake and
	/// nitro sources pick it up only the next time they start.
	/// </summary>
	public void sfxVolumeChanged (float newVolume)
	{
		sfxVolume = newVolume;
		
		audioCarEngine.volume = newVolume;

		foreach(KeyValuePair<AudioType,AudioPool> entry in audioList){
			entry.Value.setVolume(newVolume);	
		}
	}
	
	public void musicVolumeChanged (float newVolume)
	{
		this.musicVolume = newVolume;

		audioMusic.volume = newVolume;
	}

	/// <summary>
	/// Loads engine_&lt;id&gt; from Resources. If no such clip exists, the cast yields null and the
	/// engine is left without a clip. The new clip is not played here; startCarEngineSound starts
	/// it.
	/// </summary>
	public void setCarEngineSound (int id)
	{
		string pathWithFile = "Sounds/Car/engine_" + id;

		AudioClip soundToLoad = Resources.Load (pathWithFile) as AudioClip;

		audioCarEngine.clip = soundToLoad;
	}

	public void fadeInAll ()
	{
		fadeInMusicVolume ();
		fadeInCarEngineVolume ();
	}

	public void fadeOutAll ()
	{
		fadeOutMusicVolume ();
		fadeOutCarEngineVolume ();
	}

	/// <summary>
	/// The fades tween the source's volume over 0.4 s with time-scale-independent updates, so they
	/// still progress when Time.timeScale is zero.
	/// </summary>
	public void fadeOutCarEngineVolume ()
	{
		Go.to (audioCarEngine, 0.4f, new GoTweenConfig ().floatProp ("volume", 0.0f).setUpdateType (GoUpdateType.TimeScaleIndependentUpdate));
	}
	
	public void fadeInCarEngineVolume ()
	{
		Go.to (audioCarEngine, 0.4f, new GoTweenConfig ().floatProp ("volume", sfxVolume).setUpdateType (GoUpdateType.TimeScaleIndependentUpdate));
	}

	public void fadeOutMusicVolume ()
	{
		Go.to (audioMusic, 0.4f, new GoTweenConfig ().floatProp ("volume", 0.0f).setUpdateType (GoUpdateType.TimeScaleIndependentUpdate));
	}

	/// <summary>
	/// Ties the music pitch to the current time scale. For example, a time scale of 0.5 gives a
	/// pitch of 0.5, and endSlowDownAudio resets it to 1.
	/// </summary>
	public void slowDownAudio (){
		audioMusic.pitch = Time.timeScale;
	}

	public void endSlowDownAudio ()
	{
		audioMusic.pitch = 1;
	}

	public void fadeInMusicVolume ()
	{
		Go.to (audioMusic, 0.4f, new GoTweenConfig ().floatProp ("volume", musicVolume).setUpdateType (GoUpdateType.TimeScaleIndependentUpdate));
	}

	/// <summary>
	/// Caps the pitch at 2 and then scales it by Time.timeScale. For example, 2.6 at half speed
	/// becomes 2.0 * 0.5 = 1.0. No lower bound is applied.
	/// </summary>
	public void setCarEngineSoundPitch (float pitch)
	{
		if (pitch > 2.0f) {
			pitch = 2.0f;
		}

		audioCarEngine.pitch = pitch * Time.timeScale;
	}

	public void startCarEngineSound ()
	{
		audioCarEngine.volume = sfxVolume;
		audioCarEngine.Play ();
	}

	/// <summary>
	/// Plays the start sound and the loop together. stopNitroSound stops both and then plays the
	/// separate end sound.
	/// </summary>
	public void startNitroSound ()
	{
		audioCarNitroStart.volume = sfxVolume;
		audioCarNitroStart.Play ();

		audioCarNitroLoop.volume = sfxVolume;
		audioCarNitroLoop.Play ();	
	}

	public void stopNitroSound ()
	{
		audioCarNitroStart.Stop ();
		audioCarNitroLoop.Stop ();

		audioCarNitroEnd.volume = sfxVolume;
		audioCarNitroEnd.Play ();	
	}

	public void stopCarEngineSound ()
	{
		audioCarEngine.Stop ();
	}

	public void startMusic ()
	{
		// With int arguments, Random.Range excludes the maximum, so the index runs from 0 to
		// Length - 1. An empty musicSounds array makes the lookup throw.
		int ranIndex = Random.Range (0, musicSounds.Length);
		AudioClip soundToLoad = musicSounds [ranIndex];
		
		audioMusic.clip = soundToLoad;
		
		audioMusic.Play ();
	}

	public void stopMusic ()
	{
		audioMusic.Pause ();
	}

	public void resumeMusic ()
	{
		audioMusic.Play ();
	}
}

/// <summary>
/// Editor-configured group of clips for one AudioType. SoundController.Start fills sources and
/// length at runtime, and serialization skips sources, index and length.
/// </summary>
[System.Serializable]
public class AudioPool {
	public string name;
	public AudioType type;
	[System.NonSerialized]
	public AudioSource[] sources;
	public AudioClip[] clips;
	[System.NonSerialized]
	public int index;
	[System.NonSerialized]
	public int length;
	public float minInterval;
	private float lastPlay;
	
	/// <summary>
	/// Ignores a call made within minInterval seconds of the last accepted one; otherwise it plays
	/// the current source and advances round-robin. Example: three clips play 0, 1, 2 and then 0
	/// again. Because lastPlay starts at zero, calls within the first minInterval seconds of play
	/// are dropped.
	/// </summary>
	public void play ()
	{
		if (Time.time - lastPlay > minInterval) {
			lastPlay = Time.time;
			sources [index].Play ();			

			index = (index + 1) % length;
		}
	}
	
	/// <summary>
	/// Before Start fills the pool, length is zero and nothing changes.
	/// </summary>
	public void setVolume (float newVolume)
	{
		for (int i = 0; i < length; i++) {
			sources [i].volume = newVolume;
		}
	}
}
