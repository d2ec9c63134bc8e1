/*
 * Shows or hides a lore paper overlay, switching crosshair and HUD visibility the opposite way and
 * picking the paper sprite from the lore entry's type.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ZENVOTRO;

public class Paper : MonoBehaviour
{
    public Animator animator;
    public TextMeshProUGUI labelText;
    public Image imgPaper;

    public Sprite paperNormal;
    public Sprite paperBloody;

    bool shown;
    public bool Shown { get { return shown; } }

    static Paper instance;
    bool fullyShown;

    public bool FullyShown { get { return fullyShown; } }

    void Start()
    {
        instance = this;
    }

    /// <summary>
    /// A call that repeats the current state returns early. Showing reads data.Text, so data must
    /// be non-null when show is true. fullyShown is reset on every toggle and only becomes true
    /// through OnShown.
    /// </summary>
    public void Show(bool show, LoreData data = null)
    {
        if (show == Shown)
            return;

        Hud.ShowCrosshair(!show);

        if (show)
        {
            animator.Play("show");
        }
        else if (!show)
        {
            animator.Play("hide");
          }

        shown = show;
        fullyShown = false;

        if (show)
        {
            labelText.text = data.Text;
            imgPaper.sprite = data.Type == LoreData.PaperType.normal ? paperNormal : paperBloody;

            Hud.instance.Hide();
        }
        else
        {
            Hud.instance.Show();
        }
    }

    public void OnShown()
    {
        fullyShown = true;
    }


}
