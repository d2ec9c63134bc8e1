/*
 * A menu item linked to neighbours in four directions, with a static Current marking the one
 * focused item. Navigate follows the links in one direction, skips items that cannot take focus,
 * and makes the first item that can the new Current. Subclasses hook into horizontal edge presses,
 * focus enter and leave, and confirmation through virtual methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationObject : MonoBehaviour
{
    /// <summary>
    /// Shared by all items. _Select sends the leave notice to the old value before replacing it.
    /// </summary>
    public static NavigationObject Current;

    public NavigationObject up;
    public NavigationObject down;
    public NavigationObject right;
    public NavigationObject left;

    public AudioClip soundNavigateEnter;

    [SerializeField]
    private bool confirmSelectionOnNavigate;

    public bool Active => Current == this;

    /// <summary>
    /// By default, items whose GameObject is inactive are passed over while following links.
    /// </summary>
    protected virtual bool CanNavigateTo => gameObject.activeSelf;

    protected virtual bool OnNavigateRight()
    {
        return false;
    }

    protected virtual bool OnNavigateLeft()
    {
        return false;
    }

    protected virtual void OnStopHorizontal()
    {
    }

    public void StopHorizontal()
    {
        OnStopHorizontal();
    }

    public bool Navigate(Vector2Int dir)
    {
        // The edge hooks run only when there is no neighbour that way. Returning true uses up the
        // press.
        if (dir.x > 0 && right == null && OnNavigateRight())
            return true;

        if (dir.x < 0 && left == null && OnNavigateLeft())
            return true;

        if (dir.x > 0 && right)
        {
            var checking = right;

            // Steps along the chain until an item can take focus. Example: right is inactive but
            // right.right is active, so right.right is selected. If the chain runs out, false is
            // returned and Current stays the same.
            do
            {
                if (!checking.CanNavigateTo)
                    checking = checking.right;

                if (checking == null)
                    return false;

            } while (!checking.CanNavigateTo);

            checking._Select();
        }

        if (dir.x < 0 && left)
        {
            var checking = left;

            do
            {
                if (!checking.CanNavigateTo)
                    checking = checking.left;

                if (checking == null)
                    return false;

            } while (!checking.CanNavigateTo);

            checking._Select();
        }

        if (dir.y > 0 && up)
        {
            var checking = up;

            do
            {
                if (!checking.CanNavigateTo)
                    checking = checking.up;

                if (checking == null)
                    return false;

            } while (!checking.CanNavigateTo);

            checking._Select();
        }

        if (dir.y < 0 && down)
        {
            var checking = down;

            do
            {
                if (!checking.CanNavigateTo)
                    checking = checking.down;

                if (checking == null)
                    return false;

            } while (!checking.CanNavigateTo);

            checking._Select();
        }

        // True when focus moved away from this item. If dir has both axes, each matching branch
        // runs from this item's own links and the last one wins.
        return Current != this;
    }

    protected virtual void OnTargeted()
    {
    }

    internal void Target()
    {
        OnTargeted();
    }

    /// <summary>
    /// By the time _Select runs, Current is already this, so this item gets OnNavigation(false)
    /// just before OnNavigation(true).
    /// </summary>
    public void SetCurrentNavigation(bool ignoreConfirmation = false)
    {
        if (Current)
            Current._Deselect();

        Current = this;
        Current._Select(ignoreConfirmation);
    }

    protected virtual void OnNavigation(bool entered)
    {
    }

    public virtual void ConfirmSelection()
    {
    }

    private void _Select(bool ignoreConfirmation = false)
    {
        if (Current)
            Current._Deselect();

        Current = this;

        OnNavigation(true);

        if (soundNavigateEnter)
            SoundPlayer.PlaySound(soundNavigateEnter, SoundPlayer.SoundChannelType.ui, 0.5f);

        // Moves made by Navigate always use the default false, so arrow moves confirm items that
        // have confirmSelectionOnNavigate set. Callers of SetCurrentNavigation can pass true to
        // focus an item without confirming it.
        if (!ignoreConfirmation && confirmSelectionOnNavigate)
            ConfirmSelection();
    }

    private void _Deselect()
    {
        OnNavigation(false);
    }
}
