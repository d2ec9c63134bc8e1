/*
 * Fires projectiles on a fixed interval while powered. Update counts down and restarts the fire
 * animation each interval. Fire spawns the projectile and plays a sound only when player 0 is
 * within 10 units; Fire is not called from this class. Power deactivation stops the animation,
 * resets it to its first frame and disables the component. The timer and animation state are saved
 * and restored.
 */
using UnityEngine;

public class WallTurret : PowerNode, ISaveable
{
    public float interval = 1f;
    public int damage = 10;
    public MeshAtlasAnimation meshAnimator;

    public GameObject prefabProjectile;

    public Transform fireLocator;

    public AudioClip soundFire;

    float timer = 0;

    Saveable saveable = new Saveable();

    void Start()
    {
        SaveGame.FlagSaveable(this);
    }

    void Update()
    {
        // While the game is paused the countdown holds, so firing resumes in the same rhythm.
        if (Game.Paused)
            return;

        timer -= Time.deltaTime;

        if (timer <= 0)
        {
            meshAnimator.PlayAnimation("fire", null);
            timer = interval;
        }
    }

    public void SetCurrentTime(float value)
    {
        // Clamped so a given time never delays the next shot beyond one interval.
        timer = Mathf.Min(value, interval);
    }

    public void Fire()
    {
        GameUtil.SpawnProjectile(prefabProjectile, fireLocator.position, fireLocator.forward, Team.Any, damage);
        if (GameUtil.GetDistanceToPlayer(0, transform.position) < 10)
        {
            SoundPlayer.PlaySoundOnPosition(soundFire, transform.position, 1, Random.Range(.9f, 1.1f), -1);
        }
    }

    internal override void OnPowerNodeActivated()
    {
        if (enabled)
            return;

        enabled = true;
    }

    internal override void OnPowerNodeDeactivated()
    {
        meshAnimator.Stop();
        meshAnimator.SetFirstFrame();
        enabled = false;
    }

    public string SaveObject()
    {
        // Format is ID=activated=enabled=timer*100=frame=animation timer*100=animation name;
        // LoadObject reads fields 1 to 6 in this order.
        return saveable.ID + "=" + ActivatedString + "=" +
            (enabled ? "1" : "0") + "=" + 
            ((int)(timer * 100)).ToString() + "=" +
            meshAnimator.CurrentFrame.ToString() + "=" +
            ((int)(meshAnimator.Timer * 100)).ToString() + "=" +
            meshAnimator.CurrentAnimationName;
    }

    public void LoadObject(ref string[] val)
    {
        SetActivationState(val[1]== "1");
        enabled = val[2] == "1";
        timer = int.Parse(val[3]) / 100f;

        // With no saved animation name, the frame and animation timer fields are ignored.
        if(!string.IsNullOrEmpty(val[6]))
        {
            meshAnimator.PlayAnimation(val[6], null);
            meshAnimator.SetFrame(int.Parse(val[4]));
            meshAnimator.SetTimer(int.Parse(val[5]) / 100f);
        }

        SaveGame.FlagSaveable(this);
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
