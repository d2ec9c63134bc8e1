/*
 * At random intervals drawn from playInterval, plays a randomly chosen animation from a list of
 * names. It uses the SpriteAnimation if one is set, otherwise the MeshAtlasAnimation.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpriteAnimationPlayer : MonoBehaviour
{
    public SpriteAnimation spriteAnimation;

    public MeshAtlasAnimation meshAnimation;

    public string[] animations;

    public RangeFloat playInterval;

    public bool ignoreSystemPause = false;

    float timer;

    public bool Paused
    {
        get { return paused; }
        private set {}
    }

    bool paused = false;

    void Start()
    {
        // The first play also waits a random delay from playInterval.
        timer = playInterval.Random;
    }

    void Update()
    {
        if(paused)
            return;

        if(!ignoreSystemPause && Game.Paused)
            return;

        if(animations.Length == 0)
            return;

        timer -= Time.deltaTime;

        if(timer <= 0)
        {
            timer = playInterval.Random;

            int idx = (animations.Length == 1 ? 0 : Random.Range(0, animations.Length));

            if(spriteAnimation)
            {
                // If the chosen name is already playing, SpriteAnimation.Play leaves it running
                // instead of restarting it.
                spriteAnimation.Play(animations[idx]);
            }
            else if(meshAnimation)
            {
                meshAnimation.PlayAnimation(animations[idx], null);
            }
        }
    }

    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }
}
