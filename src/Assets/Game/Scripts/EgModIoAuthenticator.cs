using ModIO;
using ModIOBrowser.Implementation;
using UnityEngine;

// Hidden mod.io login panel (Shift+B in the main menu), for when the automatic GOG login to mod.io did not happen.
public class EgModIoAuthenticator : MonoBehaviour
{
	public static bool Shown { get; private set; }

	private static EgModIoAuthenticator instance;

	public static void Show()
	{
		if (instance == null)
			instance = new GameObject("[ mod.io Authenticator ]").AddComponent<EgModIoAuthenticator>();

		if (!ModIOUnity.IsInitialized())
			ModIOUnity.InitializeForUser("User");

		Shown = true;
		AuthenticationPanels.Instance.Open();
	}

	void Update()
	{
		if (!Shown)
			return;

		if (Input.GetKeyDown(KeyCode.Escape))
			AuthenticationPanels.Instance.Close();

		if (!AuthenticationPanels.Instance.IsOpen)
			Hide();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			Shown = false;
		}
	}

	private void Hide()
	{
		Shown = false;
		ModIOUnity.IsAuthenticated(result => Debug.Log("[mod.io] " + (result.Succeeded() ? "Authenticated" : "Not authenticated: " + result.message)));
	}
}
