/*
 * Runs a single level in the scene and keeps its running tallies. Start pauses the game and picks
 * which map the LevelLoader builds. SetupAfterLevelLoad then wakes enemies, plays or skips the
 * intro and unpauses. Objects in the map call the static Register and On methods through the
 * shared instance to count enemies, loot, secrets, golden chests, piggletons and treasure.
 * FinishLevel turns those counts into a LevelEndData, shows the end screen and writes progress to
 * the profile. Update drives the gameplay timer, the bonus-level countdown and the fading line
 * renderers.
 */
using ZENVOTRO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using TMPro;
using Unity.AI.Navigation;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;
using Cursor = UnityEngine.Cursor;

public class Level : MonoBehaviour
{
	public LevelLoader levelLoader;
	public GameWonScreen gameWonScreen;
	public MeshRenderer skybox;
	public TextAsset[] levelToLoadOnStart;
	public string userMapToLoadOnStart = "";
	public string gameMapToLoadOnStart = "";
	public VehicleController vehicleController;
	public NavMeshSurface navMesh;
	public Canvas canvasHud;
	public Canvas canvasWeapons;

	/// <summary>
	/// A fixed loop of drop decisions read through IsDivineSequence and advanced by
	/// IncreaseDivineSequence. Both fields are static, so the position carries over between levels
	/// for the life of the process.
	/// </summary>
	private static bool[] divineShardDropSequence = new bool[] { true, false, true, true, false, false, false, true, false, true, false, true, true, false };
	private static int divineSequence = 0;

	public static int EnemiesKilledPercent
	{
		get
		{
			// Returns 0 when there is no level or no counted enemy, which also prevents a division
			// by zero. Otherwise the result rounds down, for example 7 of 9 killed gives 77.77 and
			// so 77.
			if (instance == null || instance.allEnemies == 0)
			{
				return 0;
			}
			return Mathf.FloorToInt(((float)instance.enemiesKilled / (float)instance.allEnemies) * 100f);
		}
	}

	public static bool AllEnemiesKilled
	{
		get
		{
			// Uses exact equality and, unlike the percent getters, has no null or zero guard. A
			// level with no counted enemies therefore reports true here (0 == 0).
			return instance.enemiesKilled == instance.allEnemies;
		}
	}

	public static int BonusLootFoundPercent
	{
		get
		{
			if (instance == null || instance.bonusLoot == 0)
			{
				return 0;
			}
			// Rounds down the same way, so 2 of 3 bonus items gives 66. FinishLevel divides this
			// value by 100, which gives a loot ratio of 0.66.
			return Mathf.FloorToInt(((float)instance.bonusLootCollected / (float)instance.bonusLoot) * 100f);
		}
	}

	public static int BonusLootCollected
	{
		get
		{
			if (instance == null || instance.bonusLoot == 0)
			{
				return 0;
			}
			return instance.bonusLootCollected;
		}
	}

	public static int BonusLootAll
	{
		get
		{
			return instance.bonusLoot;
		}
	}

	public static bool AllGoldenChestsOpend
	{
		get
		{
			return instance.goldenChestsUnlocked == instance.goldenChestsAll;
		}
	}

	public static bool AllPiggletonsCollected
	{
		get
		{
			// Requires at least one registered piggleton, so a level without piggletons never
			// reports them all collected.
			return instance.piggletonsAll > 0 && instance.piggletonsCollected >= instance.piggletonsAll;
		}
	}

	public static uint TreasureCollected
	{
		get
		{
			return instance.treasureCollected;
		}
	}

    internal static void LockAllGameplayInput(bool active)
    {
        // Passing true enables both the on-foot and the vehicle PlayerInput, and passing false
        // disables both. The vehicle input is looked up among the vehicle controller's children.
        Player1.GetComponent<PlayerInput>().enabled = active;
        instance.vehicleController.GetComponentInChildren<PlayerInput>().enabled = active;
    }

    public static bool LevelFinished
	{
		get
		{
			return instance.levelFinished;
		}
	}

	public static int SecretAreasAll
	{
		get
		{
			return instance.secretAreas.Count;
		}
	}

	public static int SecretAreasFound
	{
		get
		{
			return instance.secretAreasFound.Count;
		}
	}

	public static int EnemiesAll
	{
		get
		{
			return instance.allEnemies;
		}
	}

	public static int EnemiesKilled
	{
		get
		{
			return instance.enemiesKilled;
		}
	}

	/// <summary>
	/// Only creatures whose info counts towards the enemy count get here, allies included. The
	/// range queries below therefore see only these creatures.
	/// </summary>
	private List<Creature> creatures = new List<Creature>();
	private List<PlayerController> players = new List<PlayerController>();
	private List<Destructable> destructables = new List<Destructable>();
	private List<SecretArea> secretAreas = new List<SecretArea>();
	private List<SecretArea> secretAreasFound = new List<SecretArea>();
	private List<KillCounter> killCounters = new List<KillCounter>();
	private List<TreasureGoblinSpawn> treasureGoblinSpawn = new List<TreasureGoblinSpawn>();
	private List<Pickup> pickups = new List<Pickup>();

	private string levelName = "";

	private List<MagicField> magicFieldBlue = new List<MagicField>();
	private List<MagicField> magicFieldRed = new List<MagicField>();
	private List<MagicField> magicFieldGreen = new List<MagicField>();
	private List<Transform> magicFloor = new List<Transform>();
	private List<MagicFieldOrb> magicFieldOrbs = new List<MagicFieldOrb>();

	private List<Vector3> debugPoi = new List<Vector3>();

	public static double GameplayTime
	{
		get
		{
			// Bonus levels report the remaining countdown, while other levels report the elapsed
			// gameplay time. FinishLevel stores this value as the level time.
			if (instance.levelType == LevelType.bonus)
			{
				return instance.bonusLevelCountdown;
			}
			return instance.gameplayTime;
		}
	}
    public static double GameplayTimeSeconds
    {
        get
        {
            // Returns exactly the same values as GameplayTime, including the countdown on bonus
            // levels.
            if (instance.levelType == LevelType.bonus)
            {
                return instance.bonusLevelCountdown;
            }
            return instance.gameplayTime;
        }
    }
    private double gameplayTime = 0;
	private double bonusLevelCountdown = 0;
	private bool levelFinished = false;
	private uint treasureCollected = 0;
	private LevelType levelType = LevelType.normal;
	private LevelSubType levelSubType = LevelSubType.normal;
	/// <summary>
	/// Stays false until the level-start sequence has run. The bonus countdown in Update only ticks
	/// once this is true.
	/// </summary>
	private bool levelReallyStarted = false;
	private bool treasureGoblinSpawned = false;

	private int allEnemies = 0;
	private int enemiesKilled = 0;
	private int bonusLoot = 0;
	private int bonusLootCollected = 0;
	private int goldenChestsAll = 0;
	private int goldenChestsUnlocked = 0;
	private int piggletonsAll = 0;
	private int piggletonsCollected = 0;

	private bool loaded = false;
	/// <summary>
	/// Switched by SetGameplayTimerRunning. Update adds time only while this is true, the game is
	/// not paused and the level is not a bonus level.
	/// </summary>
	private bool gameplayTimerRunning = false;

	/// <summary>
	/// Assigned in Awake. Most static members dereference it without a null check, so they only
	/// work after this Level has woken.
	/// </summary>
	public static Level instance = null;

	public string LevelName { get { return levelName; } }

	public PlayerController Player
	{
		// Indexes the list directly, so it throws while no player is registered. GetPlayer instead
		// matches on PlayerId and returns null.
		get { return players[0]; }
	}

	public static PlayerController Player1
	{
        get { return instance.players[0]; }
    }

	public static VehicleController VehicleController
	{
		get { return instance.vehicleController; }
	}

	private List<Creature> frozenCreatures = new List<Creature>();

	private bool canSaveGame = true;

	public static bool CanSaveGame
    {
        // Saving needs three things at once: the level is not a bonus level, time-run mode is off,
        // and EnableSaveGames has not turned saving off.
        get { return LevelType != LevelType.bonus && !LiveData.TimeRunMode && instance.canSaveGame; }
    }

    private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		SaveGame.saveMadeInTheLevel = false;
		ObjectSpawner.ClearStats();
		Lighting.Initialize();

		GetPlayer(0).fader.SetOut();
		// The game stays paused until SetupAfterLevelLoad unpauses it after loading.
		Game.Pause(true);

		if (GameStateManager.CurrentGameState == GameState.Type.mainMenu ||
			GameStateManager.CurrentGameState == GameState.Type.shop)
		{
			// In the main menu or the shop, a random official map from levelToLoadOnStart is used.
			// Random.Range with int bounds excludes the upper bound, so every index is valid.
			levelLoader.LoadOfficialMap(levelToLoadOnStart[UnityEngine.Random.Range(0, levelToLoadOnStart.Length)]);
		}
		else if (LiveData.CurrentGameType == GameType.studioLevel)
		{
            levelLoader.LoadOfficialMap(LiveData.LevelAssetToLoad);
        }
		else if (LiveData.CurrentGameType == GameType.undefined)
		{
			// With an undefined game type, nothing loads unless a map name is set in the
			// inspector.
			if (!string.IsNullOrEmpty(gameMapToLoadOnStart))
			{
				levelLoader.LoadUserMap(gameMapToLoadOnStart);
			}
		}
		else if (LiveData.CurrentGameType == GameType.editorLevel)
		{
			levelLoader.LoadUserMap(LiveData.LevelFileNameToLoad);
			ZENVOTRO.Achievements.Achieve("cartographer");
        }
        else if (LiveData.CurrentGameType == GameType.customLevel)
        {
            // Adds ".map" only when the path lacks it and the level is not a mod.io level. For
            // example "Maps/tower" becomes "Maps/tower.map".
            string suffix = LiveData.CustomLevelType == CustomLevelType.modIo || LiveData.LevelPathToLoad.EndsWith(".map") ? "" : ".map";
			levelLoader.LoadUserMap_FullPath(LiveData.LevelPathToLoad + suffix);
		}

		if (GameStateManager.CurrentGameState == GameState.Type.game)
		{
			Game.ShowCursor(false);
		}

		GameUtil.CheckForUserTileset();

		Hud.SetGold(TreasureCollected);
		Hud.HideAllSpells();
	}

	IEnumerator StartDelay()
	{
		// The navmesh builder is initialised before control is handed over. The realtime wait
		// still runs if time is scaled or paused.
		LocalNavMeshBuilder.Initialize();
		yield return new WaitForSecondsRealtime(0.2f);
		if (GameStateManager.CurrentGameState == GameState.Type.game)
		{
			Player1.EnableController(true);
		}
		else
        {
			GetPlayer(0).enabled = false;
		}

	}

    internal static string GetSaveData()
    {
		// Writes the collected piggleton count followed by a colon. FromSaveData reads that count
		// back from the first field.
		return instance.piggletonsCollected + ":";
    }


    public void ActivateLevelStartNodes()
	{
		StartCoroutine(_ActivateLevelStartNodes());
	}

	private IEnumerator _ActivateLevelStartNodes()
	{
		// Scaled time is used here, unlike the realtime waits in the load sequence. This delay
		// therefore stops while the game is paused.
		yield return new WaitForSeconds(0.5f);
		if (levelType != LevelType.bonus)
		{
			// Normal levels count as started before the start nodes fire. Bonus levels wait an
			// extra 3.65 seconds, which delays their countdown until after the intro.
			levelReallyStarted = true;
		}
		levelLoader.ActivateLevelStartNodes();

		yield return new WaitForSeconds(3.65f);
		if (levelType == LevelType.bonus)
		{
			levelReallyStarted = true;
		}
	}

	/// <summary>
	/// Reports true when no Level exists, so callers waiting on loading are not blocked forever.
	/// </summary>
	public static bool Loaded { get { return instance == null || instance.loaded; } }

	/// <summary>
	/// Coroutine that finishes loading in a fixed order. It enables navmesh agents, runs
	/// OnLevelLoadedDelayed to enable creatures and set up the player, and unpauses. It then either
	/// plays or skips the intro, runs StartDelay to hand over control, starts audio, notifies
	/// SaveGame, and finally sets loaded.
	/// </summary>
	public IEnumerator SetupAfterLevelLoad()
	{
		if (GameState.currentState.type == GameState.Type.mainMenu)
		{
			MainMenu.OnLevelLoaded();
		}

		yield return new WaitForSecondsRealtime(0.1f);
		if (levelType == LevelType.bonus)
		{
			// The bonus countdown starts at 60 seconds. Update only decreases it once
			// levelReallyStarted is true.
			bonusLevelCountdown = 60;
			MusicPlayer.Pause();
			Hud.ShowGameplayTimer(true);
		}
		LevelLoader.IncreaseLoadingProgress();
		foreach (Transform t in LevelLoader.ContainerEnemies)
		{
			var agent = t.GetComponent<NavMeshAgent>();
			var creature = t.GetComponent<Creature>();
			if (agent)
			{
				agent.enabled = true;
			}
		}

		yield return StartCoroutine(OnLevelLoadedDelayed());
		LevelLoader.IncreaseLoadingProgress();
		Game.Pause(false);
		if (!SaveGame.Loading)
		{
			// Editor and undefined levels skip the cinematic and fire the start nodes at once.
			// Other levels hide the weapons and play the intro.
			if (LiveData.CurrentGameType == GameType.editorLevel || LiveData.CurrentGameType == GameType.undefined)
			{
				CinematicHud.Skip_LevelIntro();
				ActivateLevelStartNodes();
			}
			else
			{
				if (Player.weapons)
				{
					Player.weapons.ShowWeapons(false, true);
				}
				CinematicHud.Play_LevelIntro();
			}
		}
		else
		{
			CinematicHud.Skip_LevelIntro();
			// When a save is being loaded, the intro is skipped and the level is marked as started
			// at once. The HUD and weapon canvases are shown directly.
			levelReallyStarted = true;
			GetPlayer(0).fader.FadeInWithSpeed(4, true);
			if (canvasHud)
			{
				canvasHud.enabled = true;
			}
			if (canvasWeapons)
			{
				canvasWeapons.enabled = true;
			}

			foreach (var activator in levelLoader.LevelStartActivators)
			{
				// Start activators are only powered if the save did not already record a change to
				// them. This keeps restored state from being triggered a second time.
				if (!SaveGame.ChangedSaveables.Contains(activator as ISaveable))
				{
					activator.ActivatePowerNodes();
				}
			}

		}

		LevelLoader.IncreaseLoadingProgress();
		yield return StartCoroutine(StartDelay());

		if (GameStateManager.CurrentGameState == GameState.Type.game)
		{
			LevelLoader.PlayAmbient();
		}
		// Boss levels get ambient sound but no music from here.
		if (levelType != LevelType.boss && GameStateManager.CurrentGameState == GameState.Type.game)
		{
			LevelLoader.PlayMusic();
		}

		SaveGame.UpdateMusicTime();
		SaveGame.LevelFullyLoaded();

		// Once loading is done, each registered creature gets
		// DisableSolidColliderFromNavmesh(false).
		foreach (var creature in creatures)
        {
			creature.DisableSolidColliderFromNavmesh(false);
		}

		loaded = true;
	}

	private IEnumerator OnLevelLoadedDelayed()
	{
		yield return new WaitForSecondsRealtime(0.1f);
		SaveGame.OnLevelLoaded();
		if (LiveData.CurrentGameType == GameType.studioLevel)
		{
			// The episode number shown defaults to ActiveEpisodeId + 1. Level data for Episode1 or
			// Episode2 overrides it, giving names such as "Episode 2 - Crypt".
			EpisodeData.LevelData data = Game.Defines.episodes[0].GetLevelData(LiveData.ActiveLevelId);
			int episodeId = LiveData.ActiveEpisodeId + 1;
			if (data != null)
			{
				if (data.episode == EpisodeData.LevelData.Episode.Episode1)
				{
					episodeId = 1;
				}
				else if (data.episode == EpisodeData.LevelData.Episode.Episode2)
				{
					episodeId = 2;
				}
			}
			LiveData.saveGameLevelName = "Episode " + episodeId + " - " + levelName;
		}
		else if (LiveData.CurrentGameType == GameType.undefined)
		{
			LiveData.saveGameLevelName = levelName;
		}
		else if (LiveData.CurrentGameType == GameType.editorLevel)
		{
			// Editor levels are named "UC" plus the one-based episode id, for example "UC1 -
			// Crypt" when ActiveEpisodeId is 0.
			LiveData.saveGameLevelName = "UC" + (LiveData.ActiveEpisodeId + 1) + " - " + levelName;
		}
        else if (LiveData.CurrentGameType == GameType.customLevel)
        {
            LiveData.saveGameLevelName = "UC - " + levelName;
        }
		GetPlayer(0).fader.FadeInWithSpeed(4, true);
		if (canvasHud)
		{
			canvasHud.enabled = true;
		}
		if (canvasWeapons)
		{
			canvasWeapons.enabled = true;
		}

		foreach (Transform t in LevelLoader.ContainerEnemies)
		{
			var creature = t.GetComponent<Creature>();
			if (creature)
			{
				creature.enabled = true;
			}
		}

		yield return new WaitForSecondsRealtime(0.2f);
		// In the shop, the player setup below is skipped.
		if (GameState.currentState.type == GameState.Type.shop)
		{
			yield break;
		}

		if (LiveData.travelingFromPreviousLevel)
		{
			// When arriving from the previous level, health and armor carry over. An autosave is
			// taken unless this is a bonus level.
			Player.SetHealth(LiveData.previousPlayerHealth);
			Player.SetArmor(LiveData.previousPlayerArmor);

			if (LevelType != LevelType.bonus)
			{
				SaveGame.AutoSave();
			}
		}
		else
		{
			// Fresh starts of studio levels that are not loading a save get the level's default
			// unlocks. Each unlocked weapon comes with a fixed starting ammo amount.
			if (LiveData.CurrentGameType == GameType.studioLevel && !SaveGame.Loading)
			{
				EpisodeData.LevelData data = Game.Defines.episodes[LiveData.ActiveEpisodeId].GetLevelData(LiveData.ActiveLevelId);
				if (data.defaultUnlocks.divineTouch)
				{
					Player.Inventory.LearnDivineTouch();
				}
				if (data.defaultUnlocks.spell1)
				{
					Player.LearnSpell(0);
				}
				if (data.defaultUnlocks.spell2)
				{
					Player.LearnSpell(1);
				}
				if (data.defaultUnlocks.spell3)
				{
					Player.LearnSpell(2);
				}
				if (data.defaultUnlocks.spell4)
				{
					Player.LearnSpell(3);
				}
				if (data.defaultUnlocks.fireRings)
				{
					Player.Inventory.UnlockWeapon(WeaponType.fireRings);
					Player.Inventory.AddAmmo(AmmoType.fireMana, 20);
				}
				if (data.defaultUnlocks.spellStriker)
				{
					Player.Inventory.UnlockWeapon(WeaponType.spellStriker);
					Player.Inventory.AddAmmo(AmmoType.arcaneRock, 12);
				}
				if (data.defaultUnlocks.frostWeaver)
				{
					Player.Inventory.UnlockWeapon(WeaponType.iceStaff);
					Player.Inventory.AddAmmo(AmmoType.iceShards, 30);
				}
				if (data.defaultUnlocks.pyroblast)
				{
					Player.Inventory.UnlockWeapon(WeaponType.pyroblast);
					Player.Inventory.AddAmmo(AmmoType.fireMana, 20);
				}
				if (data.defaultUnlocks.stormGauntlets)
				{
					Player.Inventory.UnlockWeapon(WeaponType.stormGauntlets);
					Player.Inventory.AddAmmo(AmmoType.storm, 20);
				}
				if (data.defaultUnlocks.magicBombs)
				{
					Player.Inventory.UnlockWeapon(WeaponType.magicOrb);
					Player.Inventory.AddAmmo(AmmoType.magicOrbs, 2);
					Hud.ShowBombs(true);
				}
				if (!LiveData.travelingFromPreviousLevel)
				{
					Player.SwitchToNextBestWeapon();
				}
			}
		}
	}

	void LateUpdate()
	{
		// Resets the per-frame sound counters after every Update has run, so each frame starts
		// counting from zero.
		Destructable.soundsPlayed = 0;
		WallInteractor.soundsPlayedInFrame = 0;
	}

	public static void SetGameplayTimerRunning(bool set)
	{
		instance.gameplayTimerRunning = set;
	}

	private void Update()
	{
		if (!Game.Paused && levelType != LevelType.bonus && gameplayTimerRunning)
		{
			gameplayTime += Time.deltaTime;
		}
		// Each queued line renderer rises by 1 unit per second at its first point and loses 1
		// alpha per second, with its colour forced to white. A line at alpha 1 is destroyed about
		// one second later. The i-- keeps the loop from skipping the entry that moves into the
		// removed slot.
		for (int i = 0; i < lineRenderersToRemove.Count; i++)
		{
			LineRenderer render = lineRenderersToRemove[i];
			render.SetPosition(0, render.GetPosition(0) + (Vector3.up * 1f * Time.deltaTime));

			var value = render.startColor.a - Time.deltaTime;
			var color = Color.white;
			color.a = value;
			render.startColor = color;
			render.endColor = color;

			if (value <= 0)
			{
				lineRenderersToRemove.RemoveAt(i);
				Destroy(render.gameObject);
				i--;
			}
		}
		if (!Game.Paused && levelReallyStarted && levelType == LevelType.bonus)
		{
			double curr = bonusLevelCountdown;
			bonusLevelCountdown -= Time.deltaTime;
			// The countdown is clamped at 0. Comparing against the previous value ends the level
			// only on the frame it crosses zero. For example, 0.01 minus 0.016 clamps to 0 and
			// calls FinishLevel once, and the next frame starts at 0, so it does not fire again.
			if (bonusLevelCountdown < 0)
			{
				bonusLevelCountdown = 0;
			}
			if (curr > 0 && bonusLevelCountdown <= 0)
			{
				Game.Pause(true);
				Player1.LockInput(true);
				FinishLevel(false);
			}
		}
	}

	public static void RegisterCreature(Creature creature)
	{
		// Creatures that do not count towards the enemy count are ignored entirely. Only the Enemy
		// team adds to allEnemies, but every counted creature joins the creatures list.
		if (!creature.info.countsTowardsEnemyCount)
		{
			return;
		}

		if (creature.Team == Team.Enemy)
		{
			instance.allEnemies++;
		}
		instance.creatures.Add(creature);
	}

	public static void TakeFromAllEnemies()
	{
		instance.allEnemies--;
	}

	public static void AddToAllEnemies()
	{
		instance.allEnemies++;
	}

	public static void AddEnemyKilled(Creature creature)
	{
		if (!creature.info.countsTowardsEnemyCount)
		{
			return; // Lock cube for example
		}

		if (creature.Team == Team.Enemy)
		{
			instance.enemiesKilled++;
		}

		// A true result steps the index back. The loop therefore expects that counter to have left
		// killCounters during the call, with the next entry shifting into slot i.
		for (int i = 0; i < instance.killCounters.Count; i++)
		{
			if(instance.killCounters[i].RemoveEnemyId(creature.UID))
			{
				i--;
			};
		}
	}

	public static bool IsDivineSequence
	{
		get
		{
			// Returns the entry at the current position of the drop sequence, which
			// IncreaseDivineSequence advances.
			return divineShardDropSequence[divineSequence];
		}
	}

	public static void IncreaseDivineSequence()
	{
		divineSequence++;
		// Wraps the index after the last of the 14 entries, so the sequence repeats from the
		// start.
		if (divineSequence >= divineShardDropSequence.Length)
		{
			divineSequence = 0;
		}
	}

	public static void UnregisterCreature(Creature creature)
	{
		if (!creature.info.countsTowardsEnemyCount)
		{
			return; // Lock cube for example
		}

		// Unregistering a counted enemy also increases enemiesKilled and passes its UID to every
		// kill counter before it is dropped from the creatures list.
		if (creature.Team == Team.Enemy)
		{
			instance.enemiesKilled++;
		}
		
		for (int i = 0; i < instance.killCounters.Count; i++)
        {
			if(instance.killCounters[i].OnEnemyKilled(creature.UID))
			{
				i--;
			}
        }
		
		instance.creatures.Remove(creature);
	}

	public static void RegisterKillCounter(KillCounter killCounter)
	{
		instance.killCounters.Add(killCounter);
	}

	public static void UnregisterKillCounter(KillCounter killCounter)
	{
		instance.killCounters.Remove(killCounter);
	}

	public static int RegisterPlayer(PlayerController player)
	{
		instance.players.Add(player);
		// Returns the list index of the new player. This is not necessarily the PlayerId that
		// GetPlayer searches for.
		return instance.players.Count - 1;
	}

	public static bool TreasureGoblinSpawned { get { return instance.treasureGoblinSpawned; } }

	public static LevelType LevelType { get { return instance.levelType; } }

	public static LevelSubType LevelSubType { get { return instance.levelSubType; } }
	public static void RegisterTreasureGoblinSpawnPoint(TreasureGoblinSpawn point)
	{
		instance.treasureGoblinSpawn.Add(point);
	}

	public static void OnTreasureGoblinSpawnActivated(TreasureGoblinSpawn point)
	{
		// The first activation hides every registered spawn point, the activated one included, so
		// no second goblin can spawn from them.
		instance.treasureGoblinSpawned = true;
		foreach (var spawn in instance.treasureGoblinSpawn)
		{
			spawn.gameObject.SetActive(false);
		}
	}

	public static void RegisterSecretArea(SecretArea secretArea)
	{
		instance.secretAreas.Add(secretArea);
	}

	public static void MarkSecretAreaFound(SecretArea secretArea)
	{
		instance.secretAreasFound.Add(secretArea);
	}

	public static PlayerController GetPlayer(int playerId = 0)
	{
		if (instance == null)
		{
			return null;
		}
		// Searches by PlayerId and returns null if none matches or no Level exists.
		for (int i = 0; i < instance.players.Count; i++)
		{
			if (instance.players[i].PlayerId == playerId)
			{
				return instance.players[i];
			}
		}
		return null;
	}

	public static void AddDestructable(Destructable destructable)
	{
		instance.destructables.Add(destructable);
	}

	internal static void FromSaveData(ref string[] val)
	{
		if (val == null || val.Length == 0)
        {
			return;
        }
		// A field that does not parse sets the count to 0, because int.TryParse writes 0 on
		// failure. Null or empty input leaves the count unchanged.
		int.TryParse(val[0], out instance.piggletonsCollected);
    }

    public static void RemoveDestructable(Destructable destructable)
	{
		instance.destructables.Remove(destructable);
	}

	internal static void SetGameplayTime(double time)
	{
		instance.gameplayTime = time;
	}

	public static bool AnyCreatureInRange(Vector3 location, float range, Team team = Team.Any)
	{
		foreach (var creature in instance.creatures)
		{
			if (team != Team.Any && creature.Team != team)
			{
				continue;
			}

			// The distance check is inclusive, so a creature exactly at the range still counts.
			// Team.Any disables the team filter.
			if ((creature.transform.position - location).magnitude > range)
			{
				continue;
			}

			return true;
		}
		return false;
	}

	public static List<Creature> GetCreaturesInRange(Vector3 location, float range, Team team = Team.Any)
	{
		// The list is only created on the first match, so the method returns null rather than an
		// empty list when nothing is in range.
		List<Creature> result = null;
		foreach (var creature in instance.creatures)
		{
			if(team != Team.Any && creature.Team != team)
			{
				continue;
			}

			if((creature.transform.position - location).magnitude > range)
			{
				continue;
			}

			if (result == null)
			{
				result = new List<Creature>();
			}
			result.Add(creature);
		}
		return result;
	}

	public void SetSkyboxMaterial(Material skyboxMaterial)
	{
		skybox.material = skyboxMaterial;
	}

	public void SetLevelName(string name)
	{
		levelName = name;
	}

	/// <summary>
	/// Each colour goes into its own list. Other MagicFieldType values are not stored.
	/// </summary>
	public static void RegisterMagicField(MagicField magicField, MagicFieldType type)
    {
		if (type == MagicFieldType.red)
		{
			instance.magicFieldRed.Add(magicField);
		}

		if (type == MagicFieldType.blue)
        {
			instance.magicFieldBlue.Add(magicField);
        }

		if (type == MagicFieldType.green)
		{
			instance.magicFieldGreen.Add(magicField);
		}
	}

	public static void RegisterMagicFieldOrb(MagicFieldOrb orb)
    {
		instance.magicFieldOrbs.Add(orb);
	}

	public static void RegisterMagicFloor(Transform obj)
	{
		instance.magicFloor.Add(obj);
	}

	public static void MagicFloors_BuildNavMesh(bool enable)
    {
		foreach (var obj in instance.magicFloor)
		{
			// Each magic floor is expected to hold an InvisibleWall on its first child. The
			// collider is switched on or off through that child.
			obj.GetChild(0).GetComponent<InvisibleWall>().EnableCollider(enable);
		}
	}

	public static void DisableMagicFields(MagicFieldType type)
	{
		if (type == MagicFieldType.red)
        {
            foreach (var magicField in instance.magicFieldRed)
            {
				magicField.OnFieldDisabled();
			}
        }

        if (type == MagicFieldType.blue)
        {
			foreach (var magicField in instance.magicFieldBlue)
			{
				magicField.OnFieldDisabled();
			}
		}

		if (type == MagicFieldType.green)
		{
			foreach (var magicField in instance.magicFieldGreen)
			{
				magicField.OnFieldDisabled();
			}
		}
    }

	public static int UndestroyedMagicFields(MagicFieldType type)
	{
		int count = 0;
		// Only orbs of the requested type that are not destroyed are counted. A type with no orbs
		// gives 0.
		foreach(var orb in instance.magicFieldOrbs)
		{
			if (orb.FieldType == type)
			{
				if (orb.Destroyed)
				{
					continue;
				}
				else
				{
					count++;
				}
			}
		}
		return count;
	}

	public static void FinishLevel(bool secretLevel, bool skipEndScreen = false)
	{
		LevelEndData data = new LevelEndData();
		data.secretEnding = secretLevel;

        Player1.Inventory.TakeMap();
        // Enemies that have not spawned yet are added to the total, so kills are measured against
        // every enemy the level could produce.
        data.enemiesAll = Level.EnemiesAll + ObjectSpawner.UnspawnedEnemies;
		data.enemiesKilled = Level.EnemiesKilled;
		data.secretsFound = Level.SecretAreasFound;
		data.secretsAll = Level.SecretAreasAll;
		data.lootRatio = Level.BonusLootFoundPercent / 100f;
		data.scoreCurrent = GetPlayer(0).Score;
		// The all-enemies and all-secrets bonuses also require at least one kill or find. The loot
		// bonus has no such guard.
		if (data.enemiesKilled > 0 && data.AllEnemiesKilled)
		{
			data.scoreCurrent += GameUtil.RecalculateScoreFromDifficulty(Game.Defines.scoreExtraForAllEnemies);
		}
		if (data.secretsFound > 0 && data.AllSecretsFound)
		{
			data.scoreCurrent += GameUtil.RecalculateScoreFromDifficulty(Game.Defines.scoreExtraForAllSecrets);
		}
		if (data.AllLootFound)
		{
			data.scoreCurrent += GameUtil.RecalculateScoreFromDifficulty(Game.Defines.scoreExtraForAllLoot);
		}

		data.scoreBest = 0;
		ProfileManager.ApplyTemporaryStats();
		if (LiveData.CurrentGameType == GameType.studioLevel)
        {
			if (LiveData.IsStudioLevel)
			{
				ProfileManager.IncreaseStat(StatisticType.levelsFinished, 1);
			}
			if (LevelType != LevelType.bonus && LevelType != LevelType.secret)
			{
				EpisodeData.LevelData data1 = Game.Defines.episodes[LiveData.ActiveEpisodeId].GetLevelData(LiveData.ActiveLevelId);
				if (data1 != null)
				{
					Achievements.AchieveSafe(data1.achievementId);
				}
			}
			GameProgress.LevelProfile profile = ProfileManager.GetLevelProgress(LiveData.ActiveEpisodeId, LiveData.ActiveLevelId);
			// A stored best time of 11 or less is replaced with -1 before it is used for the end
			// screen.
			if (profile.bestTime <= 11)
			{
				profile.bestTime = -1;
			}
			if (profile.finished == true)
			{
				data.timeBest = profile.bestTime;
				data.scoreBest = profile.levelScore;
			}
			// A negative best time-run is shown as 0.
			if (profile.bestTimeRun < 0)
			{
				data.timeRunBest = 0;
			}
			else
			{
				data.timeRunBest = profile.bestTimeRun;
			}

			data.treasureNow = TreasureCollected;
			data.treasureBefore = profile.mostGoldLooted;
		}

		data.timeNow = GameplayTime;
		data.timePar = LevelLoader.header.parTime;

		data.scoreOverall = data.scoreCurrent;
		
		// The level is marked finished before the end screen is shown.
		instance.levelFinished = true;
		instance.gameWonScreen.Show(ref data, skipEndScreen);

		if (LiveData.CurrentGameType == GameType.customLevel)
        {
			ProfileManager.IncreaseStat(StatisticType.levelsFinishedUser, 1);
			ProfileManager.SaveCustomLevelData(LiveData.AdventureSelected.name, data);
		}
		else if (LiveData.CurrentGameType == GameType.studioLevel)
		{
			GameProgress.EpisodeProfile profile = ProfileManager.GetEpisodeProgress(LiveData.ActiveEpisodeId);
			// Time runs only save the run time. Normal runs first copy the four spells into the
			// profile, then save time, loot ratio, score, difficulty, completion flags and
			// treasure.
			if (LiveData.TimeRunMode)
			{
				profile.SaveTimeRunProgress(LiveData.ActiveLevelId, data.timeNow);
				Achievements.AchieveSafe("timed-run");
			}
			else
			{
				for (int i = 0; i < 4; i++)
				{
					if (Player1.HasSpell(i))
					{
						ProfileManager.GameProgress.LearnSpell(i);
					}
				}
				profile.SaveProgress(LiveData.ActiveLevelId, data.timeNow, data.lootRatio, data.scoreCurrent, LiveData.CurrentDifficulty, data.AllEnemiesKilled, data.AllSecretsFound, Level.AllGoldenChestsOpend, data.secretEnding,
					Level.TreasureCollected);
			}
		}
		Achievements.CommitChanges();
		ProfileManager.UpdateLeaderboards(HighscoreType.episode1);
	}

	public static void OnSeersOrbLooted()
    {

		foreach (var obj in instance.magicFloor)
		{
			// Each magic floor turns on its second child and powers the InvisibleWall on its
			// first.
			obj.GetChild(1).gameObject.SetActive(true);
			obj.GetChild(0).GetComponent<InvisibleWall>().OnPowerNodeActivated();
		}

	}

	public static void OnGameLoad()
	{
		// Casts 0, 1 and 2 to MagicFieldType. Any of those types with no undestroyed orb,
		// including one with no orbs at all, gets its fields disabled after loading.
		for (int i = 0; i < 3; i++)
			if(Level.UndestroyedMagicFields((MagicFieldType)i) == 0)
			{
				Level.DisableMagicFields((MagicFieldType)i);
			}
	}

    internal static void RegisterBonusItem()
    {
		instance.bonusLoot++;
	}

    internal static void OnBonusPickupCollected()
    {
		instance.bonusLootCollected++;
    }

    public static void RegisterPoi(Vector3 pos)
    {
		instance.debugPoi.Add(pos);
    }

	public static int CurrentPoi()
	{
		return instance.poiIdx;
	}

	public static void MoveToPoi(int idx)
	{
		// Clamps the index into the list range before moving the player there.
		idx = Mathf.Clamp(idx, 0, instance.debugPoi.Count - 1);
		instance.Player.MovePlayer(instance.debugPoi[idx]);
	}

	private int poiIdx = 0;
	public static void TogglePoi()
	{
		if (instance.debugPoi.Count == 0)
		{
			return;
		}

		// Cycles forward and wraps. With 3 points at index 2, the next index is 0. Because the
		// index starts at 0, the first toggle moves to the second point.
		instance.poiIdx++;
		if(instance.poiIdx >= instance.debugPoi.Count)
        {
			instance.poiIdx = 0;
        }

		instance.Player.MovePlayer(instance.debugPoi[instance.poiIdx]);
	}

    public static void RegisterPiggleton()
    {
		instance.piggletonsAll++;
    }

	public static void OnPiggletonCollected()
	{
		instance.piggletonsCollected++;
		// Once the last piggleton is collected, a bonus-level notice is shown. Otherwise a running
		// "collected/total" message appears.
		if (AllPiggletonsCollected)
		{
			Notification.Show("Bonus Level Unlocked!", Notification.Type.bonus, 2.5f);
			SoundPlayer.PlaySound(Game.Sounds.bonusLevelUnlocked, 1);
        }
        else
        {
			Notification.Show("Pigletons " + instance.piggletonsCollected + "/" + instance.piggletonsAll, Notification.Type.message, 1.5f);
        }
    }

    internal static void SetLootFoundAmount(int v)
    {
		instance.bonusLootCollected = v;
	}

	internal void SetLevelType(LevelType type)
	{
		levelType = type;
	}

	internal void SetLevelSubType(LevelSubType type)
    {
		levelSubType = type;
    }

	public static void RevealAllSecretsOnMinimap()
	{
		foreach (var secret in instance.secretAreas)
        {
			secret.RevealOnMinimap();
        }
		Minimap.RevealSecrets();
	}

	public static void AddFrozenCreature(Creature creature)
	{
		// A creature is only added once, however often it is frozen.
		if (instance.frozenCreatures.Contains(creature))
        {
			return;
        }
		instance.frozenCreatures.Add(creature);
	}

	public static void RemoveFrozenCreature(Creature creature)
	{
		instance.frozenCreatures.Remove(creature);
	}

	public static void ShatterFrozenCreatures(Vector3 origin, float range)
	{
		uint count = 0;
		for(int i = 0; i < instance.frozenCreatures.Count; i++)
        {
			Creature creature = instance.frozenCreatures[i];
			if (!creature.Alive)
            {
				continue;
            }
			// Uses a strict distance check and deals the creature's full current health. The i--
			// expects the creature to leave frozenCreatures during Damage. For studio levels, the
			// count of shattered creatures is sent to the maxIceShatter stat.
			if ((creature.transform.position - origin).magnitude < range)
            {
				creature.Damage(creature.CurrentHealth, origin);
				i--;
				count++;
            }
        }
		if (LiveData.CurrentGameType == GameType.studioLevel)
		{
			ProfileManager.SetStat(StatisticType.maxIceShatter, (int)count, true);
			Achievements.CommitStat(StatisticType.maxIceShatter);
		}
    }

	internal static int FrozenCreaturesCount()
	{
		return instance.frozenCreatures.Count;
	}

	public static void AddGoldenChest()
    {
		instance.goldenChestsAll++;
    }

    public static void OnGoldenChestUnlocked()
    {
		instance.goldenChestsUnlocked++;
    }

    public void Input_QuickSave(InputAction.CallbackContext context)
    {
        // Three checks must pass: saving is allowed, the action has performed, and the button
        // reads as pressed. This keeps a release from also triggering a save.
        if (!CanSaveGame)
        {
            return;
        }
        if (!context.performed)
        {
            return;
        }
        if (!context.ReadValueAsButton())
        {
            return;
        }
        SaveGame.QuickSave();
    }

    public void Input_QuickLoad(InputAction.CallbackContext context)
    {
        if (!CanSaveGame)
        {
            return;
        }
        if (!context.performed)
        {
            return;
        }
        if (!context.ReadValueAsButton())
        {
            return;
        }
		SaveGame.QuickLoad();
	}

	private bool navmeshAgentsSet = true;
	
	public void Input_OnControllsChanged(PlayerInput input)
	{
		// The control scheme named "Default" maps to InputType.DEFAULT, and every other scheme
		// maps to GAMEPAD.
		Game.SetInputType(input.currentControlScheme == "Default" ? InputType.DEFAULT : InputType.GAMEPAD);
	}

    public static void RegisterPickup(Pickup pickup)
    {
		// Null pickups are ignored on both registering and unregistering.
		if (pickup == null)
		{
			return;
		}
		instance.pickups.Add(pickup);
	}

	public static void UnregisterPickup(Pickup pickup)
	{
		if (pickup == null)
		{
			return;
		}
		instance.pickups.Remove(pickup);
	}

	private List<LineRenderer> lineRenderersToRemove = new List<LineRenderer>();

    public static void RemoveLineRenderer(LineRenderer line)
    {
		// The line is queued for the fade-out in Update, which destroys its game object once it is
		// transparent.
		instance.lineRenderersToRemove.Add(line);
	}

	public static void ResetFestivalGameplayTime()
    {
    }

    public static void AddTreasure(uint amount)
    {
        instance.treasureCollected += amount;
        // For studio levels, the HUD shows the profile's stored treasure plus this level's. Other
        // level types show only this level's treasure.
        Hud.SetGold((LiveData.CurrentGameType == GameType.studioLevel ? ProfileManager.GameProgress.Treasure : 0) + instance.treasureCollected);
    }

    public static void SetTresureCollected(uint value)
    {
		instance.treasureCollected = value;
        // Unlike AddTreasure, this shows only the level's own treasure on the HUD.
        Hud.SetGold(0 + instance.treasureCollected);
    }

    internal static void GetPickupsInRange(ref List<Pickup> pickups, Vector3 position, float v)
    {
		// Appends to the caller's list without clearing it, using an inclusive distance check.
		foreach (var pickup in instance.pickups)
		{
			if ((pickup.transform.position - position).magnitude <= v)
			{
				pickups.Add(pickup);
			}
		}
	}

	public static void EnableSaveGames(bool enable)
    {
		instance.canSaveGame = enable;
    }
}
