/*
 * A hidden trigger zone. When a Player-tagged collider enters, it shows a notification, plays the
 * secret sound, blinks the player's camera fader white, paints its minimap tile and reports itself
 * found to Level. Setup assigns its ID and picks one of four box sizes. Saving stores just the
 * saveable ID, and loading restores the found state.
 */
using UnityEngine;

[System.Serializable]
public class SecretArea : MonoBehaviour, ISaveable
{
	readonly Vector3[] bounds = new []
    {
        new Vector3(1, 1, 1),
        new Vector3(2, 1, 1),
        new Vector3(1, 1, 2),
        new Vector3(2, 1, 2)
    };

	[SerializeField] BoxCollider boxCollider;
	static Color debugBoxColor = new Color(1f, 0.7f, 0.7f, 0.5f);
	int uniqueId = -1;
	bool found;
	Saveable saveable = new Saveable();

	public int UniqueId
	{
		get
		{
			return uniqueId;
		}
		private set
		{
		}
	}

	private void Start()
	{
		Level.RegisterSecretArea(this);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag != "Player")
		{
			return;
		}
		Notification.Show("Secret found!", Notification.Type.bonus, 2.5f);
        SoundPlayer.PlaySound(SoundPlayer.SoundBank.secretArea, 1f);
		Creature player = other.GetComponent<Creature>();
		if (player)
		{
			CameraFader fader = player.GetFader();
			if (fader)
			{
				fader.Blink(Color.white, false);
			}
		}
		SetFound();
		Level.MarkSecretAreaFound(this);
	}

	void SetParameter(int parameter)
	{
		// Out-of-range values are clamped: 7 picks the last size (2,1,2), and -1 picks (1,1,1).
		parameter = Mathf.Clamp(parameter, 0, bounds.Length - 1);
		boxCollider.size = bounds[parameter];
	}

	public void RevealOnMinimap()
	{
		Vector3Int tile = Vector3Int.RoundToInt(transform.position);
		// The rounded position gives the tile's x and z; the value passed with them is y plus 3.
		Minimap.PaintTile(tile.x, tile.z, tile.y + 3, Minimap.TileType.secret);
	}

    private void OnDrawGizmos()
    {
        if (boxCollider == null)
            return;
        Gizmos.color = debugBoxColor;
        Gizmos.DrawCube(transform.transform.position, boxCollider.bounds.size);
    }
   
    public bool IsFound()
    {
        return found;
    }
    public void SetFound()
    {
        RevealOnMinimap();
        found = true;
        // Disabling the trigger keeps OnTriggerEnter from firing again.
        boxCollider.enabled = false;
        SaveGame.FlagSaveable(this);
    }

    public void Setup(int id, int parameter)
    {
        uniqueId = id;
        SetParameter(parameter);
    }
    public string SaveObject()
    {
        return saveable.ID.ToString();
    }
    public void LoadObject(ref string[] val)
    {
        // Loading repeats the found bookkeeping but not the notification, sound, blink or minimap
        // paint.
        Level.MarkSecretAreaFound(this);
        boxCollider.enabled = false;
        found = true;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}
