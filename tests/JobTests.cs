using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Assets.Scripts.Utilities;
using UnityEngine;
using Vuforia;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Four folders up from the test output folder; experience.json is read once, when the class is
    /// first used.
    /// </summary>
    private static readonly string Sample = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example"));
    private static readonly string Document = File.ReadAllText(Path.Combine(Sample, "experience.json"));
    /// <summary>
    /// Keeps only the "open" property's raw JSON, a document with a single experience, so no
    /// open-or-closed prompt appears.
    /// </summary>
    private static readonly string OpenOnly = JsonDocument.Parse(Document).RootElement.GetProperty("open").GetRawText();

    private const string OpenButton = "tap Canvas/OpenOrClosedPromptGroup/OpenButton";
    private const string ListRow = "tap Canvas/ListGroup/Border/ScrollView/ScrollableArea/ItemContainer/ListItem(Clone) 2";
    private const string GridItem = "tap Canvas/GridGroup/ScrollView/ScrollableArea/GridItem(Clone) 3";
    /// <summary>
    /// Opens the open variant, types 19 and 4 into two input steps, taps a list row and a grid
    /// item, which reaches the recognition step.
    /// </summary>
    private static readonly string[] ToRecognition = { OpenButton, "type 19", "type 4", ListRow, GridItem };
    /// <summary>
    /// A TRACKED report completes the recognition and draws the dimension overlay.
    /// </summary>
    private static readonly string[] ToDimension = ToRecognition.Append("track TRACKED").ToArray();
    private static readonly string[] ToMontiert = { "tap Canvas/OpenOrClosedPromptGroup/ClosedButton", "track TRACKED" };

    /// <summary>
    /// A null json falls back to the full Document; flash and autofocus go to the host, and both
    /// default to true.
    /// </summary>
    private static Host Run(string[] actions, string json = null, bool flash = true, bool autofocus = true)
    {
        Host host = new Host(Sample, json ?? Document, flash, autofocus);
        foreach (string action in actions)
        {
            host.Do(action);
        }
        return host;
    }

    /// <summary>
    /// Only the actions run under the device culture; the finally restores the previous culture
    /// even if an action throws, before the caller reads the host.
    /// </summary>
    private static Host RunOnDevice(string culture, string[] actions, string json)
    {
        CultureInfo device = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            return Run(actions, json);
        }
        finally
        {
            CultureInfo.CurrentCulture = device;
        }
    }

    /// <summary>
    /// Reads the manager's private inputValues by reflection and returns the live dictionary, so
    /// later actions show up in it; this throws if VuforiaManager is not an active root.
    /// </summary>
    private static Dictionary<string, string> Recorded()
    {
        VuforiaManagerScript manager = GameObject.Find("VuforiaManager").GetComponent<VuforiaManagerScript>();
        return (Dictionary<string, string>)typeof(VuforiaManagerScript).GetField("inputValues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
    }

    /// <summary>
    /// GameObject.Find skips inactive objects, so null here means the object is absent or hidden.
    /// </summary>
    private static Transform Find(string path)
    {
        GameObject found = GameObject.Find(path);
        return found == null ? null : found.transform;
    }

    /// <summary>
    /// Gives the name of the one active child of TransparentModelHost, or null when none is active;
    /// SingleOrDefault throws if two are active.
    /// </summary>
    private static string Hinge()
    {
        Transform hinge = Find("ARCamera/TransparentModelHost").Cast<Transform>().SingleOrDefault(child => child.gameObject.activeSelf);
        return hinge == null ? null : hinge.gameObject.name;
    }

    /// <summary>
    /// Gives the tracker state, the target's trackable name and a " disabled" suffix, for example
    /// "started hinge_left disabled" while paused.
    /// </summary>
    private static string Tracker()
    {
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        TrackableBehaviour target = Find("VuforiaManager/Target:Hinges").GetComponent<TrackableBehaviour>();
        return (tracker.IsActive ? "started " : "stopped ") + target.TrackableName + (target.enabled ? "" : " disabled");
    }

    [Fact]
    public void MainSceneStartTellsTheActivityAndKeepsTheButtonsInPlace()
    {
        // With no actions, the activity gets exactly one call; TapToFocusButton is not found
        // because continuous autofocus was accepted.
        Host host = Run(new string[0]);

        Assert.Equal("onMainSceneReady", host.activity.calls.Single());
        Assert.Equal("de-DE", AppCulture.Current.Name);
        Assert.Null(Find("Canvas/TapToFocusButton"));
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.focusMode);
        Assert.Equal("(480, -450, 0)", Find("Canvas/PauseButton").localPosition.ToString());
    }

    [Fact]
    public void WithoutFlashOrAutofocusPauseTakesTheLightsPlaceAndTapToFocusStays()
    {
        // With neither flash nor autofocus, PauseButton takes LightButton's position, the torch
        // stays off and tap to focus sets trigger autofocus.
        Host host = Run(new[] { "tap Canvas/LightButton", "tap Canvas/TapToFocusButton" }, flash: false, autofocus: false);

        Assert.Equal(Find("Canvas/LightButton").localPosition.ToString(), Find("Canvas/PauseButton").localPosition.ToString());
        Assert.False(CameraDevice.Instance.isTorchOn);
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, CameraDevice.Instance.focusMode);
    }

    [Fact]
    public void SingleExperienceActivatesItsDataSetAndShowsItsFirstStepLocalised()
    {
        Host host = Run(new string[0], OpenOnly);

        Assert.Contains("[InputValueGroup]  Prompt \"Wie dick ist die Tür?\"", host.Screen());
        Assert.Equal("Hinges", TrackerManager.Instance.GetTracker<ObjectTracker>().GetDataSets().Single(set => set.isActive).name);
        Assert.DoesNotContain("[OpenOrClosedPromptGroup]", host.Screen());

        // A data set name with no XML file, so DataSet.Load returns false, still shows the first
        // step.
        Assert.Contains("Prompt \"Wie dick ist die Tür?\"", Run(new string[0], OpenOnly.Replace("\"Hinges\"", "\"Kitchen\"")).Screen());
    }

    [Fact]
    public void TextThatIsNotJsonReachesTheActivityAsAnErrorAndShowsNothing()
    {
        Host host = Run(new string[0], "{ not json");

        Assert.StartsWith("onError ", host.activity.calls.Last());
        // Lines starting with "[" head groups on the screen, so this checks that WarningGroup is
        // the only group shown.
        Assert.Equal(new[] { "[WarningGroup]" }, host.Screen().Split('\n').Where(line => line.StartsWith("[")).Select(line => line.Split(' ')[0]));
    }

    [Fact]
    public void OpenAndClosedButtonsBuildTheirVariant()
    {
        Assert.Contains("[OpenOrClosedPromptGroup]", Run(new string[0]).Screen());
        Assert.Contains("Prompt \"Wie dick ist die Tür?\"", Run(new[] { OpenButton }).Screen());
        string closed = Run(new[] { "tap Canvas/OpenOrClosedPromptGroup/ClosedButton" }).Screen();
        Assert.Contains("Description \"Richten Sie die Kamera auf das montierte Scharnier.\"", closed);
        Assert.DoesNotContain("[OpenOrClosedPromptGroup]", closed);
    }

    [Fact]
    public void InputValueShowsItsStepAndRefusesBadValues()
    {
        Host host = Run(new[] { OpenButton });
        Assert.Contains("Diagram [diagrams/door_thickness]  UnitsText \"mm\"  <ContinueButton>  Text \"Weiter\"", host.Screen());

        // Text that is not a number shows no error; 12 falls below min 16 and 30 above max 26, and
        // nothing is recorded.
        host.Do("type abc");
        Assert.DoesNotContain("ErrorText", host.Screen());
        host.Do("type 12");
        Assert.Contains("ErrorText \"min. 16mm\"", host.Screen());
        host.Do("type 30");
        Assert.Contains("ErrorText \"max. 26mm\"", host.Screen());
        Assert.Empty(Recorded());

        // Raising max to 26.5 and typing 27 under de-DE makes the error show the limit with a
        // decimal comma.
        string fractional = Document.Replace("\"max_value\": 26 }", "\"max_value\": 26.5 }");
        Assert.Contains("ErrorText \"max. 26,5mm\"", RunOnDevice("de-DE", new[] { OpenButton, "type 27" }, fractional).Screen());
    }

    [Fact]
    public void TwoInputValuesInARowEachTakeTheirValueByEditOrContinue()
    {
        // The first typed value goes to key t and the second to e, and the list step follows.
        Host host = Run(new[] { OpenButton, "type 19", "type 4" });
        Assert.Equal("19", Recorded()["t"]);
        Assert.Equal("4", Recorded()["e"]);
        Assert.Contains("[ListGroup]", host.Screen());

        // The second field is continued without typing, so the 19 still in it is recorded as e;
        // max is raised from "6" to "26" because 6 would refuse 19.
        host = Run(new[] { OpenButton, "type 19", "tap Canvas/InputValueGroup/InputField/ContinueButton" }, Document.Replace("\"max_value\": \"6\"", "\"max_value\": \"26\""));
        Assert.Equal("19", Recorded()["e"]);
        Assert.Contains("[ListGroup]", host.Screen());
    }

    [Fact]
    public void ListShowsRowsWithUnitsAndRecordsBothValuesOfARow()
    {
        // Fractional list values show with a decimal point in the rows.
        Host host = Run(ToRecognition.Take(3).ToArray(), Document.Replace("[18, 3, 16, 5, 14, 7]", "[18, 3, 2.5, 1.5, 14, 7]"));
        Assert.Contains("ColumnHeaderA \"Aufschlag\"  ColumnHeaderB \"Abstand\"  <ListItem(Clone)>  Text \"18mm\"  Text \"3mm\"  <ListItem(Clone)>  Text \"2.5mm\"  Text \"1.5mm\"", host.Screen());

        // Tapping the second row records both of its values, 2.5 under o and 1.5 under d, read
        // back through Equation.Evaluate.
        host.Do(ListRow);
        Assert.Equal(2.5, new Equation().Evaluate("o", Recorded()));
        Assert.Equal(1.5, new Equation().Evaluate("d", Recorded()));
        Assert.Contains("[GridGroup]  Prompt \"Welchen Öffnungswinkel hat das Scharnier?\"", host.Screen());
    }

    [Fact]
    public void GridShowsThreeItemsARowAndRecordsTheTappedValue()
    {
        Host host = Run(ToRecognition.Take(4).ToArray());
        // Four items, three to a row: item 3 wraps under item 0, with the same x and a lower y.
        Transform[] items = Find("Canvas/GridGroup/ScrollView/ScrollableArea").Cast<Transform>().ToArray();
        Assert.Equal(4, items.Length);
        Assert.Equal(items[0].localPosition.x, items[3].localPosition.x);
        Assert.True(items[3].localPosition.y < items[2].localPosition.y && items[2].localPosition.y == items[0].localPosition.y);

        host.Do(GridItem);
        // Grid item 3 records 155 under a.
        Assert.Equal("155", Recorded()["a"]);
        Assert.Contains("Description \"Richten Sie die Kamera auf die Türkante.\"", host.Screen());
    }

    [Fact]
    public void RecognitionDrawsTheHingeStartsTrackingAndMovesOnWhenFound()
    {
        Host host = Run(ToRecognition);
        // The left side gives the model host a y angle of 95; the right side gives 85.
        Assert.Equal("(0, 95, 0)", Find("ARCamera/TransparentModelHost").localEulerAngles.ToString());
        Assert.Equal("prefabs/cup_hinge(Clone)", Hinge());
        Assert.Equal("started door_left", Tracker());
        Assert.Equal("(100, 100, 100)", Find("VuforiaManager").localScale.ToString());

        host.Do("track TRACKED");
        Assert.Contains("Description \"Bohren Sie den Topf an der markierten Stelle.\"", host.Screen());
    }

    [Fact]
    public void DimensionOverlayPlacesItsPartsAndMirrorsThemOnTheRight()
    {
        // Under VuforiaManager's scale of 100, the recorded 21.5 shows as the drill hole's x of
        // 0.215, and the depth label sits halfway at 0.108.
        Host host = Run(ToDimension);
        string screen = host.Screen();
        Assert.Equal("21.5", Recorded()["c"]);
        Assert.Equal("13", Recorded()["k"]);
        Assert.Contains("Arrow(Clone) position (0, 1, 0) rotation (0, 0, 0)", screen);
        Assert.Equal(2, screen.Split("DashedLine(Clone)").Length - 1);
        Assert.Contains("DrillHole(Clone) position (0.215, 1, 0) rotation (90, 0, 0)", screen);
        Assert.Contains("Text(Clone) \"21,5 mm, 13 mm tief\" position (0.108, 0.9, 0)", screen);
        Assert.Contains("Text(Clone) \"Ø 35 mm\" position (0.215, 1.2, 0)", screen);
        Assert.Contains("Text(Clone) \"16 mm Aufschlag, 5 mm Abstand, 155°\" position (0.215, 1.4, 0)", screen);
        Assert.Contains("Korpus position (-0.16, 0, -0.19) rotation (0, 180, 0) scale (1, 1, 1)", screen);
        Assert.Null(Hinge());

        // Switching to the right side mirrors about x 5: the arrow goes to 5, the drill hole to 5
        // − 0.215 = 4.785, and Korpus to 5.16 with x scale −1.
        host.Do("tap Canvas/SideButton");
        host.Do("track TRACKED");
        screen = host.Screen();
        Assert.Contains("Arrow(Clone) position (5, 1, 0) rotation (0, 180, 0)", screen);
        Assert.Contains("DrillHole(Clone) position (4.785, 1, 0)", screen);
        Assert.Contains("Korpus position (5.16, 0, -0.19) rotation (0, 180, 0) scale (-1, 1, 1)", screen);

        // Under de-DE, "17,5" is accepted; the fractional angle and the left correction show as a
        // drill hole at x 0.22 with rotation 90.5, and the depth becomes 12,5 mm.
        screen = RunOnDevice("de-DE", ToDimension.Select(action => action == "type 19" ? "type 17,5" : action).ToArray(), Document.Replace("[18, 3, 16, 5, 14, 7]", "[18, 3, 2.5, 1.5, 14, 7]").Replace("\"20,0,0\"", "\"20.5,0,0\"")
            .Replace("\"90,0,0\"", "\"90.5,0,0\"").Replace("\"left_corrections\": \"0,0,0\", \"right_corrections\": \"0,0,0\",", "\"left_corrections\": \"0.5,0,0\", \"right_corrections\": \"0,0,0\",")).Screen();
        Assert.Contains("DashedLine(Clone) position (0.22, 0, 0) rotation (0, 0, 0) scale (0.205, 1, 1)", screen);
        Assert.Contains("DrillHole(Clone) position (0.22, 1, 0) rotation (90.5, 0, 0)", screen);
        Assert.Contains("Text(Clone) \"21,5 mm, 12,5 mm tief\"", screen);
        Assert.Contains("Text(Clone) \"2,5 mm Aufschlag, 1,5 mm Abstand, 155°\"", screen);
    }

    [Fact]
    public void ScrewingHidesTheHingeAndPlaysTheScrewdriverMirroredOnTheRight()
    {
        // Before tracking, the closed variant shows the mounted hinge; TRACKED hides it and plays
        // the screwdriver and Scales animations.
        Host host = Run(ToMontiert.Take(1).ToArray());
        Assert.Equal("prefabs/cup_hinge_mounted(Clone)", Hinge());
        host.Do("track TRACKED");
        Assert.Null(Hinge());
        Assert.Contains("Screwdriver(Clone) position (0.45, 0.1, 0.6) rotation (0, 90, 45) scale (1, 1, 1) animation Playing", host.Screen());
        Assert.Contains("Scales position (0, 0, 0) rotation (0, 0, 0) scale (1, 1, 1) animation Playing", host.Screen());

        // The right side tracks hinge_right and moves the screwdriver to x 9.55, y 0.28.
        host.Do("tap Canvas/SideButton");
        Assert.Equal("started hinge_right", Tracker());
        host.Do("track TRACKED");
        Assert.Contains("Screwdriver(Clone) position (9.55, 0.28, 0.6)", host.Screen());

        // Changing the document's "0,1,-1" value to "1,0,1" turns the screwdriver rotation to (0,
        // -45, 0).
        string level = RunOnDevice("de-DE", ToMontiert, Document.Replace("\"0,1,-1\"", "\"1,0,1\"")).Screen();
        Assert.Contains("Screwdriver(Clone) position (0.45, 0.1, 0.6) rotation (0, -45, 0)", level);
    }

    [Fact]
    public void SwitchSidesRedrawsAnOverlayAndRetracksARecognition()
    {
        // Switching sides removes the overlay until tracking returns and tracks door_right instead
        // of door_left.
        Host host = Run(ToDimension.Append("tap Canvas/SideButton").ToArray());
        Assert.Contains("SideButton (480, -300, 0) toggled", host.Screen());
        Assert.DoesNotContain("Arrow(Clone)", host.Screen());
        Assert.Equal("started door_right", Tracker());
        Assert.Equal("(0, 85, 0)", Find("ARCamera/TransparentModelHost").localEulerAngles.ToString());

        host.Do("tap Canvas/SideButton");
        Assert.Equal("started door_left", Tracker());
        Assert.Contains("Description \"Richten Sie die Kamera auf die Türkante.\"", host.Screen());
    }

    [Fact]
    public void PauseStopsCameraTargetAndScrewingAndPlayRestartsThem()
    {
        // Pause stops the camera and disables the target while the tracker stays started, and
        // marks the animation paused.
        Host host = Run(ToMontiert.Append("tap Canvas/PauseButton").ToArray());
        Assert.False(CameraDevice.Instance.isRunning);
        Assert.Equal("started hinge_left disabled", Tracker());
        Assert.Contains("animation Playing (paused)", host.Screen());

        host.Do("tap Canvas/PauseButton");
        Assert.True(CameraDevice.Instance.isRunning);
        Assert.Equal("started hinge_left", Tracker());
        Assert.DoesNotContain("(paused)", host.Screen());
    }

    [Fact]
    public void TrackingDuringAPauseSettlesToTheNewestOnPlay()
    {
        // The tracker stays started during a pause, so OnTrackerUpdate still reaches handlers; on
        // play the last status, here TRACKED, decides what is shown.
        Host found = Run(ToDimension.Concat(new[] { "tap Canvas/PauseButton", "track NOT_FOUND", "track TRACKED", "tap Canvas/PauseButton" }).ToArray());
        Assert.Contains("Arrow(Clone)", found.Screen());
        Assert.DoesNotContain("hidden", found.Screen());

        // The reverse order ends on NOT_FOUND, so play leaves the overlay removed and the step
        // back at recognition.
        Host lost = Run(ToDimension.Concat(new[] { "tap Canvas/PauseButton", "track TRACKED", "track NOT_FOUND", "tap Canvas/PauseButton" }).ToArray());
        Assert.DoesNotContain("Arrow(Clone)", lost.Screen());
        Assert.Contains("Description \"Richten Sie die Kamera auf die Türkante.\"", lost.Screen());
    }

    [Fact]
    public void LightTurnsTheTorchOnAndOff()
    {
        Host host = Run(ToDimension.Append("tap Canvas/LightButton").ToArray());
        Assert.Contains("LightButton (480, -600, 0) toggled", host.Screen());
        Assert.True(CameraDevice.Instance.isTorchOn);

        host.Do("tap Canvas/LightButton");
        Assert.False(CameraDevice.Instance.isTorchOn);
    }

    [Fact]
    public void WarningHidesWhenTapped()
    {
        Assert.DoesNotContain("[WarningGroup]", Run(new[] { "tap Canvas/WarningGroup/Warning" }).Screen());
    }

    [Fact]
    public void BackSkipsARecognitionAndUnpauses()
    {
        // Back from the dimension step skips the recognition to the grid and restarts the camera;
        // escape then goes back one more, to the list.
        Host host = Run(ToDimension.Concat(new[] { "tap Canvas/PauseButton", "tap Canvas/BackButton" }).ToArray());
        Assert.Contains("[GridGroup]", host.Screen());
        Assert.True(CameraDevice.Instance.isRunning);

        host.Do("escape");
        Assert.Contains("[ListGroup]", host.Screen());
    }

    [Fact]
    public void BackAtTheStartReopensThePromptOrClosesTheActivity()
    {
        // With two variants, escape at the first step reopens the prompt, and a second escape asks
        // the activity to close.
        Host twoVariants = Run(new[] { OpenButton, "escape" });
        Assert.Contains("[OpenOrClosedPromptGroup]", twoVariants.Screen());
        twoVariants.Do("escape");
        Assert.Equal("closeUnity", twoVariants.activity.calls.Last());

        // With one experience, or at the closed variant's first step, going back closes at once.
        Assert.Equal("closeUnity", Run(new[] { "escape" }, OpenOnly).activity.calls.Last());
        Assert.Equal("closeUnity", Run(ToMontiert.Append("tap Canvas/BackButton").ToArray()).activity.calls.Last());

        // Starting the experience again by message clears the history, so one escape closes.
        Host reloaded = Run(ToDimension);
        reloaded.UnitySendMessage("VuforiaManager", "StartExperienceFromJson", Document);
        reloaded.Do("escape");
        Assert.Equal("closeUnity", reloaded.activity.calls.Last());
    }

    [Fact]
    public void LostTrackingHidesAndStepsBackAndFoundRedraws()
    {
        // Losing tracking stops and hides Scales, removes the arrow and returns to the recognition
        // step; TRACKED redraws them.
        Host host = Run(ToDimension.Append("track NOT_FOUND").ToArray());
        Assert.Contains("Scales position (0, 0, 0) rotation (0, 0, 0) scale (1, 1, 1) animation Stopped hidden", host.Screen());
        Assert.DoesNotContain("Arrow(Clone)", host.Screen());
        Assert.Contains("Description \"Richten Sie die Kamera auf die Türkante.\"", host.Screen());

        host.Do("track TRACKED");
        Assert.DoesNotContain("hidden", host.Screen());
        Assert.Contains("Arrow(Clone)", host.Screen());

        // During screwing, NOT_FOUND removes the screwdriver and shows the mounted-hinge
        // recognition again.
        Host screwing = Run(ToMontiert.Append("track NOT_FOUND").ToArray());
        Assert.DoesNotContain("Screwdriver(Clone)", screwing.Screen());
        Assert.Contains("Description \"Richten Sie die Kamera auf das montierte Scharnier.\"", screwing.Screen());
    }

    [Fact]
    public void ScenesLoadEmptyAndMainAgain()
    {
        // Loading the empty scene and then the main scene again makes the activity get
        // onMainSceneReady a second time.
        Host host = Run(new[] { "send VuforiaManager LoadEmptyScene" });
        Assert.StartsWith("--- screen: Empty ---", host.Screen());

        host.Do("send EmptyScene LoadMainScene");
        Assert.Contains("[OpenOrClosedPromptGroup]", host.Screen());
        Assert.Equal(new[] { "onMainSceneReady", "onMainSceneReady" }, host.activity.calls);
    }
}
