/*
 * Runs a step-by-step augmented-reality session from JSON. StartExperienceFromJson parses the
 * document, or first asks the user to pick its open or closed variant, then builds an Experience
 * and walks its steps through moveToStep, which shows the UI group or overlay for each step type.
 * Step scripts report back through RecordValue and OnStepComplete. Vuforia status callbacks only
 * set flags, and Update turns those flags into OnTrackingFound and OnTrackingLost. The Android
 * activity found in Start carries readiness, exit, errors, flash support and localized strings.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class VuforiaManagerScript : MonoBehaviour, StepListener, Assets.Scripts.Utilities.IStringProvider, ITrackableEventHandler
{
    /// <summary>
    /// The object-target behaviour for the active data set. ActivateDataSet replaces it and moves
    /// the event-handler registration along with it, so only this behaviour reports to
    /// OnTrackableStateChanged.
    /// </summary>
    private SettableObjectTargetBehaviour mTrackableBehaviour;
    private string currentTrackableName;
    public Experience experience;
    private Step currentStep;
    /// <summary>
    /// -1 means no step has run yet, so the first moveToStep(0) counts as a forward move.
    /// </summary>
    private int currentStepIndex = -1;
    /// <summary>
    /// Chooses between the left and right trackable names of a recognize step. OnSwitchSidesClick
    /// flips it, and it is kept across steps.
    /// </summary>
    private bool isRecognizingLeftSide = true;
    /// <summary>
    /// Set by the Vuforia callback and cleared in OnTrackingFound or OnTrackingLost. It can stay
    /// set across frames while paused.
    /// </summary>
    private bool trackingFound = false;
    private bool trackingLost = false;
    private bool isPaused;
    private bool isFlashSupported;
    private bool isLightOn;
    /// <summary>
    /// Values recorded by step scripts. A dimension step resolves against them only when it is
    /// entered moving forward. Nothing in this class clears the dictionary, so values survive going
    /// back.
    /// </summary>
    private Dictionary<String, String> inputValues = new Dictionary<String, String>();

    // Static Gui fields
    public CanvasGroup warningGroup;
    public CanvasGroup inputValueGroup;
    public CanvasGroup listGroup;
    public CanvasGroup gridGroup;
    public CanvasGroup descriptionGroup;
    public CanvasGroup openOrClosedPromptGroup;
    public InputValueScript inputValueScript;
    public ListScript listScript;
    public GridScript gridScript;
    public DescriptionScript descriptionScript;
    public ToggleButtonScript sideButtonScript;
    public ToggleButtonScript pauseButtonScript;
    public ToggleButtonScript lightButtonScript;
    public OverlayBuilderScript overlayBuilder;

    /// <summary>
    /// Keys of the two variants inside a JSON document that holds both an open and a closed
    /// experience.
    /// </summary>
    private static readonly String OPEN_EXPERIENCE = "open";
    private static readonly String CLOSED_EXPERIENCE = "closed";
    /// <summary>
    /// The whole parsed document, kept while the open/closed choice matters. It is null for
    /// single-experience documents, which makes GoBack exit instead of reopening the prompt.
    /// </summary>
    private JSONNode hingeJson;
    private bool isShowingOpenOrClosedPrompt;

    /// <summary>
    /// Hosting Android activity. If the lookup fails, Start returns before any listener is wired,
    /// and every call made through it falls back in its catch block.
    /// </summary>
    AndroidJavaObject currentActivity;

    // Use this for initialization
    void Start()
    {
        try
        {
            // The using block disposes only the class wrapper. The activity reference is kept and
            // disposed in OnDestroy.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Unable to get activity: " + ex.Message + ex.StackTrace);
            return;
        }

        // The culture name comes from the activity's localized strings, so this step needs
        // currentActivity to be set first.
        Assets.Scripts.Utilities.AppCulture.Current = new System.Globalization.CultureInfo(GetString("ar_culture"));

        Button switchSidesButton = sideButtonScript.GetComponent<Button>();
        switchSidesButton.onClick.AddListener(OnSwitchSidesClick);

        Button pausePlayButton = pauseButtonScript.GetComponent<Button>();
        pausePlayButton.onClick.AddListener(OnPausePlayClick);

        // Any failure while asking the activity counts as no flash.
        isFlashSupported = Native_IsFlashSupported();
        if (isFlashSupported)
        {
            Button lightButton = lightButtonScript.GetComponent<Button>();
            lightButton.onClick.AddListener(OnLightClick);
        }
        else
        {
            // Without a flash the light button gets no listener, and the pause button takes over
            // its position.
            pauseButtonScript.transform.localPosition = lightButtonScript.transform.localPosition;
        }

        Button openButton = openOrClosedPromptGroup.transform.Find("OpenButton").GetComponent<Button>();
        Button closedButton = openOrClosedPromptGroup.transform.Find("ClosedButton").GetComponent<Button>();

        // Both buttons choose one variant of hingeJson. The choice only works while hingeJson is
        // set.
        openButton.onClick.AddListener(() => useExperience(OPEN_EXPERIENCE));
        closedButton.onClick.AddListener(() => useExperience(CLOSED_EXPERIENCE));

        Button backButton = GameObject.Find("Canvas/BackButton").GetComponent<Button>();
        backButton.onClick.AddListener(() => GoBack(true));

        GameObject tapToFocusButtonObject = GameObject.Find("Canvas/TapToFocusButton");
        // Returns whether continuous autofocus was accepted. If it was not, focusing falls back to
        // tap-triggered passes.
        bool focusModeSet = CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        if (focusModeSet)
        {
            // Hide button if continuous auto focus is supported.
            tapToFocusButtonObject.SetActive(false);
        } else
        {
            // Otherwise, set up tap-to-focus button.
            Button tapToFocusButton = tapToFocusButtonObject.GetComponent<Button>();
            tapToFocusButton.onClick.AddListener(OnFocusClick);
        }

        Button warningButton = warningGroup.transform.Find("Warning").GetComponent<Button>();
        warningButton.onClick.AddListener(OnWarningClick);

        // The tracker stays stopped until a recognize step starts it.
        StopRecognition();
        NotifyReady();
    }

    void OnDestroy()
    {
        if (currentActivity != null)
        {
            currentActivity.Dispose();
        }
    }

    /// <summary>
    /// Tracking events are handled here on the main loop instead of inside the Vuforia callback.
    /// The flags stay set while paused, so the handling runs again after resuming.
    /// </summary>
    void Update()
    {
        if (trackingFound)
        {
            OnTrackingFound();
        }

        if (trackingLost)
        {
            OnTrackingLost();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GoBack(true);
        }
    }

    /// <summary>
    /// At step 0, or before any step, going back either reopens the open/closed prompt for
    /// two-variant documents or exits to the activity. Otherwise it unpauses so the camera
    /// restarts, then shows an earlier step. For example, at index 3 with step 2 a recognize step,
    /// the back button goes to step 1. At index 1 with step 0 a recognize step, it exits instead.
    /// </summary>
    private void GoBack(bool wasBackButtonPressed)
    {
        if (currentStepIndex <= 0)
        {
            // hingeJson is null both for single-experience documents and when nothing has been
            // loaded.
            if (isShowingOpenOrClosedPrompt || hingeJson == null)
            {
                Exit();
            } else
            {
                // Stops tracking and clears hinge, animation and overlay before the prompt, so the
                // next chosen variant starts from an empty scene.
                StopRecognition();
                overlayBuilder.ClearOverlay();
                overlayBuilder.HideHinge();
                overlayBuilder.StopScrewdriverAnimation();
                isShowingOpenOrClosedPrompt = true;
                ShowGroup(openOrClosedPromptGroup);
            }
        } else
        {
            if (isPaused)
            {
                OnPausePlayClick();
            }

            if (wasBackButtonPressed && experience.steps[currentStepIndex - 1].GetType() == RecognizeStep.TYPE)
            {
                // Prevent user from going back to a Recognize step if he pressed the back button.
                if (currentStepIndex > 1)
                {
                    moveToStep(currentStepIndex - 2);
                } else
                {
                    Exit();
                }
            } else
            {
                moveToStep(currentStepIndex - 1);
            }
        }
    }

    private void OnFocusClick()
    {
        // Trigger autofocus runs a single focus pass per tap. It is wired only when continuous
        // autofocus was refused.
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
    }

    private void OnWarningClick()
    {
        HideGroup(warningGroup);
    }

    private void LoadEmptyScene()
    {
        Application.LoadLevel("Empty");
    }

    /// <summary>
    /// Clears tracking and every overlay left by a previous experience before parsing. A document
    /// with a closed key stops at the prompt, and useExperience builds the chosen variant. If
    /// parsing or building fails, the error goes to the activity, no data set is activated and no
    /// step is shown.
    /// </summary>
    private void StartExperienceFromJson(String json)
    {
        StopRecognition();
        overlayBuilder.ClearOverlay();
        overlayBuilder.HideHinge();
        overlayBuilder.StopScrewdriverAnimation();

        Debug.Log("Parsing Json...");

        try
        {
            JSONNode root = JSON.Parse(json);

			if (canHingeBeOpenOrClosed(root))
			{
                hingeJson = root;
                isShowingOpenOrClosedPrompt = true;
                currentStepIndex = -1;
                ShowGroup(openOrClosedPromptGroup);
                return;
			}
            
            // Clearing hingeJson here marks the document as single-experience for GoBack.
            hingeJson = null;
            isShowingOpenOrClosedPrompt = false;
            experience = new Experience(root, this);

            Debug.Log("Json parsed successfully");
        }
        catch (Exception ex)
        {
            Debug.Log("Json parse failed: " + ex.Message);
            NotifyError(ex);
            return;
        }

        ActivateDataSet();
        
        moveToStep(0);
    }

	private bool canHingeBeOpenOrClosed(JSONNode root) {
		// Only the closed key is tested. SimpleJSON's indexer yields a node that compares equal to
		// null when the key is absent.
		return root[CLOSED_EXPERIENCE] != null;
	}

    private void useExperience(String openOrClosed)
    {
        try
        {
            // A failed build returns before the prompt is hidden, so the user can still pick the
            // other variant.
            this.experience = new Experience(hingeJson[openOrClosed], this);
        }
        catch (Exception ex)
        {
            Debug.Log("Json experience parse failed: " + ex.Message);
            NotifyError(ex);
            return;
        }

        ActivateDataSet();
        isShowingOpenOrClosedPrompt = false;
        HideGroup(openOrClosedPromptGroup);

        moveToStep(0);
    }

    /// <summary>
    /// Looks up the child named "Target:" plus the data set name and moves the handler registration
    /// onto it. It then loads and activates the data set of that same name. Load and activation
    /// results are only logged, so a failure shows up later as StartRecognition finding no
    /// trackable. Both callers reach this method on paths where the tracker was stopped before the
    /// prompt or parse.
    /// </summary>
    private void ActivateDataSet()
    {
        if (null != mTrackableBehaviour)
        {
            mTrackableBehaviour.UnregisterTrackableEventHandler(this);
        }
        
        Transform target = transform.Find("Target:" + experience.vuforiaDataSetName);
        mTrackableBehaviour = target == null ? null : target.GetComponent<SettableObjectTargetBehaviour>();

        if (mTrackableBehaviour != null)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
        else
        {
            Debug.Log("There was no associated ObjectTargetBehaviour for data set " + experience.vuforiaDataSetName + "!");
            return;
        }

        // Get the tracker
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        Debug.Log(objectTracker.IsActive ? "TRACKER IS ACTIVE! DO NO ATTEMPT TO ACTIVATE DATA SET WHILE TRACKER IS ACTIVE!" : "Tracker is inactive. You may activate data sets.");

        // Create the data set
        DataSet dataSet = objectTracker.CreateDataSet();
        bool goodLoad = dataSet.Load(experience.vuforiaDataSetName);
        Debug.Log(goodLoad ? "Data set '" + experience.vuforiaDataSetName + "' loaded successfully" : "Failed to load data set '" + experience.vuforiaDataSetName + "'");

        goodLoad = objectTracker.ActivateDataSet(dataSet);
        Debug.Log(goodLoad ? "Data set '" + experience.vuforiaDataSetName + "' activated successfully" : "Failed to activate data set '" + experience.vuforiaDataSetName + "'");
    }

    /// <summary>
    /// Stops the tracker and points the shared behaviour at the named object target. It copies the
    /// target's size into length, width and height and uses x as the overlay scale, then restarts
    /// the tracker. If no target has that name, the behaviour keeps its previous trackable, but the
    /// tracker still restarts.
    /// </summary>
    private void StartRecognition(String trackableName)
    {
        if (null == mTrackableBehaviour)
        {
            Debug.Log("Can't start recognition because there was no associated ObjectTargetBehaviour for data set " + experience.vuforiaDataSetName + "!");
            return;
        }

        // Get the tracker
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        // Stop the tracker
        if (objectTracker.IsActive)
        {
            objectTracker.Stop();
        }

        // Links the recognition logic to the actual trackable that triggers updates
        ObjectTarget trackable = GetTrackableByName(objectTracker, trackableName);
        if (trackable != null)
        {
            Vector3 trackableSize = trackable.GetSize();
            mTrackableBehaviour.SetTrackable(trackable);
            // Size axes map in order: x to length, y to width, z to height.
            mTrackableBehaviour.SetLength(trackableSize.x);
            mTrackableBehaviour.SetWidth(trackableSize.y);
            mTrackableBehaviour.SetHeight(trackableSize.z);
            overlayBuilder.SetScale(trackableSize.x);
            Debug.Log("Set trackable to " + trackableName + ", (" + trackableSize.x + "," + trackableSize.y + "," + trackableSize.z + ")");
        }

        currentTrackableName = trackableName;
        Debug.Log("Starting recognition...");

        // Starts the tracker
        objectTracker.Start();
    }

    /// <summary>
    /// Does nothing when there is no tracker or it is already stopped, so repeated calls are
    /// harmless.
    /// </summary>
    private void StopRecognition()
    {
        // Get the tracker
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        // Stop the tracker
        if (objectTracker != null && objectTracker.IsActive)
        {
            Debug.Log("Stopping recognition...");
            objectTracker.Stop();
        }
    }

    /// <summary>
    /// Searches every data set the tracker holds and returns the first object target whose name
    /// matches exactly. Trackables of other kinds with the same name are skipped, and null means
    /// none matched.
    /// </summary>
    private ObjectTarget GetTrackableByName(ObjectTracker tracker, string name)
    {
        IEnumerable<DataSet> dataSets = tracker.GetDataSets();
        foreach (DataSet dataSet in dataSets)
        {
            IEnumerable<Trackable> trackables = dataSet.GetTrackables();
            foreach (Trackable trackable in trackables)
            {
                if (name == trackable.Name)
                {
                    if (trackable is ObjectTarget)
                    {
                        return trackable as ObjectTarget;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The direction is judged against the old index before it is overwritten. Cleanup of the step
    /// being left happens only on backward moves. Forward moves rely on the next step's Show
    /// method, for example ShowMontiert hiding the hinge. Moving to the same index counts as
    /// neither direction. stepIndex must lie within experience.steps. A step of any other type
    /// updates the index but shows nothing.
    /// </summary>
    private void moveToStep(int stepIndex)
    {
        bool isStepForward = stepIndex > currentStepIndex;
        bool isStepBackward = stepIndex < currentStepIndex;

        // Perform cleanup for previous step.
        if (currentStep != null && isStepBackward)
        {
            if (RecognizeStep.TYPE == currentStep.GetType())
            {
                overlayBuilder.HideHinge();
            } else if (MontiertStep.TYPE == currentStep.GetType())
            {
                overlayBuilder.StopScrewdriverAnimation();
            } else if (DimensionOverlayStep.TYPE == currentStep.GetType())
            {
                overlayBuilder.ClearOverlay();
            }
        }

        currentStepIndex = stepIndex;
        currentStep = experience.steps[currentStepIndex];
        if (InputValueStep.TYPE == currentStep.GetType())
        {
            ShowInputValue((InputValueStep)currentStep);
        }
        else if (ListStep.TYPE == currentStep.GetType())
        {
            ShowList((ListStep)currentStep);
        }
        else if (GridStep.TYPE == currentStep.GetType())
        {
            ShowGrid((GridStep)currentStep);
        }
        else if (RecognizeStep.TYPE == currentStep.GetType())
        {
            ShowRecognition((RecognizeStep)currentStep);
        }
        else if (MontiertStep.TYPE == currentStep.GetType())
        {
            ShowMontiert((MontiertStep)currentStep);
        }
        else if (DimensionOverlayStep.TYPE == currentStep.GetType())
        {
            DimensionOverlayStep dimensionStep = (DimensionOverlayStep)currentStep;
            if (isStepForward)
            {
                // Values resolve only on forward entry. After a side switch or tracking loss, the
                // flow goes back one step. When that step is a recognize step, finding the part
                // comes forward again and resolves the values afresh.
                dimensionStep.resolveInputValues(inputValues);
            }
            ShowDimensionOverlay(dimensionStep);
        }
    }

    /// <summary>
    /// Each Show method makes exactly one content group visible. Form-like steps also hide the
    /// side, pause and light buttons. The step script receives this object as its listener.
    /// </summary>
    private void ShowInputValue(InputValueStep step)
    {
        ShowGroup(inputValueGroup);
        HideGroup(listGroup);
        HideGroup(gridGroup);
        HideGroup(descriptionGroup);
        sideButtonScript.Hide();
        pauseButtonScript.Hide();
        lightButtonScript.Hide();
        inputValueScript.RunStep(step, this);
    }

    private void ShowList(ListStep step)
    {
        HideGroup(inputValueGroup);
        ShowGroup(listGroup);
        HideGroup(gridGroup);
        HideGroup(descriptionGroup);
        sideButtonScript.Hide();
        pauseButtonScript.Hide();
        lightButtonScript.Hide();
        listScript.RunStep(step, this);
    }

    private void ShowGrid(GridStep step)
    {
        HideGroup(inputValueGroup);
        HideGroup(listGroup);
        ShowGroup(gridGroup);
        HideGroup(descriptionGroup);
        sideButtonScript.Hide();
        pauseButtonScript.Hide();
        lightButtonScript.Hide();
        gridScript.RunStep(step, this);
    }

    /// <summary>
    /// Recognition hides the pause button. The hinge angle and side are set before the hinge is
    /// drawn, and tracking starts on the left or right trackable depending on
    /// isRecognizingLeftSide.
    /// </summary>
    private void ShowRecognition(RecognizeStep step)
    {
        HideGroup(inputValueGroup);
        HideGroup(listGroup);
        HideGroup(gridGroup);
        ShowGroup(descriptionGroup);
        sideButtonScript.Show();
        pauseButtonScript.Hide();

        if (isFlashSupported)
        {
            lightButtonScript.Show();
        }
        else
        {
            lightButtonScript.Hide();
        }

        descriptionScript.SetDescription(step.description);
        bool hasNextStepMontiert = IsNextStep(MontiertStep.TYPE);  // cant draw static hinge when montiert drawings should be drawn
        overlayBuilder.SetHingeAngle(step.angle);
        overlayBuilder.SetHingeSideLeft(isRecognizingLeftSide);
        StartRecognition(isRecognizingLeftSide ? step.trackableNameLeft : step.trackableNameRight);
        overlayBuilder.DrawHinge(step.model);
    }

    /// <summary>
    /// Returns false on the last step. For example, with 4 steps at index 3 there is no following
    /// step to inspect.
    /// </summary>
    private bool IsNextStep(String type)
    {
        if (currentStepIndex < experience.steps.Count - 1)
        {
            return experience.steps[currentStepIndex + 1].GetType() == type;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Replaces the static hinge with the screwing animation, placed relative to this object's
    /// transform. Pause is offered because OnPausePlayClick can pause this animation.
    /// </summary>
    private void ShowMontiert(MontiertStep step)
    {
        HideGroup(inputValueGroup);
        HideGroup(listGroup);
        HideGroup(gridGroup);
        ShowGroup(descriptionGroup);
        sideButtonScript.Show();
        pauseButtonScript.Show();

        if (isFlashSupported)
        {
            lightButtonScript.Show();
        }
        else
        {
            lightButtonScript.Hide();
        }

        descriptionScript.SetDescription(step.description);
        overlayBuilder.HideHinge();
        overlayBuilder.RunScrewdriverAnimation(step, transform);
    }

    /// <summary>
    /// Shows the dimension overlay built for this step, placed relative to this object's transform,
    /// in place of the hinge.
    /// </summary>
    private void ShowDimensionOverlay(DimensionOverlayStep step)
    {
        HideGroup(inputValueGroup);
        HideGroup(listGroup);
        HideGroup(gridGroup);
        ShowGroup(descriptionGroup);
        sideButtonScript.Show();
        pauseButtonScript.Show();

        if (isFlashSupported)
        {
            lightButtonScript.Show();
        }
        else
        {
            lightButtonScript.Hide();
        }

        descriptionScript.SetDescription(step.description);
        overlayBuilder.HideHinge();
        overlayBuilder.CreateOverlay(step, transform);
    }

    /// <summary>
    /// Setting alpha to 0 alone would leave the group clickable. Turning off interactable and
    /// blocksRaycasts also stops it from catching taps meant for controls beneath it.
    /// </summary>
    private void HideGroup(CanvasGroup group)
    {
        group.alpha = 0;
        group.interactable = false;
        group.blocksRaycasts = false;
    }

    private void ShowGroup(CanvasGroup group)
    {
        group.alpha = 1;
        group.interactable = true;
        group.blocksRaycasts = true;
    }

    /// <summary>
    /// A null key or value is ignored, and a repeated key overwrites the earlier value.
    /// </summary>
    public void RecordValue(string key, string value)
    {
        if (key != null && value != null)
        {
            inputValues[key] = value;
        }
    }

    /// <summary>
    /// Advances exactly one step and is not bounds-checked here.
    /// </summary>
    public void OnStepComplete()
    {
        moveToStep(currentStepIndex + 1);
    }

    /// <summary>
    /// Unpauses first so the camera is running. The toggle shows as on for the right side. Overlay
    /// and screwing steps are cleared and moved back one step, so they can be drawn again for the
    /// new side. A recognize step just restarts tracking on the other trackable. currentStep must
    /// be set.
    /// </summary>
    public void OnSwitchSidesClick()
    {
        if (isPaused)
        {
            OnPausePlayClick();
        }

        isRecognizingLeftSide = !isRecognizingLeftSide;
        sideButtonScript.SetToggled(!isRecognizingLeftSide);
        overlayBuilder.SetHingeSideLeft(isRecognizingLeftSide);

        if (currentStep.GetType() == DimensionOverlayStep.TYPE)
        {
            overlayBuilder.ClearOverlay();
            moveToStep(currentStepIndex - 1);  // Redraw dimensions
        }
        else if (currentStep.GetType() == MontiertStep.TYPE)
        {
            overlayBuilder.StopScrewdriverAnimation();
            moveToStep(currentStepIndex - 1);  // Redraw montiert images
        }
        else if (currentStep.GetType() == RecognizeStep.TYPE)
        {
            StartRecognition(isRecognizingLeftSide ? ((RecognizeStep)currentStep).trackableNameLeft : ((RecognizeStep)currentStep).trackableNameRight);
        }
    }

    /// <summary>
    /// Pausing stops the camera and disables the trackable behaviour; playing restarts both.
    /// mTrackableBehaviour and currentStep must be set. Tracking events that arrive during the
    /// pause are settled in OnTrackableStateChanged.
    /// </summary>
    public void OnPausePlayClick()
    {
        isPaused = !isPaused;
        pauseButtonScript.SetToggled(isPaused);

        if (isPaused)
        {
            CameraDevice.Instance.Stop();
            mTrackableBehaviour.enabled = false;

            if (currentStep.GetType() == MontiertStep.TYPE)
            {
                overlayBuilder.PauseScrewdriverAnimation();
            }
        }
        else
        {
            CameraDevice.Instance.Start();
            mTrackableBehaviour.enabled = true;

            if (currentStep.GetType() == MontiertStep.TYPE)
            {
                overlayBuilder.ResumeScrewdriverAnimation();
            }
        }
    }

    public void OnLightClick()
    {
        isLightOn = !isLightOn;
        lightButtonScript.SetToggled(isLightOn);
        CameraDevice.Instance.SetFlashTorchMode(isLightOn);
    }

    /// <summary>
    /// DETECTED, TRACKED and EXTENDED_TRACKED count as found, and any other status counts as lost.
    /// When not paused, both flags can be set at once, and Update then handles found before lost.
    /// While paused, each event clears the opposite flag, so only the newest state is acted on. For
    /// example, found then lost leaves just trackingLost.
    /// </summary>
    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            trackingFound = true;
            if (isPaused)  // clear flag if track is grabbed while paused
            {
                trackingLost = false;
            }
        }
        else
        {
            trackingLost = true;
            if (isPaused)  // clear flag if track is lost while paused
            {
                trackingFound = false;
            }
        }
    }

    /// <summary>
    /// Returns early without clearing the flag while paused, so the event is retried every frame
    /// until play resumes. Renderers and colliders on inactive children are enabled too. A
    /// recognize step advances as soon as the part is found.
    /// </summary>
    private void OnTrackingFound()
    {
        if (isPaused)
        {
            return;
        }

        trackingFound = false;

        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");

        // Enable rendering:
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);

        foreach (Renderer component in rendererComponents)
        {
            component.enabled = true;
        }
        foreach (Collider component in colliderComponents)
        {
            component.enabled = true;
        }

        // Should the recognition step automatically be completed when the marker is recognized, or
        // should the user explicitly mark it as completed?
        if (currentStep != null && currentStep.GetType() == RecognizeStep.TYPE)
        {
            moveToStep(currentStepIndex + 1);
        }
    }

    /// <summary>
    /// Mirrors OnTrackingFound. It hides every renderer and collider under this object, including
    /// those on inactive children.
    /// </summary>
    private void OnTrackingLost()
    {
        if (isPaused)
        {
            return;
        }

        trackingLost = false;

        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");

        // Disable rendering:
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);

        foreach (Renderer component in rendererComponents)
        {
            component.enabled = false;
        }
        foreach (Collider component in colliderComponents)
        {
            component.enabled = false;
        }

        // A dimension or screwing step is cleared and steps back one. When the step before it is a
        // recognize step, tracking restarts and finding the part again moves forward.
        if (currentStep != null)
        {
            if (currentStep.GetType() == DimensionOverlayStep.TYPE)
            {
                overlayBuilder.ClearOverlay();
                moveToStep(currentStepIndex - 1);
            }
            else if (currentStep.GetType() == MontiertStep.TYPE)
            {
                overlayBuilder.StopScrewdriverAnimation();
                moveToStep(currentStepIndex - 1);
            }
        }
    }

    // Communication methods to Android Activity

    private void NotifyReady()
    {
        NotifyActivity("onMainSceneReady");
    }

    private void Exit()
    {
        NotifyActivity("closeUnity");
    }

    private void NotifyError(Exception ex)
    {
        NotifyActivity("onError", ex.Message);
    }

    /// <summary>
    /// Passes the arguments as a Java string array. Any exception, including one from a null
    /// activity or a missing host method, is logged and swallowed.
    /// </summary>
    private void NotifyActivity(String method, params String[] args)
    {
        Debug.Log("Calling method " + method + "...");

        try
        {
            currentActivity.Call(method, args);
        }
        catch (Exception ex)
        {
            Debug.Log("Unable to call method " + method + " on activity: " + ex.Message + ex.StackTrace);
        }
    }

    private bool Native_IsFlashSupported()
    {
        try
        {
            return currentActivity.Call<bool>("isFlashSupported");
        }
        catch (Exception)
        {
            return false;
        }
    }

    public String GetString(String key)
    {
        if (String.IsNullOrEmpty(key))
        {
            return String.Empty;
        }

        if (key[0] == '@')
        {
            key = key.Substring(1);
        }

        try
        {
            return currentActivity.Call<String>("getLocalizedString", key);
        }
        catch (Exception)
        {
            return String.Empty;
        }
    }

    public void LocalizeString(ref String str)
    {
        if (!String.IsNullOrEmpty(str) && str[0] == '@')
        {
            str = GetString(str);
        }
    }
}
