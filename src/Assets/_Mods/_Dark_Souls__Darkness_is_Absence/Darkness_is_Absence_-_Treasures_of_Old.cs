/*
 * Makes an interactable searchable. Start spawns the searchable effect unless an attached
 * Container is already empty, and places it at a Destructable's drop point when there is one. Use
 * fires OnUsed once and afterwards returns false. SetUsed marks it used without firing the event
 * and hides the effect.
 */
using UnityEngine;
using UnityEngine.Events;

public class Searchable : Interactable
{
    [SerializeField] UnityEvent OnUsed;
	bool used;
	GameObject particles;
	[SerializeField] bool useFx = true;

	internal override bool CanShowActionLabel()
	{
		return enabled && !used;
	}

	void Start()
	{
		if (!used && useFx)
		{
			Container container = GetComponent<Container>();
			if (container && container.Empty)
			{
				return;
			}
			particles = Instantiate(Game.Defines.searchableFx, transform);
			particles.transform.localPosition = Vector3.zero;
			Destructable destructable = GetComponent<Destructable>();
			if (destructable)
			{
				particles.transform.position = destructable.DropLocationPos;
			}
		}
	}

	public void SetUsed()
	{
		used = true;
		enabled = false;
		if(particles)
		particles.gameObject.SetActive(value: false);
	}

	public override bool Use()
	{
		if (!enabled)
		{
			return false;
		}
        OnUsed.Invoke();
		used = true;
		enabled = false;
		return true;
	}

    internal void RegisterOnUseAction(UnityAction action)
    {
        OnUsed.AddListener(action);
    }
}
