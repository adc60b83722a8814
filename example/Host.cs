/*
 * Stands in for the Unity player around the scripts: it builds the "Main" and "Empty" scenes in
 * code as blank placeholders with the objects and inspector fields that the scripts use, runs the
 * player loop (Start once on each active, enabled script, then Update each frame), delivers the
 * activity's messages, plays the user and the camera, and prints the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Holds the state that lasts across frames: which scripts have already had Start, the messages
/// waiting for delivery, and the name of the loaded scene.
/// </summary>
public class Host
{
    public readonly Activity activity;
    /// <summary>
    /// Scripts whose Start has run in the current scene. Frame adds a script the first time it is
    /// seen enabled, and LoadScene empties the set so that the next scene's scripts start afresh.
    /// </summary>
    private readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
    /// <summary>
    /// Each entry runs one SendMessage later. Deliver drains the queue at both the beginning and
    /// the end of Frame, so a message sent during Start or Update is handled before that Frame
    /// returns.
    /// </summary>
    private readonly Queue<Action> messages = new Queue<Action>();
    /// <summary>
    /// Used only in the header line that Screen prints.
    /// </summary>
    private string sceneName;

    /// <summary>
    /// A new device whose app has the strings and data sets in folder and hands over json; the
    /// "Main" scene is loaded and has run its first frame.
    /// </summary>
    public Host(string folder, string json, bool flash, bool autofocus)
    {
        // These statics are set before any scene exists, so scripts that ask for the data-set
        // folder or load a scene reach this host's folder and its LoadScene.
        Application.streamingAssetsPath = folder;
        Application.sceneLoader = LoadScene;
        CameraDevice.Instance = new CameraDevice { acceptsContinuousAutofocus = autofocus };
        TrackerManager.Instance = new TrackerManager();
        // The activity is registered as UnityPlayer.currentActivity before Main is built, so it is
        // already in place when the first script runs.
        activity = new Activity(this, folder, json, flash);
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").SetStatic("currentActivity", activity);
        // LoadScene only builds the objects. The Frame after it runs every Start and the first
        // Update, and its closing Deliver handles what they sent, such as the message that
        // onMainSceneReady queues.
        LoadScene("Main");
        Frame();
    }

    /// <summary>
    /// Android's UnitySendMessage: delivered on the player's next pass.
    /// </summary>
    public void UnitySendMessage(string objectName, string method, string value)
    {
        // The object is looked up when the message is delivered rather than when it is sent. A
        // failure at that point is printed by the Catch in Deliver.
        messages.Enqueue(() => GameObject.Find(objectName).SendMessage(method, value));
    }

    /// <summary>
    /// Runs one action (tap, type, track, escape or send) and then one frame.
    /// </summary>
    public void Do(string action)
    {
        // Splits at the first space only, so "tap
        // Canvas/ListGroup/Border/ScrollView/ScrollableArea/ItemContainer/ListItem 2" gives the
        // verb "tap" and everything after it as rest.
        string[] words = action.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        // A malformed action, such as a missing word, a bad number or an unknown status name, is
        // printed as an exception, and the frame below still runs.
        Catch(() =>
        {
            switch (words[0])
            {
                case "tap":
                    string[] tap = rest.Split(' ');
                    // Without a count the first match is tapped. "tap X/ListItem 3" taps the third
                    // active ListItem under X.
                    Tap(tap[0], tap.Length > 1 ? int.Parse(tap[1]) : 1);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "track":
                    TrackableBehaviour.Status status = Enum.Parse<TrackableBehaviour.Status>(rest);
                    // All active trackables receive the same status. There is no way to address a
                    // single target.
                    foreach (TrackableBehaviour target in Components<TrackableBehaviour>())
                    {
                        target.OnTrackerUpdate(status);
                    }
                    break;
                case "escape":
                    // Input.keyDown stays set only for the Update pass of the Frame below, which
                    // then resets it.
                    Input.keyDown = KeyCode.Escape;
                    break;
                case "send":
                    string[] parts = rest.Split(' ');
                    // The value is null, and the message is queued rather than sent, so the
                    // Deliver at the start of the Frame below runs it.
                    UnitySendMessage(parts[0], parts[1], null);
                    break;
                default:
                    Console.WriteLine("unknown action: " + action);
                    break;
            }
        });
        Frame();
    }

    /// <summary>
    /// One pass runs in this order: pending messages, Start for newly seen enabled scripts, Update
    /// for started enabled scripts, key reset, and then messages again.
    /// </summary>
    public void Frame()
    {
        Deliver();
        foreach (MonoBehaviour script in Components<MonoBehaviour>())
        {
            // HashSet.Add returns false for a script that has already started, so Start runs once
            // per script per scene. A disabled script is not started until a later frame finds it
            // enabled.
            if (script.enabled && started.Add(script))
            {
                Call(script, "Start");
            }
        }
        // The components are queried afresh, but only started scripts are updated. A script
        // created during the Start loop therefore gets its Start and Update in the next frame, and
        // a script that disabled itself in Start is skipped.
        foreach (MonoBehaviour script in Components<MonoBehaviour>().Where(script => script.enabled && started.Contains(script)))
        {
            Call(script, "Update");
        }
        // Clearing the key after Update means an escape is seen in exactly one Update pass.
        Input.keyDown = KeyCode.None;
        Deliver();
    }

    /// <summary>
    /// OnDestroy reaches only the scripts that Components returns, which are those on active
    /// objects. The prefab root is inactive, so its scripts get no OnDestroy, but it is dropped
    /// with all other roots. No frame runs here, and the caller's next Frame starts the new scene.
    /// </summary>
    public void LoadScene(string name)
    {
        foreach (MonoBehaviour script in Components<MonoBehaviour>())
        {
            Call(script, "OnDestroy");
        }
        GameObject.roots.Clear();
        started.Clear();
        sceneName = name;
        // A name other than "Main" or "Empty" leaves a scene with no objects at all.
        if (name == "Main")
        {
            BuildMain();
        }
        else if (name == "Empty")
        {
            new GameObject("EmptyScene").AddComponent<EmptySceneScript>();
        }
    }

    private void Deliver()
    {
        // The queue is checked again after each message, so a message that sends another gets the
        // new one delivered in this same pass.
        while (messages.Count > 0)
        {
            Catch(messages.Dequeue());
        }
    }

    private static T[] Components<T>() where T : class
    {
        // The roots are copied and the result is materialised into an array, so callers can add or
        // remove objects while they loop without disturbing the enumeration. Objects created
        // during that loop are not in the array.
        return GameObject.roots.ToArray().SelectMany(root => root.GetComponentsInChildren<T>(false)).ToArray();
    }

    private static void Call(MonoBehaviour script, string method)
    {
        // Unity-style message methods are looked up by name whether public or private. A method
        // with this name is invoked with no arguments.
        MethodInfo info = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A script that lacks the method is skipped without output.
        if (info != null)
        {
            // Reflection wraps what the method throws in a TargetInvocationException, which Catch
            // unwraps.
            Catch(() => info.Invoke(script, null));
        }
    }

    /// <summary>
    /// As in the player, an exception is logged and the loop goes on.
    /// </summary>
    private static void Catch(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            // Unwrapping prints the script's own exception, for example "KeyNotFoundException: …",
            // instead of the reflection wrapper.
            Exception cause = ex is TargetInvocationException ? ex.InnerException : ex;
            Console.WriteLine(cause.GetType().Name + ": " + cause.Message);
        }
    }

    /// <summary>
    /// Taps the n-th of the active buttons at path, same-named siblings counted in their order,
    /// unless a canvas group on the way refuses taps.
    /// </summary>
    private static void Tap(string path, int n)
    {
        // The path is split at the last slash. "Canvas/BackButton" looks for a child named
        // BackButton under Canvas, while a path without a slash finds no parent and so nothing to
        // tap.
        int slash = path.LastIndexOf('/');
        GameObject parent = slash < 0 ? null : GameObject.Find(path.Substring(0, slash));
        // Only active children with a Button are counted, in sibling order. ElementAtOrDefault
        // gives null when there are fewer than n of them, and also for n = 0, which leads to the
        // message below.
        Button button = parent == null ? null : parent.transform.Cast<Transform>()
            .Where(child => child.gameObject.name == path.Substring(slash + 1) && child.gameObject.activeInHierarchy)
            .Select(child => child.GetComponent<Button>()).Where(found => found != null).ElementAtOrDefault(n - 1);
        if (button == null || !Reachable(button.gameObject))
        {
            Console.WriteLine("nothing to tap at " + path);
            return;
        }
        button.onClick.Invoke();
    }

    /// <summary>
    /// Focus is set, and a full frame including message delivery runs before the text arrives, so
    /// Update sees the field focused while it is still unchanged. The text, the loss of focus and
    /// onEndEdit then follow in that order, and Do runs one more frame after that.
    /// </summary>
    private void Type(string text)
    {
        // Takes the first input field on an active object. Main builds only one.
        InputField field = Components<InputField>().FirstOrDefault();
        if (field == null || !Reachable(field.gameObject))
        {
            Console.WriteLine("no input field to type in");
            return;
        }
        field.isFocused = true;
        Frame();
        field.text = text;
        field.isFocused = false;
        field.onEndEdit.Invoke(text);
    }

    private static bool Reachable(GameObject target)
    {
        // Walks from the target up to the root. Any CanvasGroup on the way that refuses
        // interaction or raycasts blocks the target, and alpha is not checked.
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && (!group.interactable || !group.blocksRaycasts))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The visible groups with their texts, the buttons on the canvas, the camera and tracker, and
    /// the 3D objects on the target and in front of the camera.
    /// </summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder("--- screen: " + sceneName + " ---\n");
        GameObject canvas = GameObject.Find("Canvas");
        // Only Main builds a Canvas, so the Empty scene prints only the header. This return also
        // keeps the VuforiaManager and ARCamera lookups below from running there.
        if (canvas == null)
        {
            return screen.ToString();
        }
        // A group with alpha 0 is left out entirely, whatever its other flags. Groups appear in
        // component order.
        foreach (CanvasGroup group in Components<CanvasGroup>().Where(group => group.alpha > 0))
        {
            screen.Append("[" + group.gameObject.name + "]");
            // Each enabled behaviour on an active object adds at most one entry: a button as
            // <name>, a non-empty Text or InputField with its text in quotes, or an Image with its
            // sprite's name. Anything else adds nothing.
            foreach (Behaviour item in group.GetComponentsInChildren<Behaviour>(false).Where(item => item.enabled))
            {
                string name = item.gameObject.name;
                screen.Append(item is Button ? "  <" + name + ">"
                    : item is Text && !string.IsNullOrEmpty(((Text)item).text) ? "  " + name + " \"" + ((Text)item).text + "\""
                    : item is InputField && ((InputField)item).text != "" ? "  " + name + " \"" + ((InputField)item).text + "\""
                    : item is Image && ((Image)item).sprite != null ? "  " + name + " [" + ((Image)item).sprite.name + "]" : "");
            }
            screen.Append("\n");
        }
        screen.Append("buttons:");
        // Lists only the direct children of the Canvas that are active themselves and carry a
        // Button. For toggle buttons it adds their position and, if the Animator's Toggled flag is
        // set, "toggled". Toggle gives each of them the Animator that is read here.
        foreach (Transform button in canvas.transform)
        {
            ToggleButtonScript toggle = button.GetComponent<ToggleButtonScript>();
            if (button.gameObject.activeSelf && button.GetComponent<Button>() != null)
            {
                screen.Append("  " + button.gameObject.name + (toggle == null ? "" : " " + button.localPosition + (button.GetComponent<Animator>().GetBool("Toggled") ? " toggled" : "")));
            }
        }
        CameraDevice camera = CameraDevice.Instance;
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        screen.Append("\ncamera: " + (camera.isRunning ? "running" : "stopped") + ", torch " + (camera.isTorchOn ? "on" : "off") + ", focus " + camera.focusMode);
        // Only data sets whose isActive is true are named.
        screen.Append("; tracker: " + (tracker.IsActive ? "started" : "stopped") + ", data sets " + string.Join(" ", tracker.GetDataSets().Where(set => set.isActive).Select(set => set.name)));
        // Targets without a TrackableName are left out, and a disabled target is marked as such.
        foreach (ObjectTargetBehaviour target in Components<ObjectTargetBehaviour>().Where(target => target.TrackableName != null))
        {
            screen.Append(", target " + target.TrackableName + (target.enabled ? "" : " (disabled)"));
        }
        screen.Append("\n");
        Transform manager = GameObject.Find("VuforiaManager").transform;
        Transform modelHost = GameObject.Find("ARCamera/TransparentModelHost").transform;
        // The order is the manager, its direct children, the model host, and then its direct
        // children, so deeper objects show only through the animation and hidden flags of their
        // ancestor.
        foreach (Transform shown in new[] { manager }.Concat(manager.Cast<Transform>()).Append(modelHost).Concat(modelHost.Cast<Transform>()))
        {
            // Trackables were already listed on the tracker line, and objects that are inactive
            // themselves are skipped.
            if (shown.gameObject.activeSelf && shown.GetComponent<TrackableBehaviour>() == null)
            {
                // The two holders print only their name and transform, with no animation and no
                // hidden flag.
                bool holder = shown == manager || shown == modelHost;
                TextMesh text = shown.GetComponent<TextMesh>();
                // Inactive descendants are searched too. For the Screwdriver this finds the
                // Animator on its "Screwdriver Animation" grandchild.
                Animator animator = holder ? null : shown.GetComponentsInChildren<Animator>(true).FirstOrDefault();
                screen.Append("  " + shown.gameObject.name + (text == null ? "" : " \"" + text.text + "\"")
                    + " position " + shown.localPosition + " rotation " + shown.localEulerAngles + " scale " + shown.localScale
                    + (animator == null ? "" : " animation " + animator.currentState + (animator.speed == 0 ? " (paused)" : ""))
                    + (!holder && shown.GetComponentsInChildren<Renderer>(true).Any(renderer => !renderer.enabled) ? " hidden" : "") + "\n");
            }
        }
        return screen.ToString();
    }

    /// <summary>
    /// UI objects also get a RectTransform, which Sized needs. Parenting uses worldPositionStays
    /// false, as UI objects usually are parented.
    /// </summary>
    private static GameObject Make(string name, Transform parent, bool ui = false)
    {
        GameObject made = new GameObject(name);
        if (ui)
        {
            made.AddComponent<RectTransform>();
        }
        if (parent != null)
        {
            made.transform.SetParent(parent, false);
        }
        return made;
    }

    private static GameObject Ui(string name, Transform parent)
    {
        return Make(name, parent, true);
    }

    /// <summary>
    /// Works only on an object made by Ui. Any other object has no RectTransform to size.
    /// </summary>
    private static GameObject Sized(GameObject made, float x, float y)
    {
        made.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
        return made;
    }

    /// <summary>
    /// A hidden group is invisible (alpha 0) and, through Reachable, refuses taps and typing. A
    /// shown group is the reverse.
    /// </summary>
    private static CanvasGroup Group(string name, Transform canvas, bool shown)
    {
        CanvasGroup group = Ui(name, canvas).AddComponent<CanvasGroup>();
        group.alpha = shown ? 1 : 0;
        group.interactable = group.blocksRaycasts = shown;
        return group;
    }

    /// <summary>
    /// The toggles share x = 480 and are stacked 150 apart: -300, -450 and -600.
    /// </summary>
    private static ToggleButtonScript Toggle(string name, Transform canvas, float y)
    {
        GameObject button = Ui(name, canvas);
        button.transform.localPosition = new Vector3(480, y, 0);
        button.AddComponent<Button>();
        button.AddComponent<Animator>();
        return button.AddComponent<ToggleButtonScript>();
    }

    /// <summary>
    /// Builds blank objects under the names and paths that the scripts and Screen look up, then
    /// fills the inspector fields of VuforiaManagerScript and OverlayBuilderScript with them.
    /// </summary>
    private static void BuildMain()
    {
        Transform canvas = Ui("Canvas", null).transform;
        Ui("BackButton", canvas).AddComponent<Button>();
        Ui("TapToFocusButton", canvas).AddComponent<Button>();
        CanvasGroup warningGroup = Group("WarningGroup", canvas, true);
        Ui("Warning", warningGroup.transform).AddComponent<Button>();

        CanvasGroup inputValueGroup = Group("InputValueGroup", canvas, false);
        GameObject field = Ui("InputField", inputValueGroup.transform);
        field.AddComponent<InputField>();
        field.AddComponent<Animator>();
        Ui("Prompt", field.transform).AddComponent<Text>();
        Ui("Diagram", field.transform).AddComponent<Image>();
        Ui("UnitsText", field.transform).AddComponent<Text>();
        Ui("ErrorText", field.transform).AddComponent<Text>();
        GameObject continueButton = Ui("ContinueButton", field.transform);
        continueButton.AddComponent<Button>();
        Ui("Text", continueButton.transform).AddComponent<Text>();

        CanvasGroup listGroup = Group("ListGroup", canvas, false);
        Ui("Prompt", listGroup.transform).AddComponent<Text>();
        // This gives the path Canvas/ListGroup/Border/ScrollView/ScrollableArea, which holds the
        // column headers and the ItemContainer.
        Transform listArea = Ui("ScrollableArea", Ui("ScrollView", Ui("Border", listGroup.transform).transform).transform).transform;
        // Two 450-wide header cells fill the 900-wide row that the ListItem prefab is given.
        Ui("ColumnHeaderA", Sized(Ui("HeaderCellA", listArea), 450, 100).transform).AddComponent<Text>();
        Ui("ColumnHeaderB", Sized(Ui("HeaderCellB", listArea), 450, 100).transform).AddComponent<Text>();
        Ui("ItemContainer", listArea);

        CanvasGroup gridGroup = Group("GridGroup", canvas, false);
        Ui("Prompt", gridGroup.transform).AddComponent<Text>();
        Ui("ScrollableArea", Sized(Ui("ScrollView", gridGroup.transform), 900, 1200).transform);

        CanvasGroup descriptionGroup = Group("DescriptionGroup", canvas, false);
        Ui("Description", descriptionGroup.transform).AddComponent<Text>();

        CanvasGroup promptGroup = Group("OpenOrClosedPromptGroup", canvas, false);
        Ui("OpenButton", promptGroup.transform).AddComponent<Button>();
        Ui("ClosedButton", promptGroup.transform).AddComponent<Button>();

        // Prefabs are assets, not part of the scene: they sit under an inactive root.
        Transform prefabs = Make("Prefabs", null).transform;
        // Being under an inactive root keeps the prefabs out of Components, Tap and Screen, so
        // their scripts never run.
        prefabs.gameObject.SetActive(false);
        GameObject listItem = Sized(Ui("ListItem", prefabs), 900, 120);
        listItem.AddComponent<Button>();
        Ui("Text", Ui("CellA", listItem.transform).transform).AddComponent<Text>();
        Ui("Text", Ui("CellB", listItem.transform).transform).AddComponent<Text>();
        GameObject gridItem = Ui("GridItem", prefabs);
        gridItem.AddComponent<Button>();
        Ui("Image", gridItem.transform).AddComponent<Image>();
        GameObject arrow = Make("Arrow", prefabs);
        foreach (string part in new[] { "arrow_start", "arrow_end", "arrow_middle" })
        {
            Make(part, arrow.transform).AddComponent<Renderer>();
        }
        GameObject text = Make("Text", prefabs);
        text.AddComponent<TextMesh>();
        text.AddComponent<Renderer>();
        GameObject screwdriver = Make("Screwdriver", prefabs);
        // Builds the chain Screwdriver > TransformWrapper > Screwdriver Animation, with the
        // Animator and Renderer at the bottom.
        GameObject screwdriverAnimation = Make("Screwdriver Animation", Make("TransformWrapper", screwdriver.transform).transform);
        screwdriverAnimation.AddComponent<Animator>();
        screwdriverAnimation.AddComponent<Renderer>();

        // Builds ARCamera as a root with TransparentModelHost under it, which is the path Screen
        // finds.
        GameObject modelHost = Make("TransparentModelHost", Make("ARCamera", null).transform);
        GameObject manager = Make("VuforiaManager", null);
        VuforiaManagerScript script = manager.AddComponent<VuforiaManagerScript>();
        OverlayBuilderScript overlayBuilder = manager.AddComponent<OverlayBuilderScript>();
        GameObject korpus = Make("Korpus", manager.transform);
        foreach (string part in new[] { "back", "middle", "top_thickness", "top_edge" })
        {
            Make(part, korpus.transform).AddComponent<Renderer>();
        }
        GameObject scales = Make("Scales", manager.transform);
        scales.AddComponent<Renderer>();
        string dataSets = Path.Combine(Application.streamingAssetsPath, "QCAR");
        // One target is made per XML file in the QCAR folder of the app folder, named "Target:"
        // plus the file's base name. A missing folder gives no targets.
        foreach (string file in Directory.Exists(dataSets) ? Directory.GetFiles(dataSets, "*.xml") : new string[0])
        {
            Make("Target:" + Path.GetFileNameWithoutExtension(file), manager.transform).AddComponent<SettableObjectTargetBehaviour>();
        }

        overlayBuilder.ArrowPrefab = arrow;
        overlayBuilder.TextPrefab = text;
        overlayBuilder.TransparentModelHost = modelHost;
        overlayBuilder.ScrewdriverPrefab = screwdriver;
        overlayBuilder.Korpus = korpus;
        overlayBuilder.DrillHolePrefab = Make("DrillHole", prefabs);
        overlayBuilder.DrillHolePrefab.AddComponent<Renderer>();
        overlayBuilder.DashedLinePrefab = Make("DashedLine", prefabs);
        overlayBuilder.DashedLinePrefab.AddComponent<Renderer>();
        overlayBuilder.ScalesAnimator = scales.AddComponent<Animator>();

        // The groups and scripts are handed over only after the whole hierarchy exists.
        script.warningGroup = warningGroup;
        script.inputValueGroup = inputValueGroup;
        script.listGroup = listGroup;
        script.gridGroup = gridGroup;
        script.descriptionGroup = descriptionGroup;
        script.openOrClosedPromptGroup = promptGroup;
        // Each step script sits on the object of its own canvas group.
        script.inputValueScript = inputValueGroup.gameObject.AddComponent<InputValueScript>();
        script.listScript = listGroup.gameObject.AddComponent<ListScript>();
        script.listScript.ListItemPrefab = listItem;
        script.gridScript = gridGroup.gameObject.AddComponent<GridScript>();
        script.gridScript.GridItemPrefab = gridItem;
        script.descriptionScript = descriptionGroup.gameObject.AddComponent<DescriptionScript>();
        script.sideButtonScript = Toggle("SideButton", canvas, -300);
        script.pauseButtonScript = Toggle("PauseButton", canvas, -450);
        script.lightButtonScript = Toggle("LightButton", canvas, -600);
        script.overlayBuilder = overlayBuilder;
    }
}
