/*
 * Holds the game's entity definitions as one editor-created asset: pickups, creatures, actors,
 * decor, weapons and spells in arrays, plus a few fixed references. Lookups by type, uid or id
 * scan an array from the start and return the first match. Lookups by index check bounds and read
 * the slot directly. Both kinds give null when nothing fits. EntityInfo at the end is the shared
 * base whose uid those lookups compare against.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "Entities Bank", menuName = "Wizordum/Entities Bank", order = 10)]
public class EntitiesBank : ScriptableObject {

	[System.Serializable] public struct SpecialReferences {
		public ActorInfo playerStart;   
		public ActorInfo playerExit;    
	}
	
	[System.Serializable] public struct GeneralPrefabs {
		public GameObject touchHurt;
		public GameObject touchHurtCentered;	
		public GameObject soundSourceFire;	
		public GameObject pickupEffect;
	}

	[Header("Pickups")]
	public PickupInfo[] pickups;

	[Header("Creatures")]
	public CreatureInfo[] creatures;
	
	[Header("Actors")]
	public ActorInfo[] actors;
	
	[Header("Decor")]
	public DecorInfo[] decor;

	[Header("Weapons")]
	public WeaponInfo[] weapons;
	
	[Header("Spells")]
	public SpellInfo[] spells;

	[Header("Other")]
	public SpecialReferences special;
	public GeneralPrefabs generalPrefabs;
	public PickupInfo divineShard;

	/// <summary>
	/// Returns the first weapon whose type equals the argument; with duplicates, the earlier array
	/// entry wins.
	/// </summary>
	public WeaponInfo GetWeapon(WeaponType type) 
	{
		for (int i = 0; i < weapons.Length; i++) {
			if ( weapons[i].type == type) return weapons[i];
		}

		return null;
	}

	public PickupInfo GetConsumable(ConsumableType type)
    {
		for (int i = 0; i < pickups.Length; i++) 
		{
			// Non-consumables are skipped first, so a leftover consumableType on another kind of
			// pickup never matches.
			if (pickups[i].type != PickupType.consumable) continue;
			if (pickups[i].consumableType != type) continue;
			return pickups[i];
		}

		return null;
    }

	public PickupInfo GetKey(KeyType type) 
	{
		for (int i = 0; i < pickups.Length; i++) 
		{
			// There is no PickupType check here, so any pickup whose keyType equals the argument
			// matches; pickups default to KeyType.none.
			if (pickups[i].keyType != type) continue;
			return pickups[i];
		}
		return null;
	}

	public DecorInfo GetDecorFromIndex(int index) {
		// An index that is negative or past the end gives null instead of throwing.
		if ( index < 0 || index >= decor.Length) return null;
		return decor[index];
	}

	readonly int maxIds = 1000;

	public DecorInfo GetDecorFromTypeId(int typeId) {
		for (int i = 0, l = decor.Length; i < l; i++) {
			if (decor[i].uid == typeId) return decor[i];
		}
		return null;
	}

	public PickupInfo GetPickupFromTypeId(int typeId) {
		for (int i = 0; i < pickups.Length; i++) {
			if (pickups[i].uid == typeId) return pickups[i];
		}
		return null;
	}

	public PickupInfo GetPickupFromTypeId_CharacterConverter(int typeId)
    {
		PickupInfo p = GetPickupFromTypeId(typeId);

		// When the current character is the Enchantress, four consumables are swapped for the
		// first entry of their alternatives array. For example, a repulsion pickup comes back as
		// its alternatives[0]. Any other consumable, pickup kind or character keeps the pickup
		// found by GetPickupFromTypeId.
		if(p.type == PickupType.consumable)
        {
			if(LiveData.CurrentCharacterType == CharacterType.Enchantress)
            {
				if(p.consumableType == ConsumableType.repulsion)
                {
					p = p.alternatives[0];
				}
				else if(p.consumableType == ConsumableType.scrollHellfire)
				{
					p = p.alternatives[0];
				}
				else if (p.consumableType == ConsumableType.weaponPower)
				{
					p = p.alternatives[0];
				}
				else if (p.consumableType == ConsumableType.scrollHolyNova)
				{
					p = p.alternatives[0];
				}		
			}
		}

		return p;
	}

	public ActorInfo GetActorFromTypeId(int typeId) {
		for (int i = 0; i < actors.Length; i++) {
			if (actors[i].uid == typeId) return actors[i];
		}
		return null;
	}

	public CreatureInfo GetCreatureFromInfo(int typeId) {
		for (int i = 0; i < creatures.Length; i++) {
			if (creatures[i].uid == typeId) return creatures[i];
		}
		return null;
	}

	public CreatureInfo GetCreatureFromIndex(int index) {
		if ( index < 0 || index >= creatures.Length) return null;
		return creatures[index];
	}
	public ActorInfo GetActorFromIndex(int index) {
		if ( index < 0 || index >= actors.Length) return null;
		return actors[index];
	}
	public PickupInfo GetPickupFromIndex(int index) {
		if ( index < 0 || index >= pickups.Length) return null;
		return pickups[index];
	}

	public SpellInfo GetSpellInfo(int id) {
		for (int i = 0; i < spells.Length; i++) {
			if (spells[i].id == id) return spells[i];
		}
		return null;
	}

	public void GenerateUniqueIds() {

	}

	public void CheckReferences() {

	}
}


public class EntityInfo : ScriptableObject {
	/// <summary>
	/// Compared against the typeId argument in the EntitiesBank lookups; it stays -1 until set.
	/// </summary>
	public int uid = -1;
	public bool available = true;

	[Header("General")]
	[SerializeField] string displayName;
	/// <summary>
	/// The setter body is empty, so the name can only come from the serialized displayName field.
	/// </summary>
	public string DisplayName { get { return displayName; } private set {} }
	public GameObject prefab;
	public GameObject studioPrefab;
	public GameObject prefabEditor;
	public Texture editorPreview;
	public Texture editorListIcon;
	public float editorSelectorSize = 0.5f;
	public bool devOnly;
	public ContentRelease availableWithContent;
}
