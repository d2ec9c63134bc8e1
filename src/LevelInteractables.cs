/*
 * When used, this interactable triggers an achievement, a screen effect, a sound and a camera
 * shake, then hides its action label for two seconds while a countdown runs.
 */
using UnityEngine;

public class OneRing : Interactable
{
    [SerializeField]
    AudioClip sound;

    float usedTimer = 0f;

    internal override bool CanShowActionLabel()
    {
        return usedTimer <= 0f;
    }

    void Update()
    {
        if (usedTimer >= 0f)
        {
            usedTimer -= Time.deltaTime;
        }
    }

    public override bool Use()
    {
        ZENVOTRO.Achievements.Achieve("onering");
        Hud.ShowScreenFX();
        SoundPlayer.PlaySound(sound, 1.5f);
        CameraShake.Shake(0.07f, 0.05f, 0.2f);
        usedTimer = 2f;

        return true;
    }
}
