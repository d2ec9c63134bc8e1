/*
 * Pools audio-playing objects. Start clones the prefab 64 times under this object into the free
 * list, each deactivated. GetAudioSource moves the first free entity to the used list, activates
 * it and hands it out, or logs a warning and returns null when none remain. Each frame Update
 * finds used entities whose AudioSource has stopped, moves them back to the free list, re-parents
 * them under the pool and deactivates them.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSourceEntity: MonoBehaviour
{
	public AudioSource audioSource;

    /// <summary>
    /// Free only reads playback state, so an entity that was handed out but not yet played counts
    /// as free and is reclaimed at the pool's next Update.
    /// </summary>
    public bool Free { get { return !audioSource.isPlaying; } private set { } }

    public void Play(AudioClip clip, float pitch, float volume, bool loop)
    {
        audioSource.clip = clip;
		audioSource.Play();
        audioSource.pitch = pitch;
        audioSource.volume = volume;
        audioSource.loop = loop;
    }
}

public class AudioSourcePool : MonoBehaviour
{
    public int bufferSize=128;
    static AudioSourcePool instance;
    List<AudioSourceEntity> freeSources=new List<AudioSourceEntity>();
    List<AudioSourceEntity> usedSources=new List<AudioSourceEntity>();
    public GameObject audioSourcePrefab;

	void Start()
    {
        for (int i = 0; i < 64; i++)
        {
            GameObject clone= GameObject.Instantiate(audioSourcePrefab, transform);
			AudioSourceEntity asEntity = clone.GetComponent<AudioSourceEntity>();
            freeSources.Add(asEntity);
            clone.gameObject.SetActive(false);
        }
    }
	private void Awake()
	{
		// Set in Awake so the static GetAudioSource works from other objects' Start.
		instance= this;
	}
	void OnDestroy()
    {
        instance = null;
    }
    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < usedSources.Count; i++)
        {
			if (usedSources[i].Free)
			{
				AudioSourceEntity doneSource = usedSources[i];
				usedSources.RemoveAt(i);
				freeSources.Add(doneSource);
                doneSource.transform.SetParent(this.transform);
                doneSource.gameObject.SetActive(false);
			}
		}
    }

    static public AudioSourceEntity GetAudioSource()
	{
		if (instance.freeSources.Count == 0)
		{
            Debug.LogWarning("Audio Source pool is out of audio sources!");
			return null;
		}
		else
        {
            AudioSourceEntity result = instance.freeSources[0];
            instance.freeSources.RemoveAt(0);
            instance.usedSources.Add(result);
            result.gameObject.SetActive(true);
            return result;
        }
    }
}
