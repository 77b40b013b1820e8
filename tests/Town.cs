using MelonLoader;
using UnityEngine;

// The mod keeps static state, so nothing here runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's town, started once as the loader would start the mod; each job test drives it
// with the player's actions and reads what the player would see and hear.
static class Town
{
    public static readonly string StartLog;
    public static readonly string UserData = Path.Combine(Path.GetTempPath(), "streettalk-tests-" + Guid.NewGuid().ToString("N"));

    static Town()
    {
        Game.RealTime = false;
        StartLog = Capture(() => Game.Start(UserData));
    }

    public static string Run(params string[] actions) => Capture(() => { foreach (var a in actions) Game.Act(a); });

    // A line typed to whoever is looked at, then a few seconds for the answer.
    public static string Say(string who, string line, float wait = 4) =>
        Run("look " + who, "press Y", "type " + line, "press Return", "wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture));

    // Back to the menu and into the save again: nobody is mid-conversation and hints are back.
    public static void Fresh() => Run("look", "menu", "load");

    public static void Pref<T>(string id, T value) =>
        MelonPreferences.GetCategory("StreetTalk").CreateEntry(id, value).Value = value;

    static string Capture(Action a)
    {
        var was = Console.Out; var w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(was); }
        return w.ToString();
    }
}
