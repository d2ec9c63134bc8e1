using UnityEngine;
using System.Collections;

public class SplashScreen : MonoBehaviour
{
	[SerializeField] Animator splashAnimator;
	[SerializeField] AudioClip soundClipHit;
	[SerializeField] AudioClip soundClipApogee;
	[SerializeField] AudioClip soundClipEmber;
	// Start is called before the first frame update
	void Start()
	{
		StartCoroutine(Delay());
	}

	IEnumerator Delay()
	{
		yield return new WaitForSeconds(1);
		splashAnimator.Play("show");
		SoundPlayer.PlaySound(soundClipEmber);
	}

	public void OnHit()
	{
		SoundPlayer.PlaySound(soundClipHit, Random.Range(0.9f, 1.1f));
	}

	public void OnApogee()
	{
		SoundPlayer.PlaySound(soundClipApogee, 1, 1, SoundPlayer.SoundChannelType.general);
		StartCoroutine(End());
	}

	// Update is called once per frame
	void Update()
	{
#if UNITY_EDITOR || UNITY_STANDALONE
		if (Input.anyKeyDown)
		{
			SoundPlayer.PlaySound(soundClipApogee, 1, 1, SoundPlayer.SoundChannelType.general);
			GameStateManager.LoadGameState(GameState.Type.mainMenu);
		}
#endif
	}

	IEnumerator End()
	{
		yield return new WaitForSeconds(1.5f);
		GameStateManager.LoadGameState(GameState.Type.mainMenu);
	}
}
