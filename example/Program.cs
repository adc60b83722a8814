/*
 * Starts the scripts as the app would: the host loads "Main", the activity hands it the
 * experience file's text, then each line of standard input is one action of the user, the camera
 * or the activity, after which the screen is printed.
 *
 *   dotnet run --project example -- example/experience.json [--no-flash] [--no-autofocus] < example/actions.txt
 */
using System;
using System.IO;
using System.Linq;

public static class Program
{
    public static void Main(string[] args)
    {
        string file = args.First(arg => !arg.StartsWith("--"));
        Host host = new Host(Path.GetDirectoryName(Path.GetFullPath(file)), File.ReadAllText(file), !args.Contains("--no-flash"), !args.Contains("--no-autofocus"));
        Console.Write(host.Screen());
        string action;
        while ((action = Console.ReadLine()) != null)
        {
            if (action.Trim() == "" || action.StartsWith("#"))
            {
                Console.WriteLine(action);
                continue;
            }
            Console.WriteLine("> " + action);
            host.Do(action.Trim());
            Console.Write(host.Screen());
        }
    }
}
