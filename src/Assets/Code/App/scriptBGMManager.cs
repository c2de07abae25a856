/*
 * Keeps one persistent music player that turns static requests into clip changes each frame.
 * Callers set a track through Play or queue a one-shot through Override; Update starts a new clip
 * whenever sm_play differs from sm_playing. For an override it saves the interrupted id in
 * sm_backup and schedules ResumeBackup after the clip length plus a silence gap. Pausing, losing
 * focus and zero volume stop the source but copy sm_playing back into sm_play so the same track
 * restarts later.
 */
using UnityEngine;
using Structs;

public sealed class scriptBGMManager : MonoBehaviour {

	public AudioClip m_bgm1;
	public AudioClip m_bgm2;
	public AudioClip m_bgm3;

	public AudioClip m_jingleMatchStart;
	public AudioClip m_jingleMatchEnd;

	public float m_jingleSilenceMatchStartS = 0.5f;
	public float m_jingleSilenceMatchEndS = 0.5f;

	/// <summary>
	/// -1 means no track; sm_play is the requested id and sm_playing the one the AudioSource holds.
	/// </summary>
	public static int sm_play = -1;
	public static int sm_playing = -1;
	public static int sm_override = -1;

	public static int sm_backup = -1;
	public static float sm_bgmVolume = 0.5f;
	public static int sm_resumeBackupCounter;
	public static bool sm_paused; 

	public static scriptBGMManager sm_this;

	//The ids that Play and Override take, as Update's switch reads them.
	public static class BGM
	{
		public const int music0 = 0;
	}

	void Awake (){
	
		// A later copy destroys itself, so only the first instance survives scene loads and runs
		// Update.
		if(sm_this!=null)
		{
			DestroyImmediate(gameObject);
		} 
		else 
		{
			DontDestroyOnLoad(gameObject);
			sm_this = this;
		}
	}
	
	//Called when a level has been loaded
	void OnLevelWasLoaded()
	{
	}

	[Obfuscar.Obfuscate]
	public static void Play( int iD )
	{
		sm_play = iD;
		// Clearing sm_backup makes a pending ResumeBackup do nothing, so an explicit Play wins
		// over a resume.
		sm_backup = -1;
		sm_override = -1;
	}

	[Obfuscar.Obfuscate]
	public static void Override( int iD )
	{
		sm_override = iD;
	}

	void Update(){

		if(sm_paused)
		{
			return;
		}

		bool overridden = false;
		if(sm_override >= 0)
		{
			// A requested but not yet started id is preferred over the current one as the track to
			// return to.
			sm_backup = sm_playing;
			if(sm_play >= 0)
			{
				sm_backup = sm_play;
			}
			sm_play = sm_override;
			sm_override = -1;
			overridden = true;
		}

		if(sm_bgmVolume <= 0.0f)
		{
			if(sm_playing >= 0)
			{
				sm_play = sm_playing;
				sm_playing = -1;
				GetComponent<AudioSource>().Stop();
			}
			return;
		}

		if(sm_play == sm_playing)
		{
			if(GetComponent<AudioSource>().volume != sm_bgmVolume)
				GetComponent<AudioSource>().volume = sm_bgmVolume;
			return;
		}

		GetComponent<AudioSource>().Stop();
		
		int songToPlay = sm_play;
		float silenceControl = 0f;
		switch (songToPlay){
		// Ids 3 to 5, and any other id, fall to default and keep whatever clip the source already
		// had.
		case 0:
			GetComponent<AudioSource>().clip = m_bgm1;
			break;
		case 1:
			GetComponent<AudioSource>().clip = m_bgm2;
			break;
		case 2:
			GetComponent<AudioSource>().clip = m_bgm3;
			break;
		case 6:
			GetComponent<AudioSource>().clip = m_jingleMatchStart;
			silenceControl = m_jingleSilenceMatchStartS;
			break;
		case 7:
			GetComponent<AudioSource>().clip = m_jingleMatchEnd;
			silenceControl = m_jingleSilenceMatchEndS;
			break;
		default:
			break;
		}

		// Overrides play once; normal tracks loop.
		GetComponent<AudioSource>().loop = !overridden;
		GetComponent<AudioSource>().volume = sm_bgmVolume;
		GetComponent<AudioSource>().Play();

		if(overridden)
		{
			// Only the last overlapping override resumes: two overrides give 2, the first callback
			// drops it to 1 and returns, the second drops it to 0 and resumes.
			sm_resumeBackupCounter += 1;
			Invoke("ResumeBackup", GetComponent<AudioSource>().clip.length + silenceControl);
		}

		sm_playing = sm_play;
	}
	
	void OnApplicationPause(bool pause)
	{
		OnApplicationFocus(!pause);
	}
	
	void OnApplicationFocus(bool focus)
	{
		if(focus)
		{
			sm_paused = false;
			AudioListener.volume = 1.0f;
		}
		else
		{
			PauseMusic();
		}
	}
	
	void OnApplicationQuit()
	{
		PauseMusic();
	}

	[Obfuscar.Obfuscate]
	public static void PauseMusic()
	{
		if(sm_playing >= 0)
		{
			sm_play = sm_playing;
			sm_playing = -1;
		}
		sm_paused = true;
		if(sm_this != null)
		{
			sm_this.GetComponent<AudioSource>().Stop();
		}
		AudioListener.volume = 0f;
	}

	void ResumeBackup()
	{
		sm_resumeBackupCounter -= 1;
		if(sm_resumeBackupCounter > 0)
		{
			return;
		}
		if(sm_backup < 0)
		{
			return;
		}
		Play(sm_backup);
	}
}
