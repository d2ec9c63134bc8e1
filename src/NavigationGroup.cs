/*
 * Routes menu input to one active group of navigable items. The static Input_* handlers and OnMove
 * pass directions on to whichever group sits in the static Active slot, and that group moves
 * NavigationObject.Current. They also tell the owning MenuSection about left, right, confirm and
 * back presses. A group makes itself Active when it is enabled and remembers the group it
 * replaced. When it is disabled it hands Active back to that group, which keeps its old selection.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class NavigationGroup : MonoBehaviour
{
    [SerializeField]
    private NavigationObject firstSelected;

    [SerializeField]
    private bool alwaysSelectFirst = true;

    /// <summary>
    /// Set only by SetActive and SelectFirstOne. The navigation methods move
    /// NavigationObject.Current, not this field, so here it works as a check that the group has
    /// something selected.
    /// </summary>
    private NavigationObject selection = null;

    /// <summary>
    /// Only the group in this slot gets input, because every static handler sends its call through
    /// it.
    /// </summary>
    private static NavigationGroup Active;

    [SerializeField]
    private MenuSection sectionOwner;

    private bool wasEnabledAlready = false;

    private NavigationGroup previousGroup = null;

    public void SetFirstSelected(NavigationObject first)
    {
        firstSelected = first;
    }

    public static void Input_OnUp()
    {
        if (Active)
            Active.NavigateVertical(1);
    }

    public static void Input_OnDown()
    {
        if (Active)
            Active.NavigateVertical(-1);
    }

    /// <summary>
    /// Navigation runs first and the section owner is told afterwards, so the owner sees the press
    /// even when no neighbour was reached.
    /// </summary>
    public static void Input_OnLeft()
    {
        if (Active)
            Active.NavigateHorzontal(-1);

        if (Active && Active.sectionOwner)
            Active.sectionOwner.OnLeftButton();
    }

    public static void Input_OnRight()
    {
        if (Active)
            Active.NavigateHorzontal(1);

        if (Active && Active.sectionOwner)
            Active.sectionOwner.OnRightButton();
    }

    public static void Input_OnLeftCancel()
    {
        if (Active)
            Active.StopHorizontalNavigation();
    }

    public static void Input_OnRightCancel()
    {
        if (Active)
            Active.StopHorizontalNavigation();
    }

    public static void Input_OnConfirm()
    {
        // Confirming needs both a focused object and a selection in the active group. The section
        // owner is told even when neither exists.
        if (Active && NavigationObject.Current && Active.selection != null)
            NavigationObject.Current.ConfirmSelection();
        
        if (Active && Active.sectionOwner)
            Active.sectionOwner.OnConfirm();
    }

    public static void Input_OnOnCancel()
    {
        if (Active && Active.sectionOwner && Active.selection != null)
            Active.sectionOwner.OnBackButton();
    }

    void Update()
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (Active != this)
            return;
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        if (!gameObject.activeSelf)
            return;
        
        // Only the performed phase counts, so each stick push or key press moves one step.
        if (selection == null || !context.performed)
            return;

        var moveValue = context.ReadValue<Vector2>();

        // Each axis is rounded on its own. A value of (0.7, -0.3) becomes x=1, y=0, which is one
        // step right. A diagonal (0.7, 0.7) steps right and then up.
        NavigateHorzontal(Mathf.RoundToInt(moveValue.x));
        NavigateVertical(Mathf.RoundToInt(moveValue.y));
    }

    private void NavigateVertical(int value)
    {
        if (!gameObject.activeSelf)
            return;

        if (selection == null)
            return;

        if (value == 0)
            return;

        NavigationObject.Current.Navigate(Vector2Int.up * value);
    }

    private void StopHorizontalNavigation()
    {
        NavigationObject.Current.StopHorizontal();
    }

    private void NavigateHorzontal(int value)
    {
        if (!gameObject.activeSelf)
            return;

        if (selection == null)
            return;

        if (value == 0)
            return;

        NavigationObject.Current.Navigate(Vector2Int.right * value);
    }

    private void OnEnable()
    {
        // On the first enable selection is normally still null, so firstSelected is chosen. On
        // later enables the earlier selection is kept unless it is null, so alwaysSelectFirst only
        // matters the first time.
        SetActive(selection == null || (alwaysSelectFirst && !wasEnabledAlready));
        wasEnabledAlready = true;
    }

    private void OnDisable()
    {
        // Passing false makes the previous group resume its own selection instead of jumping back
        // to firstSelected.
        if (previousGroup != null && previousGroup.gameObject.activeSelf)
            previousGroup.SetActive(false);
    }

    internal void SetActive(bool selectFirst = true)
    {
        // Activating the group that is already active does nothing, even when selectFirst is true.
        if (Active == this)
            return;

        if (Active)
            previousGroup = Active;
        
        Active = this;

        if (selectFirst)
            selection = firstSelected;

        // Only one step of fallback is taken: the down neighbour is used without checking it.
        if (selection != null && !selection.gameObject.activeSelf)
            selection = selection.down;

        if (selection)
            selection.SetCurrentNavigation();
    }

    /// <summary>
    /// Unlike SetActive, this does not change Active or check whether the item is active.
    /// </summary>
    public void SelectFirstOne()
    {
        selection = firstSelected;

        if (selection)
            selection.SetCurrentNavigation();
    }
}
