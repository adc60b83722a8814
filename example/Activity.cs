/*
 * Stands in for the Android activity that hosts the player. It prints the calls that the scripts
 * make to it, answers flash support and the app's strings (key=value lines of strings.txt), and
 * hands the experience to the main scene once it is ready.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Activity
{
    public readonly List<string> calls = new List<string>();
    private readonly Host host;
    private readonly string json;
    private readonly bool flash;
    private readonly Dictionary<string, string> strings;

    public Activity(Host host, string folder, string json, bool flash)
    {
        this.host = host;
        this.json = json;
        this.flash = flash;
        strings = File.ReadAllLines(Path.Combine(folder, "strings.txt")).Where(line => line.Contains('='))
            .Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
    }

    public void onMainSceneReady()
    {
        Record("onMainSceneReady");
        host.UnitySendMessage("VuforiaManager", "StartExperienceFromJson", json);
    }

    public void closeUnity()
    {
        Record("closeUnity");
    }

    public void onError(string message)
    {
        Record("onError " + message);
    }

    public bool isFlashSupported()
    {
        return flash;
    }

    /// <summary>
    /// Throws for a key that the app lacks, as Android's getString does.
    /// </summary>
    public string getLocalizedString(string key)
    {
        return strings[key];
    }

    private void Record(string call)
    {
        calls.Add(call);
        Console.WriteLine("activity: " + call);
    }
}
