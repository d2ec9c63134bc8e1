/*
 * Shows and hides active-effect indicators: Awake deactivates every serialized entry, and
 * ShowEffect and UpdateTime act on all entries of the matching type, toggling them or writing an
 * integer to their label.
 */
using UnityEngine;
using TMPro;

public class HudActiveEffects : MonoBehaviour
{
	[System.Serializable]
	public	class	EffectDefine
	{
		public	Transform	transform;
		public	TextMeshProUGUI	label;
		public	EffectType	type;
	}

	[SerializeField]
	EffectDefine[] effectDefines;

	void	Awake()
	{
		foreach(EffectDefine ed in effectDefines)
		{
			ed.transform.gameObject.SetActive(false);
		}
	}

	public	void	ShowEffect(EffectType type, bool show)
	{
		foreach(EffectDefine ed in effectDefines)
		{
			if(ed.type == type)
				ed.transform.gameObject.SetActive(show);
		}
	}

	public	void	UpdateTime(EffectType type, int value)
	{
		foreach(EffectDefine ed in effectDefines)
		{
			if(ed.type == type)
				ed.label.text = value.ToString();
		}
	}
}
