/*
 * Keeps a library of AudioClips and plays music and one-shot effects through AudioSources on scene
 * cameras. Music volume, effect volume and mute are stored as child tree items, so init must run
 * before the volume and mute properties are read. Play requests arrive as tree events through
 * receiveEvent or as direct calls. Each request finds its clip by name and binds its AudioSource
 * lazily through the scene facade. Muting does not stop any source: it sets a flag that update
 * uses to fade the global AudioListener volume a step at a time.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioFacade : TreeItem
{
	/// <summary>
	/// Created by the first addClip, so every lookup treats null as an empty library.
	/// </summary>
	private List<AudioClip> allAudio;
	
	private Camera mainCamera;
	private AudioSource primaryAudioSource;
	private AudioSource primaryMusicSource;
	private AudioListener primaryAudioListener;
	
	private TreeItem musicVolumeTreeItem;
	
	private TreeItem sfxVolumeTreeItem;
	
	private TreeItem muteTreeItem;
	
	private bool isDecrementingMasterVolume = false;
	private bool isIncrementingMasteVolume = false;
	
	/// <summary>
	/// Change in global listener volume per update call, so a full fade between 0 and 1 takes about
	/// 20 calls.
	/// </summary>
	private static float FADE_SPEED = 0.05f;
	
	public float musicVolume
	{
		get 
		{  
			return musicVolumeTreeItem.Value.Float;
		}
		set
		{
			setMusicVolume(value);
		}
	}

	public float sfxVolume 
	{
		get
		{
			return sfxVolumeTreeItem.Value.Float;
		}
		set
		{
			// Unlike musicVolume, this stores the value unclamped and changes no source; it is
			// read again each time an effect plays.
			sfxVolumeTreeItem.Value.Float = value;
		}
	}
	
	public bool isMute 
	{
		get
		{
			return muteTreeItem.Value.Bool;
		}
		set
		{
			setMute(value);
		}
	}
	
	/// <summary>
	/// Reuses stored children when present and otherwise creates them with defaults: unmuted, and
	/// both volumes at 0.5. An existing mute value is passed through setMute so the fade flags
	/// match it; no listener is bound yet, so only the flags change.
	/// </summary>
	public override void init()
	{
		muteTreeItem = getItem("isMute");
		if (muteTreeItem == null)
		{
			muteTreeItem = addItem(TreeItem.createTreeItem("isMute"));
			muteTreeItem.Value.Bool = false;
			muteTreeItem.Value.isDirty = false;
		}
		else
		{
			setMute(muteTreeItem.Value.Bool);
		}
		
		sfxVolumeTreeItem = getItem("sfxVolume");
		if (sfxVolumeTreeItem == null)
		{
			sfxVolumeTreeItem = addItem(TreeItem.createTreeItem("sfxVolume"));
			sfxVolumeTreeItem.Value.Float = 0.5f;
			sfxVolumeTreeItem.Value.isDirty = false;
		}
		
		musicVolumeTreeItem = getItem("musicVolume");
		if (musicVolumeTreeItem == null)
		{
			musicVolumeTreeItem = addItem(TreeItem.createTreeItem("musicVolume"));
			musicVolumeTreeItem.Value.Float = 0.5f;
			musicVolumeTreeItem.Value.isDirty = false;
		}
	}

	public void addAudio(AudioClip[] audioArray)
	{
		foreach (AudioClip clip in audioArray)
		{
			addClip(clip);
		}
	}
	
	/// <summary>
	/// Duplicates are detected by reference, so two different clips with the same name can both be
	/// kept.
	/// </summary>
	public void addClip(AudioClip clip)
	{
		if (allAudio == null)
		{
			allAudio = new List<AudioClip>();
		}
		if (!allAudio.Contains(clip))
		{
			allAudio.Add(clip);
		}
	}
	
	public override void receiveEvent(TreeItem eventTreeItem)
	{
		// The event item must have an "event" child; StopMusic, StopAll and unknown event strings
		// take no action here.
		string eventType = eventTreeItem.getItem("event").Value.String;
		switch (eventType)
		{
			case "PlayMusic": PlayMusic(eventTreeItem); break;
			case "PlaySFX": 	PlaySFX(eventTreeItem);	break;
			case "StopMusic": 																break;
			case "StopAll": 																break;
		}
	}

	private void setMusicVolume(float volume)
	{
		// Clamps to [0.02, 1], so 1.5 becomes 1 and 0 becomes 0.02.
		volume = Mathf.Min(1, Mathf.Max(0.02f, volume));
		musicVolumeTreeItem.Value.Float = volume;
		if (primaryMusicSource != null)
		{
			primaryMusicSource.volume = volume;
		}
	}
	
	/// <summary>
	/// On unmute the listener is re-enabled at once so the fade-in can be heard; on mute it stays
	/// enabled while update fades the volume down.
	/// </summary>
	private void setMute(bool isMute)
	{
		muteTreeItem.Value.Bool = isMute;
		isDecrementingMasterVolume = isMute;
		isIncrementingMasteVolume = !isMute;
		if (!isMute && primaryAudioListener != null)
		{
			primaryAudioListener.enabled = true;
		}
	}
	
	/// <summary>
	/// Must be called repeatedly, for example once per frame, to advance a fade. The clamps make
	/// the last step land exactly on 0 or 1, so the equality checks clear the flag.
	/// </summary>
	public void update()
	{
		if (isDecrementingMasterVolume)
		{
			if (AudioListener.volume > 0)
			{
				AudioListener.volume = Mathf.Max(0, AudioListener.volume - FADE_SPEED);
				isDecrementingMasterVolume = AudioListener.volume == 0 ? false : true;
			}
		}

		if (isIncrementingMasteVolume)
		{
			if (AudioListener.volume < 1)
			{
				AudioListener.volume = Mathf.Min(1, AudioListener.volume + FADE_SPEED);
				isIncrementingMasteVolume = AudioListener.volume == 1 ? false : true;
			}
		}
	}
	
	/// <summary>
	/// Binds the effects source once and reuses it afterwards. An exception from the camera lookup
	/// or a null camera returns false, and the caller then drops the sound.
	/// </summary>
	private bool getPrimaryAudioSource()
	{
		if (primaryAudioSource != null)
		{
			return true;
		}
		
		mainCamera = null;
		try
		{
			mainCamera = FacadeManager.gameSceneFacade.findSelectedCamera();
		}
		catch
		{
			return false;
		}
		
		if (mainCamera == null)
		{
			return false;
		}
		
		selectCamera(mainCamera);
		return true;
	}

	/// <summary>
	/// Follows the same lazy pattern for music, using the main camera's child "Primary Music
	/// Source", which must exist and carry an AudioSource.
	/// </summary>
	private bool getMusicAudioSource()
	{
		if (primaryMusicSource != null)
		{
			return true;
		}
		
		Camera sceneCamera = null;
		try
		{
			sceneCamera = FacadeManager.gameSceneFacade.findMainCamera();
		}
		catch
		{
			return false;
		}
		
		if (sceneCamera == null)
		{
			return false;
		}
		
		AudioSource oldMusicAudioSource = primaryMusicSource;

		primaryMusicSource = sceneCamera.transform.FindChild(@"Primary Music Source").audio;
		primaryMusicSource.volume = musicVolume;
		primaryMusicSource.loop = true;
		primaryMusicSource.priority = 0;
		if (oldMusicAudioSource != null)
		{
			primaryAudioSource.clip = oldMusicAudioSource.clip;
			if (oldMusicAudioSource.isPlaying)
			{
				primaryAudioSource.time = oldMusicAudioSource.time;
				primaryAudioSource.Play();
				oldMusicAudioSource.Stop();
			}
			oldMusicAudioSource.clip = null;
		}
		return true;
	}
	
	/// <summary>
	/// The camera must carry both an AudioListener and an AudioSource. The previous source's clip,
	/// and its playback position when it is playing, move to the new source before the old one is
	/// stopped, so switching cameras continues the sound.
	/// </summary>
	public void selectCamera(Camera camera_)
	{
		mainCamera = camera_;
		AudioSource oldMusicAudioSource = primaryAudioSource;
		primaryAudioListener = mainCamera.gameObject.GetComponent<AudioListener>();
		primaryAudioListener.enabled = !isMute;
	
		primaryAudioSource = mainCamera.gameObject.audio;
		primaryAudioSource.volume = musicVolume;
		primaryAudioSource.loop = true;
		if (oldMusicAudioSource != null)
		{
			primaryAudioSource.clip = oldMusicAudioSource.clip;
			if (oldMusicAudioSource.isPlaying)
			{
				primaryAudioSource.time = oldMusicAudioSource.time;
				primaryAudioSource.Play();
				oldMusicAudioSource.Stop();
			}
			oldMusicAudioSource.clip = null;
		}
	}
	
	/// <summary>
	/// Does not stop at the first match: every clip with this name is assigned and played in turn,
	/// so the last match stays on the source.
	/// </summary>
	public void setMusicClipOn(AudioSource source, string musicId)
	{
		if (allAudio == null)
		{
			return;
		}
	    foreach (AudioClip audio in allAudio)
		{
			if (audio != null)
			{
				if (musicId == audio.name)
				{
					source.clip = audio;
					source.volume = musicVolume;
					source.Play();
				}
			}
		}
	}
	
	public void setSFXClipOn(AudioSource source, string clipId)
	{
		if (allAudio == null)
		{
			return;
		}
	    foreach (AudioClip audio in allAudio)
		{
			if (audio != null)
			{
				if (clipId == audio.name)
				{
					setSFXClipOn(source, audio);
					return;
				}
			}
		}
		
		if (Debug.isDebugBuild)
		{
			Debug.LogWarning("Cannot find AudioClip [" + clipId + "], unable to play.");
		}
	}
	
	public void setSFXClipOn(AudioSource source, AudioClip audio)
	{
		// PlayOneShot scales by the source's own volume, so dividing it out first makes the heard
		// level equal sfxVolume. For example, source volume 0.5 and sfxVolume 0.5 give a scale of
		// 1 and a heard level of 0.5.
		float volume = source.volume == 0 ? 0 : 1 / source.volume * sfxVolume;
		source.PlayOneShot(audio, volume);		
	}
	
	public AudioClip getClip(string Id)
    {
		if (allAudio == null)
		{
			return null;
		}
		foreach (AudioClip audio in allAudio)
        {
			if (audio != null)
            {
				if (Id == audio.name)
                {
					return audio;
				}
			}
		}
		
		return null;
		
	}
	
	public void PlayMusic(TreeItem playEvent)
	{
		// A true "game" child selects the current mission location's audio; otherwise a
		// "musicName" child must exist.
		TreeItem isGameItem = playEvent.getItem("game");
		if (isGameItem == null || !isGameItem.Value.Bool)
		{
			PlayMusic(playEvent.getItem("musicName").Value.String);
		}
		else
		{
			string missionMusic = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.Current.location.audio;
			PlayMusic(missionMusic);
		}
	}
	
	public void PlayMusic(string audioName)
	{
		if (!getMusicAudioSource())
		{
			return;
		}
		if (allAudio == null)
		{
			return;
		}
		foreach (AudioClip audio in allAudio)
		{
			if (audio == null)
			{
				continue;
			}
			if (audio.name == audioName)
			{
				PlayMusic(audio);
				return;
			}
		}
		if (Debug.isDebugBuild)
		{
			Debug.LogWarning("Could not find music: " + audioName);
		}
	}
	
	/// <summary>
	/// Requires primaryMusicSource to be bound already, which PlayMusic(string) ensures through
	/// getMusicAudioSource.
	/// </summary>
	public void PlayMusic(AudioClip music)
	{
		primaryMusicSource.clip = music;
		primaryMusicSource.volume = musicVolume;
		primaryMusicSource.loop = true;
		primaryMusicSource.Play();
	}
	
	
	public void PlaySFX(TreeItem playEvent)
	{
		PlaySFX(playEvent.getItem("SFXName").Value.String);
	}
	
	public void PlaySFX(string audioName)
	{
		if (string.IsNullOrEmpty(audioName))
		{
			return;
		}
		if (!getPrimaryAudioSource())
		{
			return;
		}
		if (allAudio == null)
		{
			return;
		}
		foreach (AudioClip audio in allAudio)
		{
			if (audio != null)
			{
				if (audio.name == audioName)
				{
					PlaySFX(audio);
					return;
				}
			}
		}
		if (Debug.isDebugBuild)
		{
			Debug.LogWarning("Could not find SFX: " + audioName);
		}
	}
	
	public void PlaySFX(AudioClip sfx)
	{
		// Applies the same compensation as setSFXClipOn to the camera source, whose volume was set
		// to musicVolume.
		float volume = primaryAudioSource.volume == 0 ? 0 : 1 / primaryAudioSource.volume * sfxVolume;
		primaryAudioSource.PlayOneShot(sfx, volume);
	}
	
	public void Stop(TreeItem playEvent)
	{
		if (primaryAudioSource == null)
		{
			return;
		}
	}
	
	/// <summary>
	/// Stops only the camera effects source; the music source keeps playing.
	/// </summary>
	public void StopAll()
	{
		if (primaryAudioSource == null)
		{
			return;
		}
		
		primaryAudioSource.Stop();
	}
}
