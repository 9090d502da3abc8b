using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// UI and menu sound and music. Both scenes use it, so instance makes it from
/// ApplicationController.menuSoundControllerPrefab on first use and keeps it across loads.
/// </summary>
public class MenuSoundController : MonoBehaviour {

	private float sfxVolume;
	private float musicVolume;

	public AudioSource audioMenuMusic;

	public AudioSource audioMiniGameMusic;

	public AudioPool[] pool;

	private Dictionary<AudioType, AudioPool> audioList;

	// A faded-out source keeps playing silently, so these say which music is meant to be heard.
	private bool isMenuMusicOn;
	private bool isMiniGameMusicOn;

	private static MenuSoundController _instance;

	public static MenuSoundController instance
	{
		get
		{
			if(_instance == null)
			{
				GameObject go = Instantiate(ApplicationController.instance.menuSoundControllerPrefab);
				DontDestroyOnLoad(go);
				_instance = go.GetComponent<MenuSoundController>();
			}

			return _instance;
		}
	}

	void OnEnable()
	{
		DataController.sfxVolumeChanged += sfxVolumeChanged;
		DataController.musicVolumeChanged += musicVolumeChanged;
	}

	void OnDisable()
	{
		DataController.sfxVolumeChanged -= sfxVolumeChanged;
		DataController.musicVolumeChanged -= musicVolumeChanged;
	}

	// The pools are built in Awake, not Start: the first sound is asked for right after instance
	// makes this object. Their sources are children, so they are kept across loads with it.
	void Awake () {

		audioList = new Dictionary<AudioType, AudioPool> ();

		foreach (AudioPool obj in pool) {

			obj.length = obj.clips.Length;
			obj.sources = new AudioSource[obj.length];

			for(int i = 0; i < obj.length ; i ++){
				AudioClip ac = obj.clips[i];
				GameObject go = new GameObject();
				go.name = ac.name;
				go.transform.parent = transform;
				go.AddComponent<AudioSource>();
				go.GetComponent<AudioSource>().clip = ac;
				obj.sources[i] = go.GetComponent<AudioSource>();
			}

			audioList[obj.type] = obj;
		}

		sfxVolumeChanged(DataController.instance.sfxVolume);
		musicVolumeChanged(DataController.instance.musicVolume);
	}

	public void playFromPool (AudioType audioType)
	{
		audioList [audioType].play ();
	}

	public void sfxVolumeChanged (float newVolume)
	{
		sfxVolume = newVolume;

		foreach(KeyValuePair<AudioType,AudioPool> entry in audioList){
			entry.Value.setVolume(newVolume);
		}
	}

	public void musicVolumeChanged (float newVolume)
	{
		musicVolume = newVolume;

		if (isMenuMusicOn) {
			audioMenuMusic.volume = newVolume;
		}
		if (isMiniGameMusicOn) {
			audioMiniGameMusic.volume = newVolume;
		}
	}

	// Starting music that is already on leaves it playing where it is.
	public static void startMenuMusic ()
	{
		if (!instance.isMenuMusicOn) {
			instance.isMenuMusicOn = true;
			instance.startMusic (instance.audioMenuMusic);
		}
	}

	public static void stopMenuMusic ()
	{
		instance.audioMenuMusic.Stop ();
		instance.isMenuMusicOn = false;
	}

	public static void startMiniGameMusic ()
	{
		if (!instance.isMiniGameMusicOn) {
			instance.isMiniGameMusicOn = true;
			instance.startMusic (instance.audioMiniGameMusic);
		}
	}

	public static void stopMiniGameMusic (bool fadeout = false)
	{
		if (fadeout) {
			instance.fadeOutMusic (instance.audioMiniGameMusic);
		} else {
			instance.audioMiniGameMusic.Stop ();
		}
		instance.isMiniGameMusicOn = false;
	}

	void startMusic (AudioSource music)
	{
		music.volume = musicVolume;
		music.Play ();
	}

	void fadeOutMusic (AudioSource music)
	{
		Go.to (music, 0.4f, new GoTweenConfig ().floatProp ("volume", 0.0f).setUpdateType (GoUpdateType.TimeScaleIndependentUpdate));
	}
}
