/*
 * Relays weapon switch, switch end and shown calls to UnityEvents set in the inspector, so other
 * objects can react; OnWeaponHide does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class WeaponSwitchAssist : MonoBehaviour
{
    [SerializeField] UnityEvent onWeaponSwitch;
    [SerializeField] UnityEvent onWeaponSwitchEnd;
    [SerializeField] UnityEvent onWeaponShown;

    public void OnWeaponSwitch()    => onWeaponSwitch.Invoke();
    public void OnWeaponSwitchEnd() => onWeaponSwitchEnd.Invoke();
    public void OnWeaponShown()     => onWeaponShown.Invoke();
    public void OnWeaponHide()
    {
    }
}
