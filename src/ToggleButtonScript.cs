/*
 * Shows or hides a button and drives its animator's "Toggled" flag.
 */
using UnityEngine;

public class ToggleButtonScript : MonoBehaviour
{
	private Animator animatorComponent;

	// Use this for initialization
	private void Start () {
		animatorComponent = GetComponent<Animator>();
	}

	public void Show()
	{
		this.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	public void SetToggled(bool isToggled)
	{
		// This relies on Start having cached the Animator first.
		animatorComponent.SetBool("Toggled", isToggled);
	}
}
