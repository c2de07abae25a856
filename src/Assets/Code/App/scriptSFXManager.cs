using UnityEngine;

public sealed class scriptSFXManager : MonoBehaviour {

	public AudioClip m_toiletFlush;
	public AudioClip m_fart;
	public AudioClip m_hit;

	AudioSource m_fartAudioSource;

	public static scriptSFXManager sm_this;

	void Awake (){
	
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

	public static void PlayToiletFlush( Vector3 position )
	{
		Play(sm_this.m_toiletFlush, position, false);
	}

	//Loops until the caller stops it; the last one goes when the next one starts.
	public static AudioSource PlayFart( Vector3 position )
	{
		if(sm_this.m_fartAudioSource != null)
		{
			Destroy(sm_this.m_fartAudioSource.gameObject);
		}
		sm_this.m_fartAudioSource = Play(sm_this.m_fart, position, true);
		return sm_this.m_fartAudioSource;
	}

	public static void PlayHit( Vector3 position )
	{
		Play(sm_this.m_hit, position, false);
	}

	//Plays the clip at the position on an AudioSource of its own; one that plays once goes when it ends.
	static AudioSource Play( AudioClip clip, Vector3 position, bool loop )
	{
		GameObject gO = new GameObject("SFX " + clip.name);
		gO.transform.position = position;
		AudioSource source = gO.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = loop;
		source.Play();

		if(!loop)
		{
			Destroy(gO, clip.length);
		}
		return source;
	}
}
