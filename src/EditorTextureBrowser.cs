/*
 * A scrollable texture-atlas picker window that creates one clickable tile per atlas cell and
 * tracks which tile is selected. OnStart creates the tiles and wires each one to
 * OnTileSelectedPrimary with its own id. That method moves the selector highlight onto the tile,
 * stores the id and updates the label. OnUpdate handles Tab and mouse-wheel scrolling, which
 * shifts scrollTarget by whole steps within 0..maxScrollOffset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorTextureBrowser : Window, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. SelectedTileId reads through it, so it reports the
	/// most recently awakened browser.
	/// </summary>
	static EditorTextureBrowser instance;

	[Header("Texture Browser")]
	public RectTransform scrollTarget;
	public RectTransform selector;

	public GameObject prefabTileSelector;
	public RectTransform tileSelectors;

	public LabelExtended labelTextureId;

	public int scrollStep = 128;
	public Vector2Int atlasSize = new Vector2Int(8, 16);

	public int SelectedTileId { get { return instance.selectedTileId; } private set { } }

	int scrollOffset = 0;
	public int maxScrollOffset = 12;

	bool mouseInside = false;

	RectTransform rectTransform;

	int selectedTileId = 0;

	void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	protected override void OnStart()
	{
		rectTransform = GetComponent<RectTransform>();

		for (int i = 0; i < atlasSize.y; i++)
		{
			for (int j = 0; j < atlasSize.x; j++)
			{
				EditorTileSelector tileSelector = Instantiate(prefabTileSelector, tileSelectors).GetComponent<EditorTileSelector>();
				// Ids are row-major: with 8 columns, row 2 column 3 gives 19. tileId is declared
				// inside the loop, so each lambda captures its own value. Tiles are created in id
				// order, so a tile's child index in tileSelectors equals its id as long as that
				// transform has no other children.
				int tileId = i * atlasSize.x + j;
				tileSelector.Setup(tileId, () => OnTileSelectedPrimary(tileId), () => OnTileSelectedSecondary(tileId));
            }
		}		
	}

	protected override void OnUpdate()
	{
		if (Showing) return;
		
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			Hide();
		}
		
		if (!mouseInside) return;

        Vector2 scrollDelta = Input.mouseScrollDelta;

        // Scrolling the wheel toward the user (negative y) calls ScrollUp, which raises the
        // offset. At most one step is taken per frame.
        if (scrollDelta.y < 0)
        {
            ScrollUp();
            return;
        }

        if (scrollDelta.y > 0)
        {
            ScrollDown();
            return;
        }
    }

	void RefreshAtlasPosition()
	{
		Vector2 pos = scrollTarget.anchoredPosition;
		// For example, offset 3 with step 128 puts the atlas at y 384, and the default cap of 12
		// reaches 1536.
		pos.y = scrollOffset * scrollStep;
		scrollTarget.anchoredPosition = pos;
	}

	void OnTileSelectedPrimary(int tileId)
	{
		SoundPlayer.PlaySound(Game.Sounds.editorButtonUp, UnityEngine.Random.Range(0.9f, 1.1f), UnityEngine.Random.Range(0.9f, 1.1f), SoundPlayer.SoundChannelType.general);

		selector.transform.position = tileSelectors.GetChild(tileId).position;

		selectedTileId = tileId;
		labelTextureId.SetValue(tileId.ToString());

		TransformAnimator.PlayBlinkAnimation(selector.transform, 6f, 0.1f);
	}

	void OnTileSelectedSecondary(int tileId)
	{
		
	}

	public void ScrollUp()
	{
		if (scrollOffset < maxScrollOffset)
		{
			scrollOffset += 1;
			RefreshAtlasPosition();
		}
	}

	public void ScrollDown()
	{
		if (scrollOffset > 0)
		{
			scrollOffset -= 1;
			RefreshAtlasPosition();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		mouseInside = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		mouseInside = false;
	}

	public void SetSelectedTileId(int tileId)
	{
		// Moves the highlight and stores the id without the sound, label update or blink that a
		// click produces.
		selector.transform.position = tileSelectors.GetChild(tileId).position;
		selectedTileId = tileId;
	}
}
