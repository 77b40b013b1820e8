/*
 * Runs the whole mod end to end through the Town test host, which plays scripted commands such as
 * look, press, hold, type, wait, save, menu and load, and returns what was printed. The tests
 * check the screen text, the stub game's printed effects, the preference file and the per-save
 * data file. Town and Game are static and shared, so every test starts with Town.Fresh, and tests
 * that change a preference or a position put it back in a finally block. The AI tests switch
 * Game.RealTime on and talk to FakeAi, a small HTTP server on a free loopback port that answers
 * both the Ollama and the chat-completions request shapes.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using StreetTalkMod;
using UnityEngine;

// One test a job, through TalkCore as the example's host drives it.
public class JobTests
{
    [Fact]
    public void Start_CreatesPreferencesStartsSpeechAndLogs()
    {
        Assert.Contains("Street Talk loaded. Look at someone and hold Z to talk with your voice, or press Y to type.", Town.StartLog);
        var cfg = File.ReadAllText(Path.Combine(Town.UserData, "MelonPreferences.cfg"));
        Assert.Contains("[StreetTalk]", cfg);
        Assert.Contains("TalkKey = \"Z\"", cfg);
        Assert.Contains("AIMode = \"Off\"", cfg);
        // The speech worker ran and told why Windows speech isn't here.
        Assert.True(SpinWait.SpinUntil(() => Speech.TtsTried, 5000));
        Assert.Contains("The Windows voices couldn't start", Town.StartLog + Town.Run("wait 0.2"));
    }

    [Fact]
    public void Hint_NamesWhoIsLookedAt()
    {
        Town.Fresh();
        Assert.Contains("[Z] Hold to talk to Nora      [Y] Type to Nora", Town.Run("look Nora"));
        // Looking at Otto gives no hint naming him, even after a second.
        Assert.DoesNotContain("to Otto", Town.Run("look Otto", "wait 1"));
    }

    [Fact]
    public void TypedLine_IsAnswered()
    {
        Town.Fresh();
        var o = Town.Say("Nora", "tell me a joke");
        Assert.Contains("[screen] Say something to Nora", o);
        Assert.Contains("[turn] Nora turns to face you", o);
        Assert.Contains("You: tell me a joke", o);
        Assert.Matches(@"\[bubble\] Nora: \w", o);
        Assert.Contains("| Nora: ", o);
        Assert.Contains("[face] Nora looks Happy", o);
        Assert.Contains("[voice] Nora: ", o);
    }

    [Fact]
    public void TypedTalk_CancelEmptyNobodyTooFarWalkedOff()
    {
        Town.Fresh();
        // Escape cancels the typed "hi" and a Return on an empty box sends nothing, so no "You:"
        // line appears.
        Assert.DoesNotContain("You:", Town.Run("look Nora", "press Y", "type hi", "press Escape", "press Y", "press Return", "wait 1"));
        Assert.Contains("Look at someone close by to talk to them.", Town.Run("look", "press Y"));
        // Nora's position is saved so that the finally block can put her back even if an assert
        // fails.
        var nora = Game.Town["Nora"]; var at = nora.transform.position;
        try
        {
            Town.Run("look Nora", "press Y");
            // Moved 13 away before the line is sent, she is too far to hear; moved 30 away while
            // the box is open, the talk ends on its own within half a second.
            nora.transform.position = new Vector3(0, 0, 13);
            Assert.Contains("Nora is too far away to hear you.", Town.Run("type hi", "press Return"));
            nora.transform.position = at;
            Town.Run("look Nora", "press Y");
            nora.transform.position = new Vector3(0, 0, 30);
            Assert.Contains("They walked off.", Town.Run("wait 0.5"));
        }
        finally { nora.transform.position = at; }
    }

    [Fact]
    public void ReplyGenerator_TakesNamesAndPlans()
    {
        Town.Fresh();
        Assert.Contains("Sam", Town.Say("Nora", "I am Sam"));
        Town.Say("Nora", "I'm going to fix my car");
        var m = Minds.Get(People.Read(Game.Town["Nora"]));
        Assert.Equal("Sam", m.D.PlayerName);
        Assert.Equal("fix your car", m.LatestFact("plan").Value);
    }

    [Fact]
    public void VoiceTalk_WithoutWindowsSpeech_TellsToType()
    {
        Town.Fresh();
        // Waits up to five seconds for Speech.RecoState to reach 3 before holding the talk key.
        Assert.True(SpinWait.SpinUntil(() => Speech.RecoState == 3, 5000));
        var o = Town.Run("look Nora", "hold Z", "wait 1", "release Z", "wait 1");
        Assert.Contains("Windows speech recognition isn't available", o);
        Assert.Contains("Press Y to type instead.", o);
    }

    [Fact]
    public void SpokenReplies_FallBackToBubblesAndGameSounds()
    {
        Town.Fresh();
        Assert.True(SpinWait.SpinUntil(() => Speech.TtsTried, 5000));
        // With no text-to-speech, replies go to bubbles plus the game's own voice lines; turning
        // GameSounds off leaves only the bubbles.
        Assert.False(Speech.TtsReady);
        var o = Town.Say("Benji", "hello");
        Assert.Contains("[bubble] Benji: ", o);
        Assert.Contains("[voice] Benji: ", o);
        Town.Pref("GameSounds", false);
        try
        {
            o = Town.Say("Benji", "how is business");
            Assert.Contains("[bubble] Benji: ", o);
            Assert.DoesNotContain("[voice]", o);
        }
        finally { Town.Pref("GameSounds", true); }
    }

    [Fact]
    public void AiReplies_OllamaAndChatCompletions()
    {
        Town.Fresh();
        using var ai = new FakeAi();
        Game.RealTime = true;
        try
        {
            Town.Pref("AIMode", "Ollama"); Town.Pref("AIUrl", ai.Url);
            var o = Town.Say("Nora", "hello there", 2);
            // The "..." bubble shows first while the request is out, then the server's text
            // replaces it.
            Assert.Contains("[bubble] Nora: ...", o);
            Assert.Contains("[bubble] Nora: Ollama heard you.", o);
            // Ollama mode posts to /api/chat under the given URL. Custom mode appends
            // /chat/completions to its URL, so a URL ending in /v1 is called at
            // /v1/chat/completions.
            Assert.Equal("/api/chat", ai.Paths.Last());
            // The request body carries the NPC's full name in its prompt.
            Assert.Contains("You are Nora Quinn", ai.Bodies.Last());

            Town.Pref("AIMode", "Custom"); Town.Pref("AIUrl", ai.Url + "/v1");
            Assert.Contains("[bubble] Nora: Completions heard you.", Town.Say("Nora", "how are things", 2));
            Assert.Equal("/v1/chat/completions", ai.Paths.Last());
        }
        finally { Town.Pref("AIMode", "Off"); Town.Pref("AIUrl", ""); Game.RealTime = false; }
    }

    [Fact]
    public void AiReplies_FailureFallsBackToBuiltIn()
    {
        Town.Fresh();
        Game.RealTime = true;
        try
        {
            // The test expects this URL to be unreachable, giving the failure message. The bubble
            // pattern's lookahead then rejects the "..." placeholder, so a real built-in line must
            // show.
            Town.Pref("AIMode", "Ollama"); Town.Pref("AIUrl", "http://127.0.0.1:9");
            var o = Town.Say("Nora", "nice weather today", 2);
            Assert.Contains("AI reply failed: couldn't reach the AI", o);
            Assert.Matches(@"\[bubble\] Nora: (?!\.\.\.)\w", o);
        }
        finally { Town.Pref("AIMode", "Off"); Town.Pref("AIUrl", ""); Game.RealTime = false; }
    }

    [Fact]
    public void Memory_SurvivesSaveAndLoad()
    {
        Town.Fresh();
        Town.Say("Nora", "My name is Sam");
        // Save writes the data file into the save folder, menu leaves the game, and load enters it
        // again, so the name has to come back from the file on disk.
        Town.Run("save", "menu", "load");
        Assert.True(File.Exists(Path.Combine(Town.UserData, "Saves", "SaveGame_1", "StreetTalk.json")));
        Assert.Contains("Sam", Town.Say("Nora", "what is my name"));
    }

    [Fact]
    public void DevCommands()
    {
        Town.Fresh();
        Town.Pref("DevKeys", true);
        try
        {
            // With DevKeys on and nobody looked at, pressing Y still opens a box for developer
            // commands.
            Assert.Contains("Developer command", Town.Run("look", "press Y"));
            Assert.Contains("Dev commands: /selftest", Town.Run("type /what", "press Return"));
            Assert.Contains("Nora is now angry.", Town.Run("look Nora", "press Y", "type /mood angry", "press Return"));
            Assert.Contains("Nora Quinn (id nora_quinn", Town.Run("press Y", "type /info", "press Return"));
            Assert.Contains("AI replies aren't set up: off.", Town.Run("press Y", "type /aitest", "press Return"));
            Assert.Contains("Nora forgot everything about you.", Town.Run("press Y", "type /forget", "press Return"));
        }
        finally { Town.Pref("DevKeys", false); }
    }

    [Fact]
    public void Menu_EndsConversations_AndLoadBringsHintsBack()
    {
        Town.Fresh();
        foreach (var line in new[] { "hello", "how is business", "thanks" }) Town.Say("Benji", line);
        // Talking with Benji turns the hints off and makes him face the player; going to the menu
        // ends the talk, and loading brings the hint back.
        Assert.False(Talk.HintsWanted);
        Assert.True(Game.Town["Benji"].Behaviour.FaceTargetBehaviour.Enabled);
        Assert.Contains("[screen] (nothing)", Town.Run("menu"));
        Assert.False(Game.Town["Benji"].Behaviour.FaceTargetBehaviour.Enabled);
        Assert.Contains("Hold to talk to Benji", Town.Run("load", "look Benji"));
    }
}

// An AI server on this machine for the test: Ollama's /api/chat and the chat-completions shape.
sealed class FakeAi : IDisposable
{
    readonly HttpListener _http = new();
    public readonly List<string> Paths = new(), Bodies = new();
    public string Url { get; }

    public FakeAi()
    {
        // Starting a TcpListener on port 0 lets the system pick a free port, which is read and
        // then released for HttpListener to take.
        var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0); l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        Url = "http://127.0.0.1:" + port;
        _http.Prefixes.Add(Url + "/");
        _http.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (_http.IsListening)
        {
            HttpListenerContext c;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { c = await _http.GetContextAsync(); } catch { return; }
            var body = new StreamReader(c.Request.InputStream).ReadToEnd();
            // Serve runs on a pool thread while the test reads these lists, so entries are added
            // under a lock.
            lock (Paths) { Paths.Add(c.Request.Url.AbsolutePath); Bodies.Add(body); }
            // Any path other than /api/chat gets the chat-completions shape, with the text under
            // choices[0].message.content.
            var json = c.Request.Url.AbsolutePath == "/api/chat"
                ? "{\"message\":{\"role\":\"assistant\",\"content\":\"Ollama heard you.\"}}"
                : "{\"choices\":[{\"message\":{\"role\":\"assistant\",\"content\":\"Completions heard you.\"}}]}";
            var b = Encoding.UTF8.GetBytes(json);
            c.Response.ContentType = "application/json";
            c.Response.OutputStream.Write(b);
            // Closing the response sends it and ends the request for the client.
            c.Response.Close();
        }
    }

    public void Dispose() => _http.Close();
}
