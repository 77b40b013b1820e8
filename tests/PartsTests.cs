/*
 * Unit tests that pin down the mod's rules one piece at a time: text parsing and formatting, the
 * NPC mood and memory model, per-person traits, prompt assembly, AI settings and reply cleanup,
 * speech splitting and timing, PCM conversion, preference clamping, role lookup, save-bound data,
 * the typing box and speech recognition. Most tests feed literal inputs to static helpers and
 * compare the output. Tests that change shared preferences through Town.Pref put the defaults back
 * in finally blocks, so other tests see the same values. Several read Town.StartLog before
 * touching any setting.
 */
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Police;
using StreetTalkMod;
using UnityEngine;

// The rules the jobs rest on, part by part.
public class UtteranceTests
{
    [Fact]
    public void Parse_ExpandsShorthand_AndFindsQuestionsWithoutMarks()
    {
        Assert.Equal(" i am going to go i do not know ", Utterance.Parse("I'm gonna go, idk").Norm);
        // A leading question word marks a question even without a question mark, but "is good"
        // must not count as one.
        Assert.True(Utterance.Parse("what is your name").Question);
        Assert.True(Utterance.Parse("are you okay").Question);
        Assert.False(Utterance.Parse("is good").Question);
    }

    [Fact]
    public void WithoutGreeting_AndAfter()
    {
        // The greeting "Hey there bro," is stripped and reported through the out flag, and the
        // rest still counts as a question.
        var u = Utterance.Parse("Hey there bro, how are you?").WithoutGreeting(out bool greeted);
        Assert.True(greeted);
        Assert.Equal(" how are you ", u.Norm);
        Assert.True(u.Question);
        // After returns the lowercased text after the first matching phrase, without its final
        // period, and returns null when no phrase occurs.
        Assert.Equal("alex", Utterance.Parse("My name is Alex.").After("call me", "my name is"));
        Assert.Null(Utterance.Parse("hello").After("my name is"));
    }
}

public class WordsTests
{
    [Fact]
    public void Clock_Tidy_Title_Short()
    {
        // Clock reads an HHMM integer: 1730 becomes 5:30 PM, 0 becomes 12:00 AM, and the noon hour
        // 1205 stays PM.
        Assert.Equal("5:30 PM", Words.Clock(1730));
        Assert.Equal("12:00 AM", Words.Clock(0));
        Assert.Equal("12:05 PM", Words.Clock(1205));
        // Tidy drops spaces before punctuation, collapses runs of spaces and stacked marks, and
        // capitalises the first letter.
        Assert.Equal("Sure.", Words.Tidy("sure , ."));
        Assert.Equal("Hey, you there.", Words.Tidy("hey,   you  there ."));
        Assert.Equal("Harbor Street", Words.Title("harbor street"));
        // Short keeps the first n words and turns null into an empty string.
        Assert.Equal("fix my old", Words.Short("fix my old car today", 3));
        Assert.Equal("", Words.Short(null, 3));
    }
}

public class MindTests
{
    static Mind Plain(Situation s)
    {
        // Pinning Warm and Grumpy keeps the mood baselines below from depending on those two
        // generated traits.
        var t = Traits.For(s); t.Warm = 0.5f; t.Grumpy = 0;
        return new Mind { Id = s.Id, T = t, D = new MindData() };
    }

    [Fact]
    public void Baseline_TownieLateAtNight_IsInAWorseMood()
    {
        var s = new Situation { Id = "late", Role = Role.Townie }; var m = Plain(s);
        float day = m.Baseline(s);
        // Late at night a townie's baseline drops by exactly 0.15, while a cop's baseline ignores
        // LateNight.
        s.LateNight = true;
        Assert.Equal(day - 0.15f, m.Baseline(s), 3);
        s.Role = Role.Cop;
        Assert.Equal(day, m.Baseline(s), 3);
    }

    [Fact]
    public void Settle_StartsAtBaseline_ThenFadesFearFasterThanAnnoyance()
    {
        var s = new Situation { Id = "settle" }; var m = Plain(s);
        // Settle works from Time.unscaledTime. Its first call snaps Mood to the baseline, and
        // after 100 more seconds fear has faded further than annoyance while mood is still above
        // the baseline.
        Time.unscaledTime += 1;
        m.Mood = 0.9f; m.Settle(s);
        Assert.Equal(m.Baseline(s), m.Mood, 3);
        m.Mood = 1; m.Fear = 1; m.Annoy = 1;
        Time.unscaledTime += 100; m.Settle(s);
        Assert.True(m.Fear < m.Annoy);
        Assert.True(m.Mood < 1 && m.Mood > m.Baseline(s));
    }

    [Fact]
    public void Familiarity_FromRelationTalksAndRole()
    {
        // A known person with Rel 0.5 rates 2, a stranger rates 0 even at Rel 0.8, and a recruited
        // dealer rates 1.
        var s = new Situation { Id = "fam", Known = true, Rel = 0.5f }; var m = Plain(s);
        Assert.Equal(2, m.Familiarity(s));
        s.Known = false; s.Rel = 0.8f;
        Assert.Equal(0, m.Familiarity(s));
        s.Role = Role.Dealer; s.Recruited = true;
        Assert.Equal(1, m.Familiarity(s));
    }

    [Fact]
    public void Emotion_FearBeforeAnnoyanceBeforeMood()
    {
        var m = Plain(new Situation { Id = "emo" });
        // A neutral mind has no emotion. Fear outranks annoyance, which outranks mood, even when
        // annoyance is the larger value.
        Assert.Null(m.Emotion());
        m.Mood = 0.3f; Assert.Equal("Happy", m.Emotion());
        m.Annoy = 0.5f; Assert.Equal("Annoyed", m.Emotion());
        m.Fear = 0.6f; m.Annoy = 0.9f; Assert.Equal("Scared", m.Emotion());
    }

    [Fact]
    public void Remember_Fact_Topic_KeepTheirLimits()
    {
        var m = Plain(new Situation { Id = "mem" });
        // Recent keeps only the last 8 exchanges, so after ten the oldest kept is "hi 2", while
        // Talks still counts all ten.
        for (int i = 0; i < 10; i++) m.Remember("hi " + i, "yo", 3);
        Assert.Equal(8, m.D.Recent.Count);
        Assert.Equal("hi 2", m.D.Recent[0].You);
        Assert.Equal(10, m.D.Talks);

        // A second "job" replaces the first, a "like" repeated with different case is stored once,
        // and the total stays at 10 facts.
        m.Fact("job", "a cook", 1); m.Fact("job", "a driver", 1);
        m.Fact("like", "Pizza", 1); m.Fact("like", "pizza", 1);
        Assert.Equal("a driver", Assert.Single(m.D.Facts, f => f.Kind == "job").Value);
        Assert.Single(m.D.Facts, f => f.Kind == "like");
        for (int i = 0; i < 12; i++) m.Fact("have", "thing " + i, 1);
        Assert.Equal(10, m.D.Facts.Count);

        // A topic longer than 30 characters is ignored. Repeats count up, and with 25 distinct
        // topics only 24 remain, still including "cars" at 2 and the newest "t23".
        m.Topic(new string('x', 31));
        Assert.Empty(m.D.Topics);
        m.Topic("cars"); m.Topic("cars");
        for (int i = 0; i < 24; i++) m.Topic("t" + i);
        Assert.Equal(24, m.D.Topics.Count);
        Assert.Equal(2, m.D.Topics["cars"]);
        Assert.True(m.D.Topics.ContainsKey("t23"));
    }
}

public class TraitsTests
{
    [Fact]
    public void For_IsTheSamePersonEveryTime()
    {
        // The seed comes from the id regardless of case, so the same id gives the same traits and
        // a different id gives a different seed.
        var a = Traits.For(new Situation { Id = "Nora_Quinn" });
        var b = Traits.For(new Situation { Id = "nora_quinn" });
        Assert.Equal(a.Seed, b.Seed);
        Assert.Equal((a.Warm, a.Hobby, a.Job, a.Pet), (b.Warm, b.Hobby, b.Job, b.Pet));
        Assert.NotEqual(a.Seed, Traits.For(new Situation { Id = "otto_berg" }).Seed);
        // No id: the full name keys them.
        Assert.Equal(Traits.Hash("Otto Berg"), Traits.For(new Situation { Full = "Otto Berg" }).Seed);
    }

    [Fact]
    public void Cast_AppliesBios_AndTalksInTheThirdPerson()
    {
        var t = Traits.For(new Situation { Id = "pf_fighter_petrov", Role = Role.Fighter });
        Assert.Equal(0.05f, t.Chatty);
        Assert.NotNull(t.Bio);
        Assert.Equal("Big Earl is tired and Big Earl hits him", Cast.ThirdPerson("I'm tired and I hit him", "Big Earl"));
    }
}

public class PromptTests
{
    [Fact]
    public void Build_SheetAndLastSevenExchanges()
    {
        var s = new Situation { Id = "pr", First = "Ann", Full = "Ann Lee", Clock = 1730, Day = "Monday" };
        var m = new Mind { Id = s.Id, T = Traits.For(s), D = new MindData() };
        for (int i = 0; i < 8; i++) m.Remember("line " + i, "reply " + i, 0);
        m.Fact("plan", "fix your car", 0);
        var ask = Prompt.Build(7, s, m, "hello");
        Assert.Equal(7, ask.Ticket);
        Assert.Equal(15, ask.Turns.Count);
        Assert.Equal((true, "line 1"), ask.Turns[0]);
        Assert.Equal((true, "hello"), ask.Turns[^1]);
        Assert.StartsWith("You are Ann Lee, ", ask.System);
        Assert.Contains("It's 5:30 PM on Monday.", ask.System);
        Assert.Contains("They told you before that they were going to fix your car.", ask.System);
    }
}

public class AiTests
{
    [Fact]
    public void Parse_TakesEachProvidersSpellings()
    {
        // Parse trims the input and accepts aliases for each provider. "local" maps to Ollama but
        // "local server" falls to Off, so the whole string has to match.
        Assert.Equal(Ai.Provider.Claude, Ai.Parse(" Anthropic "));
        Assert.Equal(Ai.Provider.OpenAI, Ai.Parse("ChatGPT"));
        Assert.Equal(Ai.Provider.Ollama, Ai.Parse("local"));
        Assert.Equal(Ai.Provider.Custom, Ai.Parse("LM Studio"));
        Assert.Equal(Ai.Provider.Off, Ai.Parse("local server"));
    }

    [Fact]
    public void Configured_NeedsAKeyOrAUrl()
    {
        _ = Town.StartLog;
        try
        {
            // In Claude mode a 5-character key does not count as configured but a 20-character one
            // does; Custom mode needs a non-empty URL instead.
            Town.Pref("AIMode", "Claude"); Town.Pref("AIKey", "short");
            Assert.False(Ai.Configured);
            Town.Pref("AIKey", new string('k', 20));
            Assert.True(Ai.Configured);
            Town.Pref("AIMode", "Custom"); Town.Pref("AIUrl", "");
            Assert.False(Ai.Configured);
            Town.Pref("AIUrl", "http://127.0.0.1:1234");
            Assert.True(Ai.Configured);
        }
        finally { Town.Pref("AIMode", "Off"); Town.Pref("AIKey", ""); Town.Pref("AIUrl", ""); }
    }

    [Fact]
    public void ChatUrl_AndClean()
    {
        // ChatUrl trims a trailing slash, adds "/v1" when it is missing, and leaves a full
        // chat/completions path alone.
        Assert.Equal("http://h:1234/v1/chat/completions", Ai.ChatUrl("http://h:1234/"));
        Assert.Equal("http://h/v1/chat/completions", Ai.ChatUrl("http://h/v1"));
        Assert.Equal("http://h/x/chat/completions", Ai.ChatUrl("http://h/x/chat/completions"));
        // Clean removes the think block, the "Ann Lee:" prefix, the quotes, "*waves*", "(sighs)"
        // and the space before the comma. It keeps "(Harbor Street)" and stops after three
        // sentences, so "Again." is dropped. A think block that never closes gives null.
        Assert.Equal("Hello there, fine day (Harbor Street). Go. Now.",
            Ai.Clean("<think>plan</think>Ann Lee: \"*waves* Hello there , (sighs) fine day (Harbor Street). Go. Now. Again.\"", "Ann", "Ann Lee"));
        Assert.Null(Ai.Clean("<think>never finished", "Ann", "Ann Lee"));
    }
}

public class TalkTests
{
    [Fact]
    public void Split_KeepsNumbersAndEllipses_AndPacksGroups()
    {
        // The decimal in 3.5 and the ellipsis do not split a sentence. With a limit of 20 the text
        // packs into two groups of 19 characters each, while a limit of 110 keeps "A. B. C" whole.
        Assert.Equal(new[] { "It costs 3.5 bucks.", "Wait... what? Fine!" }, Talk.Split("It costs 3.5 bucks. Wait... what? Fine!", 20));
        Assert.Equal(new[] { "A. B. C" }, Talk.Split("A. B. C", 110));
        Assert.Empty(Talk.Split("", 10));
    }

    [Fact]
    public void Estimate_CountsWordsAndPauses_WithinLimits()
    {
        // Empty text takes 1 second and "Hi" 1.2. Three words at 2.6 words per second plus the two
        // pause amounts for the comma and stop come to about 1.81, and 200 words are capped at 20
        // seconds.
        Assert.Equal(1f, Talk.Estimate("", 0));
        Assert.Equal(1.2f, Talk.Estimate("Hi", 0));
        Assert.Equal(3 / 2.6f + 0.36f + 0.3f, Talk.Estimate("Hello there, friend.", 0), 3);
        Assert.Equal(20f, Talk.Estimate(string.Join(" ", Enumerable.Repeat("word", 200)), 0));
    }
}

public class MouthTests
{
    [Fact]
    public void Samples_ConvertsWithGainAndFades()
    {
        var pcm = new byte[16];
        for (int i = 0; i < 8; i++) { pcm[2 * i] = 0x00; pcm[2 * i + 1] = 0x40; }   // 16384
        // The data is 16-bit mono, so 16 bytes become 8 samples. Full samples come to 16384/32768
        // = 0.5, and the first and last are faded to 0 with 0.25 on the way in.
        var f = Mouth.Samples(pcm, 16, 1, 1f);
        Assert.Equal(8, f.Length);
        Assert.Equal(0f, f[0]);
        Assert.Equal(0.25f, f[1], 3);
        Assert.Equal(0.5f, f[4], 3);
        Assert.Equal(0f, f[7]);
        Assert.Equal(1f, Mouth.Samples(pcm, 16, 1, 5f)[4]);   // gain capped at 2, then clipped
        // Unsigned 8-bit data maps 128 to 0 and 0 to -1.
        Assert.Equal(new[] { 0f, -1f }, Mouth.Samples(new byte[] { 128, 0 }, 8, 1, 1f));
    }
}

public class SettingsTests
{
    public SettingsTests() { _ = Town.StartLog; }

    [Fact]
    public void Clamps()
    {
        try
        {
            // Range is clamped to 3..15, the AI timeout to at least 3 and the volume to at most 2.
            Town.Pref("Range", 20f); Assert.Equal(15f, Settings.Range);
            Town.Pref("Range", 1f); Assert.Equal(3f, Settings.Range);
            Town.Pref("AITimeout", 0f); Assert.Equal(3f, Settings.AiTimeout);
            Town.Pref("VoiceVolume", 5f); Assert.Equal(2f, Settings.Volume);
        }
        finally { Town.Pref("Range", 7f); Town.Pref("AITimeout", 10f); Town.Pref("VoiceVolume", 1f); }
    }

    [Fact]
    public void ChatKey_NamesMouseButtonsAsPlayersDo()
    {
        try
        {
            // Players count mouse buttons from 1, so "Mouse4" and "mouse5" map to Unity's Mouse3
            // and Mouse4. A blank name gives None.
            Town.Pref("VoiceChatKey", "Mouse4"); Assert.Equal(KeyCode.Mouse3, Settings.ChatKey);
            Town.Pref("VoiceChatKey", "mouse5"); Assert.Equal(KeyCode.Mouse4, Settings.ChatKey);
            Town.Pref("VoiceChatKey", " v "); Assert.Equal(KeyCode.V, Settings.ChatKey);
            Town.Pref("VoiceChatKey", " "); Assert.Equal(KeyCode.None, Settings.ChatKey);
        }
        finally { Town.Pref("VoiceChatKey", ""); }
    }

    [Fact]
    public void TalkKey_MovesOffTOnce()
    {
        try
        {
            // While TalkKeyMoved is false, Create moves a T talk key to Z. After that, setting T
            // again sticks on the next Create.
            Town.Pref("TalkKey", " t "); Town.Pref("TalkKeyMoved", false);
            Settings.Create();
            Assert.Equal(KeyCode.Z, Settings.TalkKey);
            Town.Pref("TalkKey", "T");
            Settings.Create();
            Assert.Equal(KeyCode.T, Settings.TalkKey);
        }
        finally { Town.Pref("TalkKey", "Z"); }
    }
}

public class PeopleTests
{
    static NPC Npc<T>(string id, string last = "") where T : NPC, new()
    {
        // The NPC gets the component of type T on a new GameObject, with its ID and LastName set.
        var n = new GameObject(id).AddComponent<T>();
        n.ID = id; n.LastName = last;
        return n;
    }

    [Fact]
    public void RoleOf_IdThenLastNameThenClassThenCustomer()
    {
        // The role is checked by id prefix, then by last name (a PoliceOfficer named Rojo is a Los
        // Rojos rival), then by class, then by a Customer component, with Townie as the fallback.
        // The "bs_" prefix sets the home out value to Bayside.
        Assert.Equal(Role.Fighter, People.RoleOf(Npc<NPC>("pf_fighter_x"), out var kind, out _));
        Assert.Equal("fighter", kind);
        Assert.Equal(Role.Staff, People.RoleOf(Npc<NPC>("club_bouncer_2"), out kind, out _));
        Assert.Equal("bouncer", kind);
        Assert.Equal(Role.Rival, People.RoleOf(Npc<PoliceOfficer>("x", "Rojo"), out kind, out _));
        Assert.Equal("Los Rojos", kind);
        Assert.Equal(Role.Cop, People.RoleOf(Npc<PoliceOfficer>("cop"), out _, out _));
        Assert.Equal(Role.Dealer, People.RoleOf(Npc<Dealer>("d"), out _, out _));
        var c = Npc<NPC>("c"); c.gameObject.AddComponent<Customer>();
        Assert.Equal(Role.Customer, People.RoleOf(c, out _, out _));
        Assert.Equal(Role.Townie, People.RoleOf(Npc<NPC>("bs_joe"), out _, out var home));
        Assert.Equal("Bayside", home);
    }
}

public class FybCommonTests
{
    public FybCommonTests() { _ = Town.StartLog; }

    [Fact]
    public void Keys_Parse()
    {
        // Keys.Parse trims the name and ignores case, and maps one digit to its Alpha key. Empty,
        // multi-digit and unknown names return the fallback.
        Assert.Equal(KeyCode.V, Keys.Parse("v", KeyCode.None));
        Assert.Equal(KeyCode.CapsLock, Keys.Parse(" capslock ", KeyCode.None));
        Assert.Equal(KeyCode.Alpha5, Keys.Parse("5", KeyCode.None));
        Assert.Equal(KeyCode.Y, Keys.Parse("", KeyCode.Y));
        Assert.Equal(KeyCode.Y, Keys.Parse("12", KeyCode.Y));
        Assert.Equal(KeyCode.Y, Keys.Parse("nonsense", KeyCode.Y));
    }

    [Fact]
    public void Data_GoesWithTheSave_AndComesBackOnLoad()
    {
        int loaded = 0, unloaded = 0;
        void L() => loaded++; void U() => unloaded++;
        Town.Fresh();
        FortifyApi.AfterLoad += L; FortifyApi.Unloaded += U;
        try
        {
            // The value set before saving is gone once the game is back at the menu, and Unloaded
            // fires once. It returns after a load, and AfterLoad fires once.
            FortifyApi.SetData("test", "kept");
            Singleton<SaveManager>.Instance.onSaveStart.Invoke();
            Town.Run("menu");
            Assert.Equal(1, unloaded);
            Assert.Null(FortifyApi.GetData("test"));
            Town.Run("load");
            Assert.Equal(1, loaded);
            Assert.Equal("kept", FortifyApi.GetData("test"));
        }
        finally { FortifyApi.AfterLoad -= L; FortifyApi.Unloaded -= U; }
    }

    [Fact]
    public void OpenBox_KeepsTheTalkAndTypeKeysFromActing()
    {
        Town.Fresh();
        // With the typing box open, holding Z does not start listening and the player cannot move.
        // A Y press is typed into the box as "y" instead of closing it.
        Town.Run("look Nora", "press Y", "hold Z");
        Assert.False(Talk.Listening);
        Assert.False(PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance.CanMove);
        Town.Run("release Z", "type hi", "press Y");
        Assert.Equal("hiy", Talk.TypeText);
        // Escape closes it, and Y the very next frame still doesn't open it again.
        Input.Pressed.Add(KeyCode.Escape); Game.Frames(1);
        Input.Pressed.Add(KeyCode.Y); Game.Frames(1);
        Assert.False(Talk.TypingOpen);
        Assert.True(PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance.CanMove);
    }
}

public class SpeechTests
{
    [Fact]
    public void Mask_SetsReservedAndEventBits()
    {
        // Bits 30 and 33 are always set, and each event number passed in adds its own bit.
        Assert.Equal((1UL << 30) | (1UL << 33), SapiNative.Mask());
        Assert.Equal((1UL << 30) | (1UL << 33) | (1UL << 38) | (1UL << 50), SapiNative.Mask(38, 50));
    }

    [Fact]
    public void Listen_WithoutRecognizer_AnswersWithTheReason()
    {
        _ = Town.StartLog;
        // The test waits up to 5 seconds for recognition state 3, which this test expects when no
        // recognizer is available. A Listen with that ticket then returns a failed Heard carrying
        // the RecoError text.
        Assert.True(SpinWait.SpinUntil(() => Speech.RecoState == 3, 5000));
        Speech.Listen(4242);
        Heard h = null;
        Assert.True(SpinWait.SpinUntil(() => Speech.HeardQueue.TryDequeue(out h) && h.Ticket == 4242, 5000));
        Assert.True(h.Failed);
        Assert.Equal(Speech.RecoError, h.Error);
        Assert.False(string.IsNullOrEmpty(h.Error));
    }
}
