/*
 * Drives the main menu scene. Start resets shared LiveData and player state and sets up the
 * cursor. It defers game-service setup until GameService is running; that setup then initializes
 * mod.io and asks whether the user is authenticated. Button handlers turn section objects on and
 * off. For actions that leave the menu, a handler moves the state away from idle and starts a
 * screen fade; Update counts a timer down and, at zero, performs the chosen action and disables
 * itself. Update also eases the camera between the look transforms chosen by ChangeLook, fades the
 * canvas in while idle, and fills the avatar once the service is up. The static instance set in
 * Start is read by ChangeLook, OnLevelLoaded and ModIoAuthenticated.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using ModIO;
using ModIOBrowser;
using ModIOBrowser.Implementation;
using TMPro;
using ZENVOTRO;

public class MainMenu : MonoBehaviour
{
	/// <summary>
	/// Menu flow state. The On* action handlers accept input only while it is idle, and every other
	/// value makes Update run the fade-out countdown.
	/// </summary>
	public enum State
	{
		idle,
		newGame,
		levelEditor,
		quit,
		customLevel,
		loadGame,
	}
	/// <summary>
	/// Set in Start, so the static members that use it need Start to have run.
	/// </summary>
	public static MainMenu instance;

	/// <summary>
	/// Rate for both the screen fader and the menu countdown; because timer starts at 1, leaving
	/// the menu takes 1 / 1.5 ≈ 0.67 s.
	/// </summary>
	private readonly float fadeSpeed = 1.5f;

	//Globals
	public CanvasGroup canvasGroup;
	public Texture2D cursorTexture;
	public TextMeshProUGUI labelVersion;
	public Window welcomeMessage;
	public Window demoEndMessage;
	public Animator menuAnimator;
	public MainMenuButton userContentButton;
	public MainMenuButton leaderboardsButton;
	public MainMenuButton changeLogButton;

	public SaveGameBrowser saveGameBrowser;
	public MessageBox messageBox;
	public ModIOBrowser.Browser browser;
	public Leaderboards leaderboards;
	public Transform socials;
	public RectTransform festivalPrompt;

	//Sections
	[Header("Sections")]
	public NavigationGroup sectionMain;
	public NavigationGroup sectionUserContent;
	public MenuSettings sectionSettings;
	public Transform sectionDifficulty;
	public CustomLevelBrowser customLevelBrowser;
	public Transform sectionLevel;
	public MainMenuButton level2;
	public MainMenuButton level3;
	public Transform lookDefault;
	public Transform lookCustomLevel;
	public Transform lookLeaderboards;
	public Transform socialSteam;
	public Transform demoLabel;
	public Window changelog;
	public AudioClip soundGameStart;

	/// <summary>
	/// Progress of the current camera transition from 0 to 1; it is reset to 0 when the target is
	/// reached.
	/// </summary>
	private float lookTimer;
	/// <summary>
	/// Non-null only while a camera transition is running; Update clears it on arrival.
	/// </summary>
	private Transform targetLookTransform;
	private Transform currentLookTransform;
	/// <summary>
	/// Countdown that starts at 1 and is copied into the canvas alpha during the fade-out.
	/// </summary>
	private float timer;
	/// <summary>
	/// With the default of 5, a camera transition lasts 1 / 5 = 0.2 s.
	/// </summary>
	public float lookLerpSpeed = 5f;
	private State state;

	[Header("Game Services")]
	public Transform gaseRoot;
	public TextMeshProUGUI labelUsername;
	public UnityEngine.UI.RawImage imageAvatar;
	public Transform modIoAuthneticatorCanvas;
	public Authentication modIoAuthenticaton;

	/// <summary>
	/// Each value maps to one look transform in ChangeLook.
	/// </summary>
	public enum LookType
	{
		start,
		customLevel,
		leaderboards,
	}

	/// <summary>
	/// Runs in Awake, so LiveData is cleared before the Start calls of the scene's objects.
	/// </summary>
	private void Awake()
	{
		LiveData.Clear();
		labelVersion.text = Application.version;
		labelVersion.text += " (Early Access)";
	}

	// Start is called before the first frame update
	void Start()
	{
		messageBox.Initialize();
		// The canvas starts transparent; Update raises its alpha while the state is idle.
		canvasGroup.alpha = 0;

		Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;

		// Resets session data to a menu context with Medium difficulty, no carried inventory, a
		// mace as the previous weapon and no selected adventure.
		LiveData.SetGameType(GameType.mainMenu);
		LiveData.SetDifficulty(Difficulty.Medium);
		PlayerController.ClearPersistantInventory();
		LiveData.travelingFromPreviousLevel = false;
		LiveData.selectedWeaponOnPreviousLevel = WeaponType.mace;
		instance = this;
		// Camera transitions lerp from this transform, so it must be set before any ChangeLook
		// call.
		currentLookTransform = lookDefault;
		LiveData.SelectAdventure(null);
		leaderboards.Initialize();
		demoLabel.gameObject.SetActive(false);

		sectionSettings.keyBindings.CheckKeys();
		socialSteam.gameObject.SetActive(false);

		GameUtil.ShowCursor(true);
		// When a welcome window is assigned, the menu jumps near the end of its hide animation and
		// the welcome window is shown in its place.
		if (welcomeMessage)
		{
			HideMenu(true);
			welcomeMessage.Show();
		}
		StartCoroutine(StartDelay());
		gaseRoot.gameObject.SetActive(false);

		// If the service is already up, the setup runs at once; otherwise it is registered with
		// GameService to run later.
		if (GameService.Running)
		{
			OnGameServiceInitialized();
			return;
		}
		GameService.RegisterOnInitCallback(OnGameServiceInitialized);
	}

	public static void OnGameServiceAuthenticated()
	{
	}

	/// <summary>
	/// Initializes mod.io for a user if needed and registers the GOG app ticket as an
	/// authentication option. It then asks for the authentication status through a callback that
	/// stores the answer. After that it readies the custom level browser, the episode 1
	/// leaderboards and the startup achievement checks.
	/// </summary>
	void OnGameServiceInitialized()
	{
		SetupGameServicesInfo();

		if (!ModIOUnity.IsInitialized())
		{
			ModIOUnity.InitializeForUser("User");
		}

		Browser.SetupGOGAuthenticationOption(GaseGog.GetAppTicket, null);
		ModIOUnity.IsAuthenticated(GetModIoAuthenticationStatus);

		customLevelBrowser.Initialize();
		ProfileManager.UpdateLeaderboards(HighscoreType.episode1);

		Achievements.CheckAchievementsOnGameStart();
	}

	/// <summary>
	/// Stays false until the mod.io callback reports success; ShowSection_UserContent reads it.
	/// </summary>
	bool modIoAuthenticated;
	public static bool ModIoAuthenticated => instance.modIoAuthenticated;

	void GetModIoAuthenticationStatus(Result result)
	{
		modIoAuthenticated = result.Succeeded();
	}

	void SetupGameServicesInfo()
	{
	}

	IEnumerator StartDelay()
	{
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// The idle guard turns repeated clicks during a fade into no-ops. Setting timer to 1 starts
	/// the countdown that Update turns into the prologue or a level load.
	/// </summary>
	public void OnNewGame()
	{
		if (state != State.idle) return;
		state = State.newGame;
		timer = 1;
		Level.GetPlayer(0).fader.FadeOutWithSpeed(fadeSpeed);
		Game.ShowCursor(false);
		SoundPlayer.PlaySound(soundGameStart, 1);
		GameUtil.ShowCursor(false);
	}

	public void OnQuit()
	{
		if (state != State.idle) return;
		state = State.quit;
		timer = 1;
		Level.GetPlayer(0).fader.FadeOutWithSpeed(fadeSpeed);
	}

	public void OnLevelEditor()
	{
		if (state != State.idle) return;
		state = State.levelEditor;
		timer = 1;
		Level.GetPlayer(0).fader.FadeOutWithSpeed(fadeSpeed);
		GameUtil.ShowCursor(false);
	}

	/// <summary>
	/// Leaves the state unchanged: it resets the custom adventure level index and opens the
	/// difficulty section.
	/// </summary>
	public void OnCustomLevel()
	{
		if (state != State.idle) return;
		timer = 1;
		LiveData.CustomAdventureLevelIdx = 0;
		ShowSection_Difficulty();
	}

	public void OnLoadGame()
	{
		if (state != State.idle) return;
		state = State.loadGame;
		timer = 1;
		Level.GetPlayer(0).fader.FadeOutWithSpeed(fadeSpeed);
	}

	public void ShowMenu()
	{
		// Layer -1 lets the Animator find the state; playback starts at normalized time 0.1.
		menuAnimator.Play("show", -1, 0.1f);
		sectionMain.SetActive(true);
		sectionMain.gameObject.SetActive(true);
	}

	public void HideMenu(bool instantly)
	{
		// An instant hide jumps to normalized time 0.9, so only the tail of the animation plays;
		// otherwise it plays from the start.
		menuAnimator.Play("hide", -1, instantly ? 0.9f : 0);
	}

	public void ShowMenu_FadeOnly()
	{
		menuAnimator.Play("show", -1, 0.1f);
	}

	public void ShowSection_UserContent()
	{
		menuAnimator.enabled = true;
		sectionMain.gameObject.SetActive(false);
		sectionUserContent.gameObject.SetActive(true);

		// The login panels open only when neither the stored startup result nor the Authentication
		// instance reports a signed-in user.
		if (modIoAuthenticated == false && Authentication.Instance.IsAuthenticated == false)
		{
			AuthenticationPanels.Instance.Open();
		}
	}

	public void ShowSection_Level()
	{
		sectionMain.gameObject.SetActive(false);
		HideMenu(false);
		sectionSettings.gameObject.SetActive(false);
		sectionDifficulty.gameObject.SetActive(false);
		sectionLevel.gameObject.SetActive(true);
		sectionLevel.GetChild(0).GetComponentInChildren<LevelSelect>().Show();
	}

	public void ShowSection_Episode()
	{
	}

	public void ShowSection_LoadGame()
	{
		menuAnimator.Play("hide", -1, 0);
		saveGameBrowser.Show();
	}

	/// <summary>
	/// The index is cast straight to Difficulty, so button indexes must follow the enum order.
	/// State customLevel makes Update fade out and then load the selected adventure's first map
	/// with the browser's selected level.
	/// </summary>
	public void OnDifficultySelectedCustom(int index)
	{
		LiveData.SetDifficulty((Difficulty)index);
		state = State.customLevel;
		timer = 1;
		OnCustomLevel();
		Level.GetPlayer(0).fader.FadeOutWithSpeed(fadeSpeed);
	}

	/// <summary>
	/// Records the chosen official level, then asks for a difficulty.
	/// </summary>
	public void OnLevelSelected(int index)
	{
		LiveData.SetOfficialLevel(0, index);
		ShowSection_Difficulty();
	}

	/// <summary>
	/// The state change comes from OnNewGame. If the state is not idle, OnNewGame returns early,
	/// and only the difficulty and the fade call take effect.
	/// </summary>
	public void OnDifficultySelected(int index)
	{
		LiveData.SetDifficulty((Difficulty)index);
		timer = 1;
		OnNewGame();
		Level.GetPlayer(0).fader.FadeOutWithSpeed(fadeSpeed);
	}

	public void ShowSection_Difficulty()
	{
		sectionMain.gameObject.SetActive(false);
		sectionSettings.gameObject.SetActive(false);
		sectionLevel.gameObject.SetActive(false);
		sectionDifficulty.gameObject.SetActive(true);
	}

	/// <summary>
	/// Returns to the main menu: the camera goes back to the default look and every other section
	/// is turned off. The socials are shown and the main navigation group is activated last.
	/// </summary>
	public void ShowSection_Menu()
	{
		menuAnimator.enabled = true;
		ChangeLook(LookType.start);
		sectionMain.gameObject.SetActive(true);
		sectionSettings.Show(false);
		sectionLevel.gameObject.SetActive(false);
		sectionDifficulty.gameObject.SetActive(false);
		saveGameBrowser.gameObject.SetActive(false);
		customLevelBrowser.gameObject.SetActive(false);
		leaderboards.gameObject.SetActive(false);
		ShowSocials(true);
		sectionUserContent.gameObject.SetActive(false);
		sectionMain.SetActive(true);
	}

	public void ShowSection_Settings()
	{
		sectionSettings.Show(true);
		// The animator stays disabled while settings are open; ShowSection_Menu,
		// ShowSection_UserContent and ShowSection_CustomLevels enable it again.
		menuAnimator.enabled = false;
		sectionMain.gameObject.SetActive(false);
		sectionLevel.gameObject.SetActive(false);
		sectionDifficulty.gameObject.SetActive(false);
	}

	public void ShowSection_Leaderboards()
	{
		leaderboards.Show();
		ChangeLook(LookType.leaderboards);
		menuAnimator.Play("hide", -1, 0);

		ShowSocials(false);
	}

	void ShowSocials(bool show)
	{
		socials.gameObject.SetActive(show);
	}

	public void ShowSection_CustomLevelsRaw()
	{
		sectionDifficulty.gameObject.SetActive(false);
		customLevelBrowser.Show(false);
	}

	/// <summary>
	/// Sets the state to idle so that the On* handlers accept input again.
	/// </summary>
	public void ShowSection_CustomLevels()
	{
		state = State.idle;
		menuAnimator.enabled = true;
		ChangeLook(LookType.customLevel);
		menuAnimator.Play("hide", -1, 0);
		customLevelBrowser.Show(true);
		sectionUserContent.gameObject.SetActive(false);
		sectionDifficulty.gameObject.SetActive(false);
	}

	public void ChangeLookToDefault()
	{
		ChangeLook(LookType.start);
	}

	/// <summary>
	/// Picks the transform for the look, with start falling back to lookDefault, and only records
	/// it as the target; Update moves the camera. A request for the transform already reached is
	/// ignored, for example ChangeLook(start) while resting at lookDefault.
	/// </summary>
	public static void ChangeLook(LookType look)
	{
		Transform t = instance.lookDefault;
		if (look == LookType.customLevel)
		{
			t = instance.lookCustomLevel;
		}
		else if (look == LookType.leaderboards)
		{
			t = instance.lookLeaderboards;
		}

		if (instance.currentLookTransform == t)
			return;

		instance.targetLookTransform = t;
	}

	// Update is called once per frame
	void Update()
	{
		// Shift+B opens the mod.io authenticator if it is not shown; this check runs before the
		// console check below.
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.B))
		{
			if (!EgModIoAuthenticator.Shown)
			{
				EgModIoAuthenticator.Show();
			}
		}

		//Look fader
		if (GameUtil.ConsoleOpened()) return;
		// Example: at 60 fps with lookLerpSpeed 5, lookTimer rises about 0.083 per frame and
		// reaches 1 after about 12 frames. The eased t comes from the curve evaluated at the timer
		// clamped to 1.
		if (targetLookTransform != null)
		{
			lookTimer += Time.deltaTime * lookLerpSpeed;
			float t = Game.Defines.animationCurves.easeInEaseOut.Evaluate(Mathf.Min(lookTimer, 1));
			Vector3 pos = Vector3.Lerp(currentLookTransform.position, targetLookTransform.position, t);
			Quaternion rot = Quaternion.Lerp(currentLookTransform.rotation, targetLookTransform.rotation, t);
			Camera.main.transform.position = pos;
			Camera.main.transform.rotation = rot;

			// On arrival the target becomes the new starting point, so the next ChangeLook lerps
			// from here.
			if (lookTimer >= 1)
			{
				lookTimer = 0;
				currentLookTransform = targetLookTransform;
				targetLookTransform = null;
			}
		}

		//Fade in logic
		if (state == State.idle && canvasGroup.alpha < 1)
		{
			// At 1.5 per second the canvas goes from 0 to 1 in about 0.67 s; the clamp stops it
			// from overshooting.
			canvasGroup.alpha += Time.deltaTime * 1.5f;
			if (canvasGroup.alpha > 1)
				canvasGroup.alpha = 1;
		}

		//Fade out logic
		if (state == State.newGame || state == State.customLevel || state == State.levelEditor || state == State.quit || state == State.loadGame)
		{
			// Example: at 60 fps, fadeSpeed 1.5 takes 0.025 per frame, so the timer reaches 0
			// after 40 frames.
			timer -= Time.deltaTime * fadeSpeed;
			if (timer <= 0)
			{
				if (state == State.quit)
				{
					GameService.Shutdown();
					Application.Quit();
				}
				else if (state == State.newGame)
				{
					LiveData.SetOfficialLevel(0, LiveData.ActiveLevelId);

					// The prologue story screen appears only for level 0 outside time-run mode;
					// any other level, or a time run, loads directly.
					if (LiveData.ActiveLevelId == 0 && !LiveData.TimeRunMode)
					{
						GameStateManager.ShowStoryScreen(GameState.Type.game, StoryScreen.StoryPart.prologue);
					}
					else
					{
						GameUtil.LoadGame_Main(0, LiveData.ActiveLevelId);
					}
				}
				else if (state == State.levelEditor)
				{
					GameStateManager.LoadGameState(GameState.Type.levelEditor);
				}
				else if (state == State.customLevel)
				{
					// Needs both a selected adventure and a browser selection before the state
					// reaches customLevel.
					GameUtil.LoadGame_Custom(LiveData.AdventureSelected.mapsFiles[0], customLevelBrowser.SelectedLevel.Path, customLevelBrowser.SelectedLevel.CustomLevelType);
				}
				else if (state == State.loadGame)
				{
					SaveGame.Load(LiveData.SaveGameFile);
				}

				// Disabling the component stops Update, so the chosen action fires only once.
				enabled = false;
			}
			// The canvas alpha follows the countdown, so the menu fades out with the screen.
			canvasGroup.alpha = timer;
		}

		// The null check makes this run only until a texture is assigned; the first child of the
		// image is hidden at the same time.
		if (GameService.Running && imageAvatar.texture == null)
		{
			imageAvatar.enabled = true;
			imageAvatar.texture = GameService.AvatarTexture;
			imageAvatar.transform.GetChild(0).gameObject.SetActive(false);
		}
	}

	internal static void OnLevelLoaded()
	{
		// Moves the custom-level look's parent to player 1 and faces it along the player's
		// forward. It then turns it -90 degrees about the vertical axis.
		instance.lookCustomLevel.parent.position = Level.Player1.transform.position;
		instance.lookCustomLevel.parent.forward = Level.Player1.transform.forward;
		instance.lookCustomLevel.parent.Rotate(Vector3.up * -90);
	}

	/// <summary>
	/// Input System callbacks fire for the started, performed and canceled phases. Only performed
	/// ones navigate, and none do while the console is open.
	/// </summary>
	public void Input_OnConfirm(InputAction.CallbackContext context)
	{
		if (GameUtil.ConsoleOpened()) return;
		if (context.performed == false) return;
		NavigationGroup.Input_OnConfirm();
	}

	public void Input_OnCancel(InputAction.CallbackContext context)
	{
		if (GameUtil.ConsoleOpened()) return;
		if (context.performed == false) return;

		// Cancel closes the first open item in this order: welcome window, changelog, user
		// content, leaderboards. Only when none is open does it reach NavigationGroup.
		if (welcomeMessage && welcomeMessage.Visible)
		{
			welcomeMessage.Hide();
			return;
		}

		if (changelog && changelog.Visible)
		{
			changelog.Hide();
			return;
		}

		if (sectionUserContent && sectionUserContent.gameObject.activeSelf)
		{
			ShowSection_Menu();
			return;
		}

		if (leaderboards && leaderboards.gameObject.activeSelf)
		{
			ShowSection_Menu();
			ShowMenu();
			return;
		}

		NavigationGroup.Input_OnOnCancel();
	}

	public void Input_OnUp(InputAction.CallbackContext context)
	{
		if (GameUtil.ConsoleOpened()) return;
		if (context.performed == false) return;
		NavigationGroup.Input_OnUp();
	}

	public void Input_OnDown(InputAction.CallbackContext context)
	{
		if (GameUtil.ConsoleOpened()) return;
		if (context.performed == false) return;
		NavigationGroup.Input_OnDown();
	}

	public void Input_OnLeft(InputAction.CallbackContext context)
	{
		if (GameUtil.ConsoleOpened()) return;
		// A canceled phase (the key or stick released) is passed on as a separate left-cancel so
		// NavigationGroup hears the release.
		if (context.performed == false)
		{
			if (context.canceled)
			{
				NavigationGroup.Input_OnLeftCancel();
			}
			return;
		}
		NavigationGroup.Input_OnLeft();
	}

	public void Input_OnRight(InputAction.CallbackContext context)
	{
		if (GameUtil.ConsoleOpened()) return;
		// The release is handled the same way as in Input_OnLeft, as a right-cancel.
		if (context.performed == false)
		{
			if (context.canceled)
			{
				NavigationGroup.Input_OnRightCancel();
			}
			return;
		}
		NavigationGroup.Input_OnRight();
	}

	public void ShowChangelog()
	{
		HideMenu(true);
		changelog.Show();
	}

	public void Show_ModIOBrowser()
	{
		// Hides the user content section and the whole animator object while the browser is open;
		// OnModIoBrowserClose, passed as the close callback, restores both.
		sectionUserContent.gameObject.SetActive(false);
		Browser.Open(OnModIoBrowserClose);
		menuAnimator.gameObject.SetActive(false);
		HideMenu(true);
	}

	void OnModIoBrowserClose()
	{
		sectionUserContent.gameObject.SetActive(true);
		menuAnimator.gameObject.SetActive(true);
	}

	public void Input_OnControllsChanged(PlayerInput input)
	{
		// Any control scheme not named "Default" counts as a gamepad.
		Game.SetInputType(input.currentControlScheme == "Default" ? InputType.DEFAULT : InputType.GAMEPAD);
	}
}
