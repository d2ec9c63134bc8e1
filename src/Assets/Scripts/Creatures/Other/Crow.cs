using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Scared off once by the player and flies away, then is destroyed after 5 seconds. The save only
/// records that it was scared.
/// </summary>
public class Crow : MonoBehaviour, ISaveable
{
    #region Variables

    #region Serialized Variables

    [SerializeField] private float flySpeed = 3f; // Speed of the bird's fly

    #endregion

    #region References
    [SerializeField]
    private MeshAtlasAnimation meshAnimator;

    [SerializeField]
    private AudioClip[] soundScare;

    [SerializeField]
    private AudioClip soundFlap;

    [SerializeField]
    private SphereCollider trigger;

    [SerializeField]
    private AudioSource audioSource;

    #endregion
    #region Physics Variables

    private bool triggered;
    private Vector3 direction;

    #endregion
    private Saveable saveable = new Saveable();
    #endregion
    #region OnDMethods

    private float timeFlying;

    private void Update()
    {
        if (!triggered)
        {
            return;
        }

        // Move with a certain speed towards the fly direction
        transform.position += (direction * (flySpeed * Time.deltaTime));

        // Get rid of the bird after a moment.
        timeFlying += Time.deltaTime;

        if (timeFlying > 5)
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region OnTriggerEnter
    private void OnTriggerEnter(Collider other)
    {
        // Do the stuff below only ONCE
        if (triggered)
        {
            return;
        }

        // Make sure that we're only colliding with the player
        if (!(other.tag == "Player"))
        {
            return;
        }

        // Making sure the trigger works only once.
        triggered = true;
        // The flag and the disabled trigger together keep a second contact from restarting the
        // flight.
        trigger.enabled = false;

        // Get the fly direction and make it fly up by a little bit.
        direction = (transform.position - other.transform.position).normalized;
        // The y component is replaced after normalizing, so the vector is no longer unit length.
        // With 1 horizontal and y 0.7 it moves about 1.22 times flySpeed.
        direction.y = Random.Range(0.4f, 1f);

        // Sound stuff
        SoundPlayer.PlaySoundOnPosition(ref soundScare, transform.position, 1f, Random.Range(0.9f, 1.1f));
        audioSource.Play();

        // Initiates the flying animation
        meshAnimator.PlayAnimation("fly");

        #region Write to Save File
        // Write to Save File
        if (!saveable.Flagged)
        {
            // The crow is flagged only once, and only after it was triggered.
            SaveGame.FlagSaveable(this);
        }
        #endregion
    }
    #endregion

    #region LoadSave Methods

    public string SaveObject()
    {
        return (saveable.ID.ToString());
        // basically we don't need to save much... :v
    }

    /// <summary>
    /// A saved entry only exists for a crow that was already scared, so loading one removes the
    /// crow.
    /// </summary>
    public void LoadObject(ref string[] val)
    {
        // If the trigger was already activated, destroy the crow.
        Destroy(gameObject);
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    #endregion
}
