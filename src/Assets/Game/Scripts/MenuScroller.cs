/*
 * Turns mouse wheel input into an integer value from 0 to the page count given to Setup. It moves
 * a knob down its parent's height in proportion and invokes the listeners on each change. Until
 * Setup passes a positive count, Update does nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuScroller : MonoBehaviour
{
	[SerializeField]
	int sensitivity = 1;
	[SerializeField]
	RectTransform knob;

	int currentValue;
	UnityEvent onValueChanged = new UnityEvent();
	int maxValue;
	RectTransform knobBounds;

	public int Value { get => currentValue; }

	private void Awake()
	{
		knobBounds = knob.parent.GetComponent<RectTransform>();
	}

	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (maxValue == 0) return;

		float mouseScroll = Input.mouseScrollDelta.y;
		int targetValue = currentValue;

		// Scrolling down (negative wheel delta) raises the value.
		if (mouseScroll < 0)
		{
			targetValue += sensitivity;
		}
		else if (mouseScroll > 0)
		{
			targetValue -= sensitivity;
		}

		targetValue = Mathf.Clamp(targetValue, 0, maxValue);
		if (targetValue != currentValue)
		{
			currentValue = targetValue;
			// Example: maxValue 4, value 1 and parent height 200 put the knob 50 units down.
			float p = (float)currentValue / (float)maxValue;
			float knobPos = knobBounds.sizeDelta.y * p;

			knob.anchoredPosition = Vector3.down * knobPos;
			onValueChanged.Invoke();
		}
	}

	/// <summary>
	/// Each call adds another listener; a negative page count becomes 0, which disables scrolling.
	/// </summary>
	public void Setup(int pages, UnityAction OnValueChanged)
	{
		onValueChanged.AddListener(OnValueChanged);
		maxValue = Mathf.Max(pages, 0);
	}
}
