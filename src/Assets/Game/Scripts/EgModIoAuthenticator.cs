using UnityEngine;

public class EgModIoAuthenticator : MonoBehaviour
{
	public static bool Shown;

	public static void Show() { Shown = true; }
}
