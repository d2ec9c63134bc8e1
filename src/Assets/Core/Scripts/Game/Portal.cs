/*
 * A level-exit portal. Spawn plays a sound and reveals the portal by growing its visual from zero
 * to full scale. Use starts a coroutine that finishes the level, blinks and fades the screen,
 * waits for the fade, and then shows the ending story chosen by the active level id.
 */
using UnityEngine;
using System.Collections;

public class Portal : Interactable
{
    private enum State
    {
        off,
        spawned,
        idle
    }

    public enum Type
    {
        episode1,
        episode2
    }

    [SerializeField] private Transform visualRoot;
    [SerializeField] private AudioClip soundSpawn;
    [SerializeField] private Color blinkColor;

    private void Start ()
    {
        
    }

    private State state = State.off;
    private Type type = Type.episode1;

    /// <summary>
    /// Changes only the interaction label; which ending End shows depends on
    /// LiveData.ActiveLevelId, not on this type.
    /// </summary>
    public void SetType(Type portalType)
    {
        type = portalType;
        switch (type)
        {
            case Type.episode1:
                interactKeyword = "Teleport out of Grimbrook";
                break;
            case Type.episode2:
                interactKeyword = "Teleport out of Stormkeep";
                break;
        }
    }

    private bool teleporting;

    public override bool Use()
    {
        if(teleporting)
        {
            return false;
        }
        // Set before the coroutine starts and never cleared, so every later Use returns false.
        teleporting = true;
        StartCoroutine(End());
        return true;
    }

    private IEnumerator End()
    {
        Level.FinishLevel(false, true);
        Level.Player1.fader.Blink(blinkColor, false);
        Level.Player1.fader.FadeOutWithSpeed(3f, false);

        while(!Level.Player1.fader.IsOut())
        {
            yield return null;
        }

        // Level ids below 8 get the first ending, so id 7 shows endingEp1 and id 8 shows
        // endingEp2.
        if(LiveData.ActiveLevelId < 8)
            GameStateManager.ShowStoryScreen(GameState.Type.mainMenu, StoryScreen.StoryPart.endingEp1);
        else
            GameStateManager.ShowStoryScreen(GameState.Type.mainMenu, StoryScreen.StoryPart.endingEp2);
    }

    private void Update ()
    {
		if(state == State.spawned)
        {
            float scale = visualRoot.transform.localScale.x;
            // Grows by 2 per second, so the visual reaches full scale in about half a second and
            // is then clamped at 1.
            scale += Time.deltaTime * 2f;
            if(scale >= 1f)
            {
                state = State.idle;
                scale = 1f;
            }
            visualRoot.transform.localScale = Vector3.one * scale;
        }
	}

    public void Spawn()
    {
        state = State.spawned;
        SoundPlayer.PlaySoundOnPosition(soundSpawn, transform.position, 1f, 1f, 8f);
        visualRoot.transform.localScale = Vector3.zero;
        visualRoot.gameObject.SetActive(true);
    }
}
