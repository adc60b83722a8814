/*
 * Collects a numeric answer for an InputValueStep through a text field, checks it against the
 * step's minimum and maximum and hands it to a StepListener. Start caches the child widgets and
 * routes both end-of-edit and the continue button into the same validation path. Update plays the
 * Up or Normal animation when focus changes. RunStep fills the prompt, diagram, units and continue
 * label and hides the error text. An accepted value is recorded in invariant culture, and the
 * listener is cleared before OnStepComplete so later edits cannot complete the step again.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputValueScript : MonoBehaviour {

	private Text prompt;
	private Image diagram;
	private InputField inputText;
	private Animator inputTextAnimator;
	private Text unitsText;
	private Text errorText;
	private InputValueStep step;
	private StepListener listener;
	/// <summary>
	/// Remembers which animation was last played so Update calls Play only on a focus change, not
	/// every frame.
	/// </summary>
	private bool isInputFieldUp;
	// Use this for initialization
	void Start () {
		prompt = transform.Find ("InputField/Prompt").GetComponent<Text>();
		diagram = transform.Find ("InputField/Diagram").GetComponent<Image>();
		inputText = transform.Find ("InputField").GetComponent<InputField>();
		inputTextAnimator = inputText.GetComponent<Animator> ();
		unitsText = transform.Find ("InputField/UnitsText").GetComponent<Text>();
		errorText = transform.Find ("InputField/ErrorText").GetComponent<Text>();
		inputText.onEndEdit.AddListener (OnDoneTyping);
		Button continueButton = transform.Find ("InputField/ContinueButton").GetComponent<Button>();
		continueButton.onClick.AddListener (OnContinueClick);
	}
	
	// Update is called once per frame
	void Update () {
		if (inputText.isFocused && !isInputFieldUp) {
			isInputFieldUp = true;
			inputTextAnimator.Play("Up");
		} else if (!inputText.isFocused && isInputFieldUp) {
			isInputFieldUp = false;
			inputTextAnimator.Play("Normal");
		}
	}

	public void RunStep(InputValueStep step, StepListener listener) {
		if (step == null || listener == null) {
			return;
		}
		this.step = step;
		this.listener = listener;

		prompt.text = step.prompt;
		diagram.sprite = (Sprite)Resources.Load(step.imageSource, typeof(Sprite));
		unitsText.text = step.unitString;
		errorText.enabled = false;
		Text continueText = transform.Find ("InputField/ContinueButton/Text").GetComponent<Text> ();
		continueText.text = step.continueString;
	}

	public void OnDoneTyping(string text) {
		// Edits ended by cancelling are ignored, so only confirmed text gets validated.
		if (inputText.wasCanceled) {
			return;
		}
		TryInput (text);
	}

	private void TryInput(string text) {
		if (step == null || listener == null) {
			return;
		}
		double d;
		if (!double.TryParse (text, out d)) {
			// Text that does not parse returns silently, leaving the error label as it was.
			return;
		} else if (d < step.minValue) {
			// Out-of-range values only show an error; step and listener stay set so the user can
			// try again.
			ShowMinValueError ();
		} else if (d > step.maxValue) {
			ShowMaxValueError ();
		} else {
			listener.RecordValue (step.valueId, d.ToString (System.Globalization.CultureInfo.InvariantCulture));
			StepListener completedListener = listener;
			listener = null; // Prevent multiple calls, before the next step may hand in its own listener
			completedListener.OnStepComplete ();
		}
	}

	public void OnContinueClick() {
		TryInput (inputText.text);
	}

	private void ShowMinValueError() {
		errorText.enabled = true;
		errorText.text = "min. " + step.minValue + step.unitString;
	}

	private void ShowMaxValueError() {
		errorText.enabled = true;
		errorText.text = "max. " + step.maxValue + step.unitString;
	}

}
