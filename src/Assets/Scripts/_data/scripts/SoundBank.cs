/*
 * An asset of the game's audio: music and ambient entries are found by their id field, falling
 * back to the first entry, and sound effects are picked by an index clamped into their array.
 * Fixed clips cover menu, editor and gameplay events.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sound Bank", menuName = "Wizordum/Sound Bank", order = 11)]
public class SoundBank : ScriptableObject {

	[Header("Music & Ambient")]
	public MusicInfo[] musicLibrary;
	public AmbientSoundData[] ambientSound;

	[Header("Sound FX (editor actors)")]
	public SoundFX[] soundFx;
	public SoundFX[] soundFxSource;

	[Header("Menu")]
	public AudioClip menuOpen;
	public AudioClip menuBack;
	public AudioClip menuNavigate;
	public AudioClip confirmAction;
	public AudioClip cancelAction;
	public AudioClip itemSelect;
	public AudioClip messageShow;
	public AudioClip bonusLevelUnlocked;
	public AudioClip soundGameWon;

	[Header("Editor")]
	public AudioClip editorButtonDown;
	public AudioClip editorButtonUp;
	public AudioClip editorDelete;
	public AudioClip editorDrag;
	public AudioClip editorError;
	public AudioClip editorHoverSoft;
	public AudioClip editorItemSelect;
	public AudioClip editorPaintTexture;
	public AudioClip editorPlaceWall;
	public AudioClip editorWindowHide;

	[Header("Gameplay")]
	public AudioClip chestSpitTreasure;
	public AudioClip creatureHitGround;
	public AudioClip fireIgnite;
	public AudioClip glassWindowBreak;
	public AudioClip iceBreak;
	public AudioClip iceCrack;
	public AudioClip iceForm;
	public AudioClip invalidUse;
	public AudioClip itemLand;
	public AudioClip objectSearchFail;
	public AudioClip objectSearchSuccess;
	public AudioClip reflect;
	public AudioClip secretArea;
	public AudioClip spellReplenish;
	public AudioClip swingReady;
	public AudioClip weaponSwitch;

	[Header("Walls & Water")]
	public AudioClip wallCollapse;
	public AudioClip wallHit;
	public AudioClip wallMove;
	public AudioClip wallPush;
	public AudioClip waterMove;

	[Header("Variations (one picked at random)")]
	public AudioClip[] bodyHitWall;
	public AudioClip[] cutSounds;
	public AudioClip[] stepSounds;
	public AudioClip[] stepWaterSounds;
	public AudioClip[] stepSoundsRat;
	public AudioClip[] weaponSwing;

	// Looks up by id; an unknown id (-1 = 'inherit') gets the first track
	public MusicInfo GetMusicInfo(int id) {
		int idx = GetMusicIndexFromId(id);
		if (idx >= 0) return musicLibrary[idx];

		// An empty library returns null, so callers must handle null.
		return musicLibrary.Length > 0 ? musicLibrary[0] : null;
	}

	public int GetMusicIndexFromId(int id) {
		// A linear search on id; if two entries share an id, the first wins.
		for (int i = 0; i < musicLibrary.Length; i++) {
			if (musicLibrary[i].id == id) return i;
		}

		// -1 means no entry has that id.
		return -1;
	}

	// Looks up by id; an unknown id gets the first entry
	public AmbientSoundData GetAmbientSound(int id) {
		int idx = GetAmbientSoundIndexFromId(id);
		if (idx >= 0) return ambientSound[idx];

		// Unlike music, an empty list yields a fresh default AmbientSoundData instead of null.
		return ambientSound.Length > 0 ? ambientSound[0] : new AmbientSoundData();
	}

	public int GetAmbientSoundIndexFromId(int id) {
		for (int i = 0; i < ambientSound.Length; i++) {
			if (ambientSound[i].id == id) return i;
		}

		return -1;
	}

	// Sound FX are picked by index (the editor actor's parameter)
	public SoundFX GetSoundFx(int idx) {
		// Out-of-range indexes snap to the ends: with five entries, 7 gives entry 4 and -2 gives
		// entry 0. An empty array still throws IndexOutOfRangeException, since the clamp then
		// yields -1 or 0.
		return soundFx[Mathf.Clamp(idx, 0, soundFx.Length - 1)];
	}

	public SoundFX GetSoundFx(SoundFXType type) {
		// The enum's numeric value is the index, so SoundFXType's order must match the soundFx
		// array.
		return GetSoundFx((int)type);
	}

	public SoundFX GetSoundFxSource(int idx) {
		// The same clamping, applied to the separate soundFxSource array.
		return soundFxSource[Mathf.Clamp(idx, 0, soundFxSource.Length - 1)];
	}
}
