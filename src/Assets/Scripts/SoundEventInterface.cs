/*
 * Plays one of three sounds set in the inspector, either placed at this object in the world or as
 * a plain sound on a channel.
 */
using UnityEngine;

public class SoundEventInterface : MonoBehaviour
{
    [SerializeField] private SoundInfo sound1;
    [SerializeField] private SoundInfo sound2;
    [SerializeField] private SoundInfo sound3;

    public void PlaySound1()
    {
        // Channel type and volume apply only when playInWorld is off.
        if (sound1.playInWorld)
            PlaySound(ref sound1);
        else SoundPlayer.PlaySound(sound1.clip, sound1.channelType, sound1.volume);
    }

    public void PlaySound2()
    {
        if (sound2.playInWorld)
            PlaySound(ref sound2);
        else SoundPlayer.PlaySound(sound2.clip, sound2.channelType, sound2.volume);
    }

    public void PlaySound3()
    {
        if (sound3.playInWorld)
            PlaySound(ref sound3);
        else SoundPlayer.PlaySound(sound3.clip, sound3.channelType, sound3.volume);
    }

    /// <summary>
    /// World sounds play only when player 0 is within minRange. They ignore the channel and volume
    /// fields, using volume 1 and a random pitch between 0.9 and 1.1.
    /// </summary>
    private void PlaySound(ref SoundInfo info)
    {
        if ((transform.position - Level.GetPlayer(0).transform.position).magnitude > info.minRange) return;

        SoundPlayer.PlaySoundOnPosition(info.clip, transform.position, 1f, Random.Range(0.9f, 1.1f), -1);
    }

    [System.Serializable]
    public class SoundInfo
    {
        public AudioClip clip;
        public SoundPlayer.SoundChannelType channelType;
        public bool playInWorld = true;
        public float minRange;
        public float volume = 1f;
    }
}
