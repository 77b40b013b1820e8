// The start. Does the loader's part (finds the mod through its MelonInfo attribute, creates it,
// gives it its logger and calls it every frame) and the game's (the main scene, a player with a
// camera, a clock, a save and a few townspeople in front of the player). The player's actions
// come one a line on standard input:
//   look NAME | look (at nobody) | press KEY | hold KEY | release KEY | type TEXT | wait SECONDS
//   save | menu | load | quit
// Standard output shows the mod's log, what the screen shows when it changes, and what the
// stand-ins print: bubbles, voice sounds, faces, turning to the player.
using System.Reflection;
using Il2CppFishNet.Object;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Game
{
    public const float Step = 1f / 30f;   // about 30 frames to a second
    public static MelonMod Mod;
    public static readonly Dictionary<string, NPC> Town = new(StringComparer.OrdinalIgnoreCase);
    public static Camera Eye;
    // Frames keep to real time, so an AI server's answer arrives as it would in the game.
    public static bool RealTime = true;
    static readonly System.Diagnostics.Stopwatch Wall = System.Diagnostics.Stopwatch.StartNew();
    static double _due;
    static string _screen = "";
    static float _minute;

    public static void Main()
    {
        Start(Path.Combine(Directory.GetCurrentDirectory(), "UserData"));
        string line;
        while ((line = Console.ReadLine()) != null && Act(line)) { }
        Stop();
    }

    public static void Start(string userData)
    {
        MelonEnvironment.UserDataDirectory = userData;
        var info = Assembly.Load("StreetTalk").GetCustomAttribute<MelonInfoAttribute>();
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.LoggerInstance = new MelonLogger.Instance(info.Name);

        Singleton<SaveManager>.Instance = new SaveManager();
        Singleton<LoadManager>.Instance = new LoadManager { LoadedGameFolderPath = Path.Combine(userData, "Saves", "SaveGame_1") };
        Directory.CreateDirectory(Singleton<LoadManager>.Instance.LoadedGameFolderPath);
        NetworkSingleton<TimeManager>.Instance = new TimeManager { CurrentTime = 1200 };
        NetworkSingleton<MoneyManager>.Instance = new MoneyManager { cashBalance = 250 };
        Eye = new GameObject("Camera").AddComponent<Camera>();
        Eye.transform.position = new Vector3(0, 1.7f, 0);
        Camera.main = Eye;
        Add<NPC>("nora_quinn", "Nora", "Quinn", 0, 3).Gender = Il2CppScheduleOne.Core.Avatar.EGender.Female;
        var benji = Add<Dealer>("benji_coleman", "Benji", "Coleman", 3, 3);
        benji.IsRecruited = true; benji.Cash = 420;
        for (int i = 0; i < 3; i++) benji.AssignedCustomers.Add(new Customer());
        Add<PoliceOfficer>("officer_ramos", "Dale", "Ramos", -3, 3);
        Add<NPC>("otto_berg", "Otto", "Berg", 10, -10);

        Mod.OnInitializeMelon();
        MelonPreferences.Save();   // the loader writes every entry out once the mods have started
        Frames(5);
        Load();
    }

    static T Add<T>(string id, string first, string last, float x, float z) where T : NPC, new()
    {
        var n = new GameObject(first).AddComponent<T>();
        n.ID = id; n.FirstName = first; n.LastName = last;
        n.transform.position = new Vector3(x, 0, z);
        NPCManager.NPCRegistry.Add(n);
        Town[first] = n;
        return n;
    }

    // The game's main scene with the player in it, as loading a save leaves it.
    static void Load()
    {
        SceneManager.LoadScene("Main");
        Player.Local = new GameObject("Player").AddComponent<Player>();
        var cam = new GameObject("PlayerCamera").AddComponent<PlayerCamera>();
        cam.Camera = Eye;
        PlayerSingleton<PlayerCamera>.Instance = cam;
        PlayerSingleton<PlayerMovement>.Instance = new GameObject("Movement").AddComponent<PlayerMovement>();
        Frames(5);
    }

    public static void Stop()
    {
        Mod.OnDeinitializeMelon();
        MelonPreferences.Save();
    }

    // One action, then a few frames as a player's would be. False on quit.
    public static bool Act(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        string verb = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1] : "";
        switch (verb)
        {
            case "look":
                // At nobody turns to the empty street behind.
                Eye.transform.forward = Town.TryGetValue(arg.Trim(), out var n)
                    ? Norm(n.transform.position + Vector3.up * 1.65f - Eye.transform.position)
                    : new Vector3(0, 0, -1);
                break;
            case "press":
                var k = Key(arg);
                Input.Pressed.Add(k); Input.Held.Add(k); Input.inputString = Typed(k);
                Frames(1);
                Input.Held.Remove(k);
                break;
            case "hold": { var h = Key(arg); Input.Pressed.Add(h); Input.Held.Add(h); break; }
            case "release": Input.Held.Remove(Key(arg)); break;
            case "type": Input.inputString = arg; break;
            case "wait": Frames((int)(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / Step)); break;
            case "save": Singleton<SaveManager>.Instance.onSaveStart.Invoke(); Console.WriteLine("[game] saved"); break;
            case "menu": SceneManager.LoadScene("Menu"); Player.Local = null; Console.WriteLine("[game] back to the main menu"); break;
            case "load": Console.WriteLine("[game] loading the save"); Load(); break;
            case "quit": return false;
            case "": break;
            default: Console.WriteLine("[game] unknown action: " + line); break;
        }
        Frames(5);
        return true;
    }

    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name.Trim(), true);

    // What the key puts into Input.inputString, as the engine does.
    static string Typed(KeyCode k) =>
        k >= KeyCode.A && k <= KeyCode.Z ? ((char)('a' + (k - KeyCode.A))).ToString()
        : k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9 ? ((char)('0' + (k - KeyCode.Alpha0))).ToString()
        : k == KeyCode.Space ? " " : k == KeyCode.Return ? "\n" : k == KeyCode.Backspace ? "\b" : "";

    static Vector3 Norm(Vector3 v) => v / v.magnitude;

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            if (RealTime)
            {
                double now = Wall.Elapsed.TotalSeconds;
                if (_due > now) Thread.Sleep(TimeSpan.FromSeconds(_due - now));
                _due = Math.Max(_due, now) + Step;
            }
            Time.frameCount++;
            Time.unscaledTime += Step;
            Clock();
            Mod.OnUpdate();
            Mod.OnLateUpdate();
            GUI.Drawn.Clear();
            Mod.OnGUI();
            // The typing box's caret blinks; it isn't a change worth printing.
            var screen = string.Join(" | ", GUI.Drawn.Select(t => t.TrimEnd('_', ' ')));
            if (screen != _screen) { _screen = screen; Console.WriteLine("[screen] " + (screen.Length > 0 ? screen : "(nothing)")); }
            Input.Pressed.Clear();
            Input.inputString = "";
        }
    }

    // One game minute to a second.
    static void Clock()
    {
        var tm = NetworkSingleton<TimeManager>.Instance;
        if ((_minute += Step) < 1f) return;
        _minute -= 1f;
        int t = tm.CurrentTime + 1;
        if (t % 100 == 60) t += 40;
        if (t >= 2400) { t = 0; tm.ElapsedDays++; tm.CurrentDay = (EDay)(((int)tm.CurrentDay + 1) % 7); }
        tm.CurrentTime = t;
        tm.IsNight = t >= 1800 || t < 600;
    }
}
