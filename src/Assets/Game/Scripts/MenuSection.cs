/*
 * Base for menu sections: each input hook does nothing unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSection : MonoBehaviour
{
	public virtual void OnBackButton() { }
	public virtual void OnLeftButton() { }
	public virtual void OnRightButton() { }
	public virtual void OnConfirm() { }
}
