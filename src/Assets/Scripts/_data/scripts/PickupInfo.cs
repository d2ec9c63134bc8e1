/*
 * Defines a pickup on top of the shared entity fields. One type value sits alongside separate
 * field groups for weapons and ammo, consumables, keys and specials.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PickupInfo", menuName = "Wizordum/Pickup Info", order = 1)]
public class PickupInfo : EntityInfo
{
	public PickupType type = PickupType.none;	
	public Sprite hudIcon;
	public int amount;
	public int useAmount = 1;
	public Color blinkColor = Color.white;	
	public Color useColor = Color.white;

	[Header("Weapon & Ammo")]
	public WeaponType weaponType = WeaponType.none;
	[Header("Weapon & Ammo")]
	public AmmoType ammoType = AmmoType.none;

	[Header("Consumable")]
	public ConsumableType consumableType = ConsumableType.none;
	public uint treasureValue;

	[Header("Key")]
	public KeyType keyType = KeyType.none;

	[Header("Special")]
	public SpecialType specialType = SpecialType.none;
	public bool canBePlacedInWorld = true;

	public AudioClip lootSound;
	public AudioClip soundUse;

	/// <summary>
	/// EntitiesBank reads only alternatives[0], as the replacement for certain consumables when the
	/// Enchantress is played.
	/// </summary>
	public PickupInfo[] alternatives;

	[TextArea(3, 3)]
	public string tutorialDescription;
	public string tutorialDetail;
	public Sprite tutorialIcon;	
	public bool TreasureLoot { 
		get { 
			// Any nonzero treasureValue marks the pickup as treasure.
			return treasureValue != 0; 
		}
	}
}
