/*
 * Shows the story part named by GameStateManager.storyPartToShow, revealing its text one character
 * at a time by fading each glyph's vertex alpha. Start hides all texts, fades the camera and
 * prepares the chosen label with every character hidden, then switches to displaying after 0.25 s.
 * Update fades in the canvas and advances the reveal. The first key press skips to the full text
 * and shows the prompt. The next key press loads the following game state, which is the main menu
 * after the first episode's ending, and stops the music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public class StoryScreen : MonoBehaviour
{
    public enum StoryPart
    {
        prologue,
        endingEp1,
        endingEp2
    }

    [SerializeField]
    float textSpeed = 5f;

    [SerializeField]
    TextMeshProUGUI labelTitle;
    [SerializeField]
    TextMeshProUGUI txtPrologue;
    [SerializeField]
    TextMeshProUGUI txtEndingEp1;
    [SerializeField]
    TextMeshProUGUI txtEndingEp2;

    [SerializeField]
    TextMeshProUGUI prompt;

    [SerializeField]
    CanvasGroup canvasGroup;

    TextMeshProUGUI targetLabel;

    int currentCharacter = 0;
    float charAlpha = 0f;

    enum State
    {
        none,
        displaying,
        waiting,
        end
    }

    /// <summary>
    /// State stays none until Play sets it to displaying, and becomes waiting once all the text
    /// shows and the prompt is up.
    /// </summary>
    State state;
    StoryPart activeStoryPart;

    void Start()
    {
        // Hide all story states
        txtPrologue.gameObject.SetActive(false);
        txtEndingEp1.gameObject.SetActive(false);
        txtEndingEp2.gameObject.SetActive(false);
        canvasGroup.alpha = 0f;

        // Start screen transition (out)
        Camera.main.GetComponent<CameraFader>().SetOut();
        Camera.main.GetComponent<CameraFader>().FadeInWithSpeed(0.3f, false);        

        Prepare(GameStateManager.storyPartToShow);
        StartCoroutine(StartDelay());
    }

    IEnumerator StartDelay()
    {
        yield return new WaitForSeconds(0.25f);

        Play();
    }

    void Prepare(StoryPart part)
    {
        activeStoryPart = part;

        MusicPlayer.PlayMusic(100);

        if (part == StoryPart.prologue)
        {
            targetLabel = txtPrologue;
            labelTitle.text = "~ Prologue ~";
        }
        else if (part == StoryPart.endingEp1)
        {
            targetLabel = txtEndingEp1;
            labelTitle.text = "~ Epilogue ~";
        }
        else if (part == StoryPart.endingEp2)
        {
            targetLabel = txtEndingEp2;
            labelTitle.text = "~ Epilogue ~";
        }

        targetLabel.gameObject.SetActive(true);

        currentCharacter = 0;
        charAlpha = 0f;

        // Starts with every glyph hidden, including character 0, which the reveal also keeps
        // hidden.
        HideAllCharacters(true);

    }

    void Play()
    {
        state = State.displaying;
    }

    void Update()
    {
        if (canvasGroup.alpha < 1f)
        {
            canvasGroup.alpha += Time.deltaTime * 0.65f;
        }

        if (state == State.none)
            return;

        if (Input.anyKeyDown)
        {
            if (state == State.displaying)
            {
                // Moving the cursor to the end makes HideAllCharacters show every glyph at full
                // alpha, except the first one.
                currentCharacter = targetLabel.textInfo.characterCount;
                HideAllCharacters();
                prompt.gameObject.SetActive(true);
                state = State.waiting;
            }
            else if (state == State.waiting)
            {
                if (activeStoryPart == StoryPart.endingEp1)
                {
                    //Back to start menu
                    GameStateManager.LoadGameState(GameState.Type.mainMenu);
                }
                else
                {
                    GameStateManager.LoadGameState(GameStateManager.nextStateAfterStory);
                }
                MusicPlayer.StopMusic();
                state = State.displaying;
                return;
            }
        }

        if (state != State.displaying) return;

        bool characterRevealed = false;

        // Unscaled time keeps the reveal running whatever the time scale is; at a textSpeed of 5,
        // each character takes 0.2 s to fade in.
        charAlpha += Time.unscaledDeltaTime * textSpeed;

        if (charAlpha >= 1f)
        {
            characterRevealed = true;
            charAlpha = 1f;
        }

        // The alphas are reapplied every frame: characters before the cursor at 255, the current
        // one at charAlpha times 255, and later ones at 0.
        HideAllCharacters();

        if (characterRevealed)
        {
            // Check end of text
            currentCharacter++;
            if (currentCharacter >= targetLabel.textInfo.characterCount)
            {
                prompt.gameObject.SetActive(true);
                state = State.waiting;
            }
            else
            {
                // Skip spaces
                if (targetLabel.text[currentCharacter] == ' ')
                    currentCharacter++;

                charAlpha = 0f;
            }
        }

        targetLabel.UpdateVertexData(TMPro.TMP_VertexDataUpdateFlags.Colors32);
    }

    void HideAllCharacters(bool hideAll = false)
    {
        // Regenerates the mesh and textInfo, so every alpha is set again on each call.
        targetLabel.ForceMeshUpdate(false, false);

        for (int c = 0; c < targetLabel.textInfo.characterCount; c++)
        {
            if (targetLabel.text[c] == ' ') // Skip blank (hidden) characters
                continue;

            if (hideAll)
            {
                setCharAlpha(targetLabel.textInfo, c, 0);
            }
            else
            {
                // Hide unrevealed characters
                int charAlpha = 255;
                if (c == currentCharacter)
                {
                    // For example, a charAlpha of 0.4 gives a vertex alpha of 102.
                    charAlpha = (int)(255 * this.charAlpha);
                }
                else
                {
                    if (c > currentCharacter)
                        charAlpha = 0;
                }

                //Skip prefix character
                if (c == 0)
                    charAlpha = 0;

                setCharAlpha(targetLabel.textInfo, c, charAlpha);
            }
        }

        targetLabel.UpdateVertexData(TMPro.TMP_VertexDataUpdateFlags.Colors32);
    }

    /// <summary>
    /// Sets the alpha of the four vertices that form one character's quad, in the colour array of
    /// the sub-mesh that draws it; the change appears only after UpdateVertexData is called.
    /// </summary>
    void setCharAlpha(TMPro.TMP_TextInfo textInfo, int iCharId, int iAlpha)
    {
        //get the index of the material / sub text object used by this character.
        int meshIndex = textInfo.characterInfo[iCharId].materialReferenceIndex;

        //get a reference to the vertex color
        Color32[] vertexColors = textInfo.meshInfo[meshIndex].colors32;

        //get the index of the first vertex of this character
        int vertexIndex = textInfo.characterInfo[iCharId].vertexIndex;

        //set all 4 vertices that make up this character to the new alpha
        byte newVertexAlpha = (byte)Mathf.Clamp(iAlpha, 0, 255);

        vertexColors[vertexIndex + 0].a = newVertexAlpha;
        vertexColors[vertexIndex + 1].a = newVertexAlpha;
        vertexColors[vertexIndex + 2].a = newVertexAlpha;
        vertexColors[vertexIndex + 3].a = newVertexAlpha;
    }

    /// <summary>
    /// Sets the RGB of the character's four vertices to 255, 255, 141 in the same per-sub-mesh
    /// colour array, leaving alpha unchanged.
    /// </summary>
    void setCharSpecialColor(TMPro.TMP_TextInfo textInfo, int iCharId)
    {
        //get the index of the material / sub text object used by this character.
        int meshIndex = textInfo.characterInfo[iCharId].materialReferenceIndex;

        //get a reference to the vertex color
        Color32[] vertexColors = textInfo.meshInfo[meshIndex].colors32;

        //get the index of the first vertex of this character
        int vertexIndex = textInfo.characterInfo[iCharId].vertexIndex;

        for(int i =0; i < 4; i++)
        {
            vertexColors[vertexIndex + i].r = 255;
            vertexColors[vertexIndex + i].g = 255;
            vertexColors[vertexIndex + i].b = 141;
        }
    }
}
