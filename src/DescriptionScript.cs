/*
 * Caches the child Text named Description in Start and lets callers replace its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionScript : MonoBehaviour {
	private Text description;
	// Use this for initialization
	void Start () {
		description = transform.Find ("Description").GetComponent<Text> ();
	}

	public void SetDescription(string text) {
		description.text = text;
	}
}
