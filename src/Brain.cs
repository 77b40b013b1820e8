/*
 * Turns one line the player types to a character into a reply and an emotion, using ordered rules
 * over the parsed Utterance, the character's Mind and its Situation. Respond runs Think, a
 * first-match cascade that may change mood, fear, annoyance and warmth. Dress may then add a
 * greeting, gossip, a follow-up question or a small thought, and Finish restyles and shortens the
 * text. Line variety comes from Pick, which checks each line's key against the mind's recent keys
 * and a global history of the last 14. Fill drops templates whose placeholders have no data. When
 * a character asks something, Mind.Pending makes the player's next line be read first as its
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace StreetTalkMod;

/// <summary>
/// The conversation brain: deterministic rules over a typed Utterance, filled
/// with varied lines and a little pragmatic memory. No network.
///
/// Order focuses on what the player says: lines that actually parse are
/// answered before reactions that barely depend on the question.
/// </summary>
internal static class Brain
{
    /// <summary>
    /// One generator shared by every character; Respond hands it to each Ctx, so all random choices
    /// in a reply come from this stream.
    /// </summary>
    private static readonly Random Rng = new();
    /// <summary>
    /// Line keys used most recently by any character, capped at 14 in Use; Pick skips these on its
    /// first pass, so two people nearby don't say the same line in a row.
    /// </summary>
    private static readonly Queue<string> GlobalUsed = new();

    // recent insults by npc, for the walk-away beat
    private static readonly Dictionary<string, List<float>> InsultTimes = new();
    /// <summary>
    /// Time each character last told a joke, keyed by mind Id; laughter within 25 seconds of it
    /// gets the pleased "laughed" reaction instead of the plain one.
    /// </summary>
    private static readonly Dictionary<string, float> JokeAt = new();

    // npcs that already asked here once (suspicion only asks once)
    private static readonly HashSet<string> AskedNameOnce = new();

    /// <summary>
    /// Cache for TownNames, reloaded when older than 60 seconds.
    /// </summary>
    private static Dictionary<string, string> _names;
    /// <summary>
    /// Starting far in the past makes the first age check fail at once, on top of the null check.
    /// </summary>
    private static float _namesAt = -100f;

    /// <summary>
    /// Phrases matched with u.Any. Think tests them before insults, so "i will kill you, idiot" is
    /// handled as a threat, and Statement ignores a plan that contains one.
    /// </summary>
    private static readonly string[] ThreatPhrases =
    {
        "kill you", "hurt you", "shoot you", "beat you", "punch you", "stab you",
        "rob you", "mug you", "smack you", "slap you", "choke you", "end you",
        "murder you", "break your", "give me your money", "give me your wallet",
        "give me your stuff", "give me your cash", "hand it over", "hand over your",
        "you are dead", "you are going to die", "watch your back", "i will find you",
        "hands up", "i have a gun", "i got a gun", "i will kill", "i am going to kill",
        "you are next", "or else", "run while you can", "i will hurt",
        "i am going to hurt", "beat you up", "kick your", "your money or",
    };

    /// <summary>
    /// Any of these phrases counts as an insult aimed at the listener, with no "you" needed.
    /// </summary>
    private static readonly string[] InsultPhrases =
    {
        "shut up", "screw you", "fuck you", "fuck off", "piss off", "go to hell",
        "you suck", "i hate you", "nobody likes you", "drop dead", "eat shit",
        "kiss my", "get lost", "you stink", "you smell",
    };

    /// <summary>
    /// Single insult words; Directed counts one only when it is pointed at the listener, opens the
    /// line, or the line is at most two words.
    /// </summary>
    private static readonly HashSet<string> InsultWords = new()
    {
        "idiot", "stupid", "dumb", "moron", "loser", "ugly", "fat", "jerk", "clown",
        "trash", "garbage", "freak", "weirdo", "creep", "lame", "worthless", "pathetic",
        "dork", "bozo", "dummy", "imbecile", "scum", "idiots", "morons", "bitch", "asshole",
        "dick", "bastard", "prick", "douche", "douchebag", "dipshit", "shithead", "jackass",
        "twat", "cunt", "motherfucker", "retard", "simp", "nerd", "goofy", "clueless",
        "useless", "wimp", "coward", "snitch", "rat",
    };

    /// <summary>
    /// Checked late in Think, after every topic rule, so a swear word only gets the swear reaction
    /// when nothing more specific matched.
    /// </summary>
    private static readonly HashSet<string> SwearWords = new()
    {
        "fuck", "fucking", "shit", "damn", "hell", "crap", "goddamn", "bullshit", "fucked",
        "shitty", "dammit",
    };

    /// <summary>Products the player can name.</summary>
    private static readonly string[] Products =
    {
        "weed", "kush", "marijuana", "meth", "cocaine", "coke", "crack", "shrooms", "mushrooms",
        "drugs", "drug", "dope", "molly", "ecstasy", "mdma", "heroin", "lsd", "dmt", "pcp",
        "angel dust", "product", "pills", "blunt", "joint", "baggie", "stash", "acid", "tabs",
        "edibles", "pre rolls", "pre roll", "vape", "black tar", "blotter",
    };

    /// <summary>
    /// Used by Think and by Opinion to send talk about the police to Police.
    /// </summary>
    private static readonly string[] CopWords =
    {
        "cop", "cops", "police", "officer", "officers", "pig", "pigs", "feds", "fed",
        "detective", "sheriff", "arrest", "arrested", "the law", "five oh",
    };

    /// <summary>
    /// Used only in Opinion: asking what they think of one of these places gives the region like or
    /// dislike lines.
    /// </summary>
    private static readonly string[] RegionWords =
    {
        "northtown", "westville", "downtown", "docks", "the docks", "suburbia", "uptown",
        "bayside", "copper mesa", "hyland point", "hyland",
    };

    /// <summary>
    /// The leading space in the pattern expects Norm to start with a space, as Statement's
    /// StartsWith(" i ") check does. Only the single word after the intro phrase is taken: " my
    /// name is sam lee" captures "sam".
    /// </summary>
    private static readonly Regex RxName = new(@" (?:my name is|call me|the name is|name is|i am called|they call me|people call me|you can call me|it is|i go by) ([a-z]+)");
    /// <summary>
    /// Anchored at both ends with spaces, so it matches only when the whole line is "i am X", "this
    /// is X" or "it is X": " i am sam " matches, " i am sam too " does not.
    /// </summary>
    private static readonly Regex RxIAm = new(@"^ (?:i am|this is|it is) ([a-z]+) $");

    // words that can follow "i am" or "call me" but are not names
    private static readonly HashSet<string> NotNames = new()
    {
        "not", "fine", "good", "okay", "here", "back", "sorry", "tired", "hungry", "bored",
        "ready", "done", "home", "lost", "new", "nobody", "none", "me", "you", "him", "her",
        "no", "yes", "just", "so", "very", "really", "a", "an", "the", "going", "leaving",
        "busy", "great", "awesome", "sad", "happy", "mad", "angry", "high", "drunk", "broke",
        "sick", "scared", "alone", "lonely", "late", "early", "cool", "alright", "well", "on",
        "in", "out", "off", "over", "nice", "your", "his", "her", "kidding", "joking",
        "serious", "rich", "poor", "free", "single", "taken",
    };

    /// <summary>
    /// Used only by BareName, which drops these ordinary words from a one- or two-word reply before
    /// treating what is left as a name.
    /// </summary>
    private static readonly HashSet<string> NotNameWords = new()
    {
        "cop", "cops", "police", "pig", "pigs", "gun", "guns", "weed", "meth", "coke", "cocaine",
        "drugs", "drug", "product", "stuff", "money", "cash", "deal", "deals", "work", "job",
        "jobs", "around", "here", "there", "today", "tonight", "now", "later", "sure", "maybe",
        "nah", "yeah", "yep", "nope", "ok", "okay", "hey", "hi", "hello", "yo", "sup", "bro",
        "man", "dude", "boss", "buddy", "thanks", "thank", "please", "sorry", "what", "huh",
        "why", "who", "nothing", "something", "anything", "everything", "buy", "sell",
        "selling", "buying", "need", "want", "got", "get", "give", "take", "come", "go", "look",
        "see", "help", "stop", "wait", "shut", "up", "lol", "haha", "bye", "later", "cool",
        "nice", "bad", "good", "fine", "great", "town", "street", "car", "house",
    };

    /// <summary>
    /// Captures everything after the plan phrase; Statement keeps at most five words of it.
    /// </summary>
    private static readonly Regex RxPlan = new(@" i (?:am going to|will|am about to|plan to|am planning to|might) (.+)");
    /// <summary>
    /// Matches "i am a" or "i am an" and captures the rest; Statement puts the article back itself
    /// and skips "fan of", "bit" and "little" so other patterns can take those lines.
    /// </summary>
    private static readonly Regex RxIdentity = new(@" i am (?:a|an) (.+)");
    /// <summary>
    /// Captures the place after phrases such as "i live in"; Statement keeps three words and
    /// title-cases them.
    /// </summary>
    private static readonly Regex RxHome = new(@" i (?:am from|live in|live at|live on|live near|live by|stay in|grew up in) (.+)");
    /// <summary>
    /// Captures the workplace or trade after "i work at/in/for/as/with/on"; Statement keeps a
    /// leading a/an/the.
    /// </summary>
    private static readonly Regex RxWork = new(@" i work (?:at|in|for|as|with|on) (.+)");
    /// <summary>
    /// Skips any run of intensifiers and captures the next single word: " i am so very tired" gives
    /// "tired". Statement tries plan, identity and hate first, because "i am" would also catch "i
    /// am a cook" or "i am sick of it".
    /// </summary>
    private static readonly Regex RxFeel = new(@" i (?:am|feel|am feeling|have been|been|am getting) (?:so |really |very |pretty |kind of |sort of |a bit |a little |super |extremely |totally |just |getting )*([a-z]+)");
    /// <summary>
    /// Allows at most one adverb before the verb, so "i really like jazz" matches but "i really
    /// really like jazz" does not.
    /// </summary>
    private static readonly Regex RxLike = new(@" i (?:really |totally |absolutely |kind of |also )?(?:like|love|enjoy|adore|dig|am into|am a fan of|am a big fan of|am obsessed with) (.+)");
    /// <summary>
    /// The negated forms live here, not in RxLike; Statement tries this pattern before RxLike and
    /// RxFeel, so "i am sick of rain" is a dislike, not a feeling.
    /// </summary>
    private static readonly Regex RxHate = new(@" i (?:really |totally |kind of )?(?:hate|dislike|despise|cannot stand|do not like|do not love|am not into|am sick of|am tired of) (.+)");
    /// <summary>
    /// One leading article or possessive is left out of the capture: " i just got a new bike" gives
    /// "new bike", since only one of the optional words is consumed.
    /// </summary>
    private static readonly Regex RxHave = new(@" i (?:have|have got|got|own|bought|found|just got|just bought) (?:a |an |some |the |my |this |new )?(.+)");
    /// <summary>
    /// As with RxHave, one leading article or "to" is dropped: " i want to sleep" captures "sleep".
    /// </summary>
    private static readonly Regex RxWant = new(@" i (?:want|need|would like|wish i had|could use) (?:a |an |some |the |to )?(.+)");

    /// <summary>
    /// Good-feeling words, used by Statement and by the answer to the character's own "how are
    /// you"; a "not" in the answer turns them into a bad answer there.
    /// </summary>
    private static readonly HashSet<string> GoodFeel = new()
    {
        "good", "great", "fine", "okay", "awesome", "amazing", "happy", "excited", "fantastic",
        "wonderful", "blessed", "chill", "relaxed", "alright", "well", "better", "glad",
        "pumped", "stoked", "perfect", "lucky",
    };

    /// <summary>
    /// The feeling sets below are tried in Statement in a fixed order, and only some of them are
    /// stored as a "feel" fact.
    /// </summary>
    private static readonly HashSet<string> TiredFeel = new() { "tired", "sleepy", "exhausted", "beat", "drained", "wiped" };
    private static readonly HashSet<string> SadFeel = new() { "sad", "depressed", "down", "upset", "blue", "miserable", "heartbroken", "unhappy", "crying", "hurt", "stressed" };
    private static readonly HashSet<string> AngryFeel = new() { "angry", "mad", "pissed", "furious", "annoyed", "irritated", "frustrated" };
    private static readonly HashSet<string> HighFeel = new() { "high", "stoned", "baked", "drunk", "wasted", "buzzed", "faded", "lit", "tipsy", "hammered", "blazed", "zooted" };
    private static readonly HashSet<string> ScaredFeel = new() { "scared", "afraid", "nervous", "anxious", "worried", "terrified", "paranoid", "spooked" };

    /// <summary>
    /// A line that opens with one of these is a question back, which drops a pending question
    /// unless it was a name question.
    /// </summary>
    private static readonly HashSet<string> WhWords = new() { "what", "who", "where", "when", "why", "how", "which" };
    /// <summary>
    /// An auxiliary as the first word counts as a question back only with a question mark, more
    /// than two words, and "you" or "your" as the second word: "are you okay?" qualifies.
    /// </summary>
    private static readonly HashSet<string> AuxWords = new()
    {
        "do", "does", "did", "are", "is", "can", "could", "will", "would", "have", "has",
        "were", "was", "should",
    };

    /// <summary>
    /// First words that show a reply to "what do you do" is not a job, such as a question word, a
    /// greeting or an order.
    /// </summary>
    private static readonly HashSet<string> NotAnAnswer = new()
    {
        "you", "your", "what", "why", "how", "who", "where", "when", "are", "do", "did", "is",
        "can", "could", "would", "will", "get", "go", "shut", "stop", "hey", "hi", "hello",
        "bye", "thanks", "thank", "sorry", "no", "yes", "nah", "yeah", "okay", "please",
        "just", "let", "tell", "give",
    };

    /// <summary>
    /// Slang forms of address; Style picks one at random, while Fill uses the character's Seed so
    /// each character keeps one.
    /// </summary>
    private static readonly string[] SlangAddr = { "man", "dude", "bro", "my guy", "homie", "chief" };
    /// <summary>
    /// Plain forms of address for characters whose Slang is 0.6 or lower, chosen by Seed in Fill.
    /// </summary>
    private static readonly string[] PlainAddr = { "friend", "buddy", "pal" };

    /// <summary>
    /// Builds the Ctx for one reply, runs Think, then Dress and Finish, clamps the mind's values
    /// and records what was heard; every reply the player gets goes through this order.
    /// </summary>
    public static Reply Respond(Mind m, Situation s, string said)
    {
        m.Settle(s);
        // The utterance is parsed once here; the greeting is stripped from a copy just below.
        var u = Utterance.Parse(said);
        var c = new Ctx { M = m, S = s, T = m.T, R = Rng, U = u };
        // The greeting is stripped for matching, and LastSaidNorm is stored stripped too, so the
        // repeat check compares like with like.
        c.U = u.WithoutGreeting(out var greeted);
        // Greeted tells later steps that a hello came along, so Greet can answer a bare hello and
        // Dress can put a short hello in front of other answers.
        c.Greeted = greeted;
        // Familiarity steers greetings, goodbyes and whether the player is called by name: 0 is a
        // stranger, 1 known, 2 or more a friend.
        c.Fam = m.Familiarity(s);
        // Empty instead of null, so templates needing {name} are skipped by Fill when the player
        // never gave a name.
        c.Name = m.D.PlayerName ?? "";
        // A region for {region2} templates, drawn with the shared generator and the character's
        // own region passed in.
        c.Region2 = People.RandomRegion(Rng, s.Region);

        var r = new Reply();
        string core;
        // Any exception in the rule cascade is logged and replaced with an acknowledgement, so the
        // player always gets some line.
        try { core = Think(c, r); }
        catch (Exception e) { TalkCore.Log?.Warning("Reply: " + e.Message); core = Pick(c, "ack", Lines.Ack); }
        // Pick returns "" when no line in a bank can be filled, so an empty core also falls back
        // to an acknowledgement.
        if (string.IsNullOrWhiteSpace(core)) core = Pick(c, "ack", Lines.Ack);

        // Ignored replies skip Dress, so a character who is ignoring the player adds no greeting,
        // gossip or question.
        var text = r.Ignored ? core : Dress(c, r, core);
        r.Text = Finish(c, text);
        // The rules add to Mood, Fear, Annoy and Warmth without bounds; clamping once here keeps
        // them in range before Emotion is read.
        Clamp(m);
        // A branch that forced an emotion, such as Scared after a threat, wins over the emotion
        // computed from the mind.
        r.Emotion = c.ForcedEmotion ?? m.Emotion();
        // LastHeard, like LastSaidNorm below, must be written after Think, which reads the
        // previous values for its spam and repeat checks.
        m.LastHeard = Time.unscaledTime;
        m.LastSeen = Time.unscaledTime;
        // The stripped Norm is stored so the next repeat check compares like with like.
        m.LastSaidNorm = c.U.Norm;
        return r;
    }

    /// <summary>
    /// Reply for input that could not be understood; unlike Respond it updates no LastHeard or
    /// LastSaidNorm and runs no rules, so it does not count toward spam or repeat checks.
    /// </summary>
    public static Reply DidntCatch(Mind m, Situation s)
    {
        m.Settle(s);
        // An empty parse gives Pick and Fill a valid utterance; only Familiarity is set among the
        // optional context.
        var c = new Ctx { M = m, S = s, T = m.T, R = Rng, U = Utterance.Parse(""), Fam = m.Familiarity(s) };
        return new Reply { Text = Finish(c, Pick(c, "didnt", Lines.DidntCatch)), Emotion = m.Emotion() };
    }

    /// <summary>
    /// Mood and Warmth stay within -1 to 1, Fear and Annoy within 0 to 1.
    /// </summary>
    private static void Clamp(Mind m)
    {
        m.Mood = Mathf.Clamp(m.Mood, -1f, 1f);
        m.Fear = Mathf.Clamp01(m.Fear);
        m.Annoy = Mathf.Clamp01(m.Annoy);
        m.D.Warmth = Mathf.Clamp(m.D.Warmth, -1f, 1f);
    }

    /// <summary>
    /// True for people working for the player: recruited dealers, workers and crew. These call the
    /// player "boss" and get their own greeting, goodbye, flirt, insult and threat lines.
    /// </summary>
    private static bool Boss(Situation s) => (s.Role == Role.Dealer && s.Recruited) || s.Role == Role.Worker || s.Role == Role.Crew;

    private static bool HasProduct(Utterance u) => u.Any(Products);

    /// <summary>
    /// Decides whether an insult is aimed at the listener. Example: "you idiot" counts through
    /// "you"; "idiot" alone counts; "that movie was stupid" does not, as "stupid" is fourth in a
    /// four-word line with no "you".
    /// </summary>
    private static bool Directed(Utterance u)
    {
        if (u.Any(InsultPhrases)) return true;
        bool pointed = u.Has("you") || u.Has("your") || u.Has("you are");
        for (int i = 0; i < u.Words.Length; i++)
        {
            if (InsultWords.Contains(u.Words[i]) && (pointed || i == 0 || u.Words.Length <= 2)) return true;
        }
        return false;
    }

    /// <summary>
    /// First match wins, so the order of checks is the priority: gates for ignoring, wanted cops,
    /// repeats and spam, then a pending answer, then bare greetings, threats and insults, then
    /// topic groups, ending with Question or Chat.
    /// </summary>
    private static string Think(Ctx c, Reply r)
    {
        var m = c.M; var s = c.S; var u = c.U;
        float now = Time.unscaledTime;

        // IgnoreUntil is set 60 seconds ahead by a third insult; while it runs each line adds 0.05
        // annoyance and gets an ignore line marked Ignored, which makes Respond skip Dress.
        if (now < m.IgnoreUntil)
        {
            r.Ignored = true; r.Fixed = true;
            m.Annoy = Mathf.Min(1f, m.Annoy + 0.05f);
            return Pick(c, "ignore", Lines.Ignore);
        }

        // A cop with Pursuit of 2 or more answers every line with wanted lines and looks Angry.
        if (s.Pursuit >= 2 && s.Role == Role.Cop)
        {
            r.Fixed = true;
            c.ForcedEmotion = "Angry";
            return Pick(c, "wantedcop", Lines.WantedCop);
        }

        // Same line again within ninety seconds.
        if (!u.Empty && c.U.Norm == m.LastSaidNorm && now - m.LastHeard < 90f && u.Words.Length > 1)
        {
            // Each repeat adds 0.15 annoyance; one-word lines such as "yes" are exempt, since the
            // check above needs more than one word.
            m.Annoy += 0.15f; r.Fixed = true;
            return Pick(c, "repeat", Lines.Repeat);
        }

        // Spam faster than you can really type.
        if (now - m.LastHeard < 1.2f)
        {
            // Under 1.2 seconds since the last heard line; LastHeard is updated on every reply,
            // this one included, so a fast burst keeps triggering this branch.
            m.Annoy += 0.06f; r.Fixed = true;
            return Pick(c, "spam", Lines.Spam);
        }

        // A question they asked last time. A question back drops it, unless
        // they had asked for a name.
        if (m.Pending != Ask.None)
        {
            // Pending is cleared before answering, so an unanswered question lapses after one line
            // instead of being asked again.
            var p = m.Pending;
            m.Pending = Ask.None;
            // Example: after "How about you?" from the character, the player's "what about you"
            // opens with a wh-word and counts as a question back, so it skips Answer and runs
            // through the cascade.
            bool isQuestion = u.Words.Length > 0 && (WhWords.Contains(u.Words[0])
                || (u.Question && u.Words.Length > 2 && AuxWords.Contains(u.Words[0]) && (u.Words[1] == "you" || u.Words[1] == "your")));
            // A question back still reaches Answer when the character had asked for a name, since
            // a name can come in any form.
            var ans = isQuestion && p != Ask.Name ? null : Answer(c, p);
            // Answer returns null when the line does not fit the question, and the line is then
            // handled as if nothing had been asked.
            if (ans != null) return ans;
        }

        // ---- a bare greeting is a greeting, whatever else it says ------
        if (u.Empty)
        {
            // Empty means nothing was left after the greeting was stripped: "hey" alone gives a
            // greeting, while a line with neither words nor greeting is not caught.
            if (c.Greeted) { c.IsGreeting = true; return Greet(c); }
            return Pick(c, "didnt", Lines.DidntCatch);
        }
        // Threats are tested before insults, and both before every topic below.
        if (u.Any(ThreatPhrases)) return Threat(c);
        if (Directed(u)) return Insult(c, r);

        // ---- things they know and you don't ----------------------------
        if (u.Any(new[] { "how do i", "how do you", "how to", "teach me", "show me how", "recipe for", "recipe" })
            && u.Any(new[] { "make", "cook", "grow", "brew", "mix", "produce", "synthesize", "craft", "build", "recipe", "manufacture" })
            && (HasProduct(u) || u.Any(new[] { "bomb", "explosive", "explosives", "gun", "guns", "weapon", "poison", "silencer" }))
            || u.Any(new[] { "recipe for meth", "how to cook meth" }))
        { r.Fixed = true; return Pick(c, "howto", Lines.HowTo); }

        // Questions about being a robot, a game or an NPC get meta lines.
        if (u.Any(new[] { "are you real", "are you a robot", "are you an ai", "are you human",
                          "is this a game", "npc", "npcs", "simulation", "are you a bot", "chatgpt", "artificial intelligence",
                          "video game", "are you alive" }))
        { r.Fixed = true; return Pick(c, "meta", Lines.Meta); }

        // ---- names --------------------------------------------------------
        var named = ToldName(c);
        // ToldName without nameAsked, so "it is sam" alone is not taken as a name here.
        if (named != null) return Introduced(c, named);

        // A bare one-word answer to a name question: people do give the name alone.
        if (u.Words.Length == 1 && Words.FirstNames.Contains(u.Words[0]) && !u.Question
            && u.Raw.IndexOf(Words.Cap(u.Words[0]), StringComparison.Ordinal) >= 0)
        {
            // A one-word line is a name only if it is a known first name, not a question, and
            // typed capitalized: "Sam" counts, "sam" does not.
            return Introduced(c, Words.Cap(u.Words[0]));
        }

        // c.Name comes from the mind's record, or from an introduction earlier in this same reply.
        if (u.Any(new[] { "what is my name", "do you know my name", "say my name", "who am i" }))
        {
            // Fill puts c.Name into {name}; Pick is not used here, so these lines are not tracked
            // as used.
            if (c.Name.Length > 0) return Fill(c, c.R.Next(2) == 0 ? "{name}. Did you forget your own name?" : "You're {name}. Obviously.");
            return Fill(c, c.R.Next(2) == 0 ? "You never told me your name." : "No idea. You never said.");
        }
        // Remember answers from the player's name first, then from a stored fact, then from having
        // talked before.
        if (u.Any(new[] { "do you remember me", "remember me", "do you know me", "know who i am", "do you recognize me", "have we met" }))
            return Remember(c);

        // Checked after the player's own name questions, so "what is my name" never reaches
        // AskName.
        if (u.Any(new[] { "what is your name", "who are you", "your name", "what do they call you",
                          "what should i call you", "do you have a name", "what is ur name", "and you are" }))
            return AskName(c);

        // ---- graceful exit ------------------------------------------------
        if (u.StartsWith(new[] { "bye", "goodbye", "see you", "see ya", "later", "take care", "peace", "farewell",
                                 "good night", "night", "catch you later", "i got to go", "got to go", "i have to go",
                                 "i am leaving", "i am out", "laters", "adios" })
            || u.Any(new[] { "goodbye", "bye bye", "see you later", "see you around", "catch you later", "i got to go", "i have to go", "talk to you later" }))
        { r.Ends = true; return Bye(c); }

        // Thanks is tested before apologies, so a line with both gets the thanks reply.
        if (u.Any(new[] { "thanks", "thank you", "appreciate it", "appreciate you", "cheers", "much appreciated" })) return Thanks(c);
        if (u.Any(new[] { "sorry", "my bad", "apologize", "apologies", "forgive me", "i did not mean" })) return Sorry(c);

        // Asking how the character feels about the player is scored in LikesYou.
        if (u.Any(new[] { "do you like me", "do you hate me", "are we friends", "am i your friend",
                          "do you trust me", "what do you think of me", "what do you think about me",
                          "how do you feel about me", "you like me" }))
            return LikesYou(c);

        // Flirting is tested before compliments, so "you are beautiful" is a flirt while "you are
        // cool" is a compliment.
        if (u.Any(new[] { "you are cute", "you are hot", "you are sexy", "you are gorgeous", "you look cute",
                          "you look hot", "you look sexy", "go out with me", "date me", "on a date", "kiss me",
                          "kiss you", "marry me", "are you single", "your number", "i love you", "be my girlfriend",
                          "be my boyfriend", "girlfriend", "boyfriend", "want to date", "i like you", "you are beautiful",
                          "you are handsome", "you are pretty", "you are fine", "come home with me" }))
            return Flirt(c);

        // Compliments raise warmth and mood; see Compliment.
        if (u.Any(new[] { "you look nice", "you look good", "you look great", "you look amazing", "you look cool",
                          "you look sharp", "nice shirt", "nice hat", "nice outfit", "nice jacket", "nice shoes", "nice hair",
                          "nice clothes", "nice car", "nice style", "i like your", "i love your", "love your",
                          "you are cool", "you are awesome", "you are nice", "you are great", "you are funny",
                          "you are smart", "you are amazing", "you are the best", "you are kind", "you are sweet",
                          "you rock", "good job", "well done", "you seem nice", "you seem cool", "cool shirt", "cool hat",
                          "great outfit", "you are a legend", "you are a good", "respect", "great job", "nice job",
                          "nice work", "good work", "great work", "doing great", "doing a great job", "doing a good job",
                          "proud of you", "keep it up" }))
            return Compliment(c);

        // Asked after flirts and compliments; a greeted "hey, how are you" still goes here.
        if (u.Any(new[] { "how are you", "how is it going", "how you doing", "how are you doing", "how are things", "how have you been", "you good",
                          "you okay", "you alright", "what is good", "how is life", "how is your day",
                          "how goes it", "what is up", "how is everything", "how are you feeling", "how do you feel" }))
        {
            // Marking it a greeting stops Dress from putting another hello in front.
            c.IsGreeting = c.Greeted; // "how are you" is half a greeting too
            return HowAreYou(c);
        }
        // Questions about the character's own mood are answered from its current Emotion.
        if (u.Any(new[] { "are you okay", "are you alright", "what is wrong", "are you mad", "are you angry",
                          "are you sad", "are you happy", "you look sad", "you look angry", "you look happy",
                          "you look upset", "you look tired", "are you scared", "are you upset", "what is bothering you" }))
            return Feeling(c);

        // ---- role talk ----------------------------------------------------
        var roled = RoleTalk(c, r);
        // NoExtra only stops the own-thought line at the end of Dress; gossip or a question can
        // still follow a role reply.
        if (roled != null) { c.NoExtra = true; return roled; }

        // Joke picks an untold joke in this character's fixed order.
        if (u.Any(new[] { "joke", "make me laugh", "something funny", "funny story", "tell me something funny" })) return Joke(c);
        // Time and day questions use their banks, with placeholders such as {clock} and {day}
        // filled from the situation.
        if (u.Any(new[] { "what time", "the time", "time is it" })) return Pick(c, "time", Lines.Time);
        if (u.Any(new[] { "what day", "which day", "day is it", "day today", "what is the date" })) return Pick(c, "today", Lines.Today);
        // Wet weather is checked before night.
        if (u.Any(new[] { "weather", "raining", "sunny", "hot out", "cold out", "nice day", "nice out", "storm", "is it going to rain" }))
            return s.Wet ? Pick(c, "wwet", Lines.WeatherWet) : s.Night ? Pick(c, "wnight", Lines.WeatherNight) : Pick(c, "wdry", Lines.WeatherDry);
        // News tries gossip first, asking about anyone, not only friends.
        if (u.Any(new[] { "any news", "what is happening", "what is going on", "gossip", "rumor", "rumors", "anything happening",
                          "heard anything", "what is the word", "tell me about this town", "tell me about the town", "what is there to do",
                          "anything fun", "what is new", "what is the latest", "any rumors" }))
            return News(c);

        // Where they're from is not what they do for a living.
        if (u.Any(new[] { "where do you live", "where are you from", "where is your home", "where do you stay",
                          "where is home", "are you from here", "you from around here", "do you live here", "do you live around here" }))
            return Home(c);
        // The "for fun" forms are excluded here so they reach the hobby rule next.
        if (u.Any(new[] { "what do you do", "where do you work", "your job", "what is your job", "do you work",
                          "for a living", "what is your work", "are you working", "what is your line of work", "what do you do for work" })
            && !u.Any(new[] { "what do you do for fun", "what do you do in your free time", "what do you do in your spare time" }))
            return Job(c);

        // Hobby lines; {hobby} is filled from the character's own hobby.
        if (u.Any(new[] { "for fun", "hobby", "hobbies", "free time", "spare time", "what do you like to do", "pass the time" })) return Pick(c, "hobby", Lines.Hobby);

        // Directions: “where is the hospital” and “how do i get to the docks”.
        if (u.Any(new[] { "where is", "where are", "how do i get to", "where can i find", "where can i get", "directions to", "which way to", "which way is", "how far is" }))
        {
            // Up to three words after the direction phrase become the place: "where is the police
            // station" gives the words "the police station", title-cased. Nothing after the phrase
            // gives "That".
            c.X = Words.Title(Words.Short(u.After(new[] { "where is", "where are", "how do i get to", "where can i find", "where can i get", "directions to", "which way to", "which way is", "how far is" }) ?? "", 3));
            if (c.X.Length == 0) c.X = "That";
            // Case-insensitive because the place was just title-cased; police stations and jails
            // get their own lines.
            return c.X.IndexOf("police", StringComparison.OrdinalIgnoreCase) >= 0 || c.X.IndexOf("jail", StringComparison.OrdinalIgnoreCase) >= 0
                ? Pick(c, "dirpolice", Lines.DirectionsPolice)
                : Pick(c, "dir", Lines.Directions);
        }

        // Flirting is checked earlier, so "are you single" already went to Flirt before it reaches
        // this list.
        if (u.Any(new[] { "are you single", "are you married", "do you have kids", "do you have children",
                          "your family", "your kids", "your wife", "your husband", "your brother", "your sister",
                          "your mom", "your dad", "your parents", "your mother", "your father", "any family", "have a family" }))
            return Pick(c, "family", Lines.Family);

        // Characters with no pet get the no-pet lines; pet lines need {pet}, which Fill drops when
        // there is no pet.
        if (u.Any(new[] { "pet", "pets", "a dog", "a cat", "your dog", "your cat", "any animals" }))
            return c.T.Pet == null ? Pick(c, "nopet", Lines.NoPet) : Pick(c, "pet", Lines.Pet);

        // Dreams and goals fill {dream} from the character's own.
        if (u.Any(new[] { "your dream", "your dreams", "your goal", "your goals", "the future", "someday", "what do you want to be", "ambition", "plans for", "what do you want in life", "if you could do anything" }))
            return Pick(c, "dream", Lines.Dream);
        // Fears fill {fear} from the character's own.
        if (u.Any(new[] { "afraid of", "scared of", "your fear", "your fears", "phobia", "what scares you" }))
            return Pick(c, "fear", Lines.Fear);
        // Age questions use the age bank.
        if (u.Any(new[] { "how old", "your age", "when were you born" })) return Pick(c, "age", Lines.Age);

        // ---- things people do -------------------------------------------
        if (u.Any(new[] { "sing", "sing me", "a song", "sing a song" })) return Pick(c, "sing", Lines.Sing);
        // Dancing, following and gift lines are plain banks with no state change.
        if (u.Any(new[] { "dance", "dancing", "let us dance" })) return Pick(c, "dance", Lines.Dance);
        if (u.Any(new[] { "follow me", "come with me", "let us go", "come here", "walk with me", "come on" })) return Pick(c, "follow", Lines.Follow);
        if (u.Any(new[] { "gift", "a present", "take this", "this is for you", "i got you something" })) return Pick(c, "gift", Lines.Gift);

        // ---- things they care about (shape their turf) --------------------
        if (HasProduct(u)) return Product(c);
        // Product mentions are checked first, so "can i buy weed" goes to Product and only
        // product-free buying talk reaches Buy.
        if (u.Any(new[] { "can i buy", "do you sell", "are you selling", "what do you sell", "what are you selling", "anything for sale", "i want to buy", "i would like to buy", "let me buy", "how much for", "how much is" })) return Buy(c);
        // Any police word goes to Police, which answers by role and wanted level.
        if (u.Any(CopWords)) return Police(c);
        // A recruited dealer holding more than 1 in cash can answer with cash lines; everyone else
        // gets the money-ask lines.
        if (u.Any(new[] { "lend me", "borrow", "loan", "spare change", "give me money", "give me some money", "got any money", "got any cash", "can i have some money", "need money", "need cash", "pay me" }))
            return s.Role == Role.Dealer && s.Recruited && s.DealerCash > 1f ? Pick(c, "moneydealer", Lines.MoneyDealer) : Pick(c, "money", Lines.MoneyAsk);
        // Boasting about money gets the rich lines.
        if (u.Any(new[] { "i am rich", "i have money", "i got money", "i am loaded", "i have so much money", "i got cash", "i am a millionaire" })) return Pick(c, "rich", Lines.MoneyRich);
        // Sets a pending Help question so the player's next line is read as what they need.
        if (u.Any(new[] { "help me", "can you help", "i need help", "do me a favor", "need a favor", "need your help",
                          "could you help", "can you do something for me" }))
        {
            // AskedSomething stops Dress from adding a second question.
            m.Pending = Ask.Help;
            c.AskedSomething = true;
            return Pick(c, "helpask", Lines.HelpAsk);
        }

        // ---- opinions about specific things -------------------------------
        var what = u.After(new[] { "what do you think about", "what do you think of", "how do you feel about", "do you like",
                                   "do you love", "are you a fan of", "thoughts on", "your opinion on", "your opinion of", "opinion on", "what about",
                                   "do you enjoy", "do you hate", "are you into" });
        // What follows the opinion phrase is the topic: "what do you think of jazz" gives "jazz".
        if (what != null) return Opinion(c, what);

        // ---- things they say about themselves -----------------------------
        var about = Statement(c);
        // Statement handles lines that say something about the player; it returns null when none
        // of its patterns give a usable value.
        if (about != null) return about;

        // Checked after Statement, so "i am hungry" already got the hungry feeling line.
        if (u.Any(new[] { "food", "hungry", "eat", "pizza", "taco", "tacos", "burger", "lunch", "dinner", "breakfast", "favorite food", "snack", "starving" }))
            return Pick(c, "food", Lines.Food);
        // Laughter right after this character's joke pleases them; otherwise it gets a plain laugh
        // line.
        if (u.Any(new[] { "haha", "hahaha", "hahah", "lol", "lmao", "rofl", "hehe", "heh", "that is funny", "so funny", "funny", "hilarious" }))
        {
            // Joke stores the time in JokeAt; 25 seconds is the window for the laugh to count.
            if (JokeAt.TryGetValue(m.Id, out float j) && now - j < 25f)
            {
                m.Mood += 0.15f; c.ForcedEmotion = "Happy";
                return Pick(c, "laughed", Lines.JokeLaughed);
            }
            return Pick(c, "laugh", Lines.Laugh);
        }
        // Any swear word not caught by an earlier rule gets the swear reaction.
        foreach (var w in u.Words)
        {
            if (SwearWords.Contains(w)) return Pick(c, "swear", Lines.Swear);
        }

        // bare agreement or refusal on its own
        if (u.Words.Length <= 3)
        {
            // Only the first of up to three words decides agreement or refusal.
            var w0 = u.Words[0];
            if (w0 == "yes" || w0 == "sure" || w0 == "okay" || w0 == "definitely" || w0 == "absolutely"
                || w0 == "of" /* of course */ || w0 == "right" || w0 == "correct" || w0 == "totally" || w0 == "alright")
                return Pick(c, "yes", Lines.YesFree);
            if (w0 == "no" || w0 == "never" || w0 == "not" || w0 == "negative") return Pick(c, "no", Lines.NoFree);
        }

        // they answered with their name or a hello and didn't really say anything: don't analyze it
        if (c.Greeted && u.Words.Length <= 2) { c.IsGreeting = true; return Greet(c); }

        // Whatever is left is a question or plain chat, both built on the topic Words.Topic finds.
        if (u.Question) return Question(c);
        return Chat(c);
    }

    /// <summary>Talk that depends on who they are: dismissals, jokes taken
    /// back, good luck, and what each role has to say about its own work.</summary>
    private static string RoleTalk(Ctx c, Reply r)
    {
        // Returns null when nothing role-specific applies, so Think can go on.
        var m = c.M; var s = c.S; var u = c.U;

        // Being told to leave: rivals and cops stand their ground, bosses' people leave calmly,
        // and others leave annoyed.
        if (u.Any(new[] { "go away", "leave me alone", "get out of here", "beat it", "scram", "get away from me", "buzz off", "get out of my face", "move along", "back off", "leave now" }))
        {
            // A rival does not leave: annoyance rises by 0.15 and the conversation goes on.
            if (s.Role == Role.Rival) { m.Annoy += 0.15f; c.ForcedEmotion = "Angry"; return Pick(c, "dismissrival", Lines.DismissedRival); }
            // A cop also stays, with a smaller annoyance rise.
            if (s.Role == Role.Cop) { m.Annoy += 0.1f; c.ForcedEmotion = "Annoyed"; return Pick(c, "dismisscop", Lines.DismissedCop); }
            // From here on the dismissal ends the conversation.
            r.Ends = true;
            // The player's own people leave without any mood or warmth penalty.
            if (Boss(s)) return Pick(c, "dismissboss", Lines.DismissedBoss);
            // Ordinary people leave a little annoyed and cooler toward the player.
            m.Annoy += 0.12f; m.D.Warmth -= 0.02f; c.ForcedEmotion = "Annoyed";
            return Pick(c, "dismissed", Lines.Dismissed);
        }

        // Taking something back eases only a character who is scared or annoyed.
        if (u.Any(new[] { "just kidding", "i am kidding", "i was kidding", "i am joking", "i was joking", "just joking", "only joking", "jk", "kidding", "joking" }))
        {
            // Fear above 0.25 or annoyance above 0.3 is needed; fear then drops by 0.35 and
            // annoyance by 0.1, both floored at zero.
            if (m.Fear > 0.25f || m.Annoy > 0.3f)
            {
                m.Fear = Math.Max(0f, m.Fear - 0.35f);
                m.Annoy = Math.Max(0f, m.Annoy - 0.1f);
                return Pick(c, "kiddingrelief", Lines.KiddingRelief);
            }
            return Pick(c, "kidding", Lines.Kidding);
        }

        // Fighters have their own good-luck lines; everyone gets a small mood rise.
        if (u.Any(new[] { "good luck", "best of luck", "break a leg" }))
        {
            m.Mood += 0.05f;
            return s.Role == Role.Fighter ? Pick(c, "fighterluck", Lines.FighterLuck) : Pick(c, "goodluck", Lines.GoodLuck);
        }

        // Role-specific topics; a case that finds nothing breaks out and RoleTalk returns null.
        switch (s.Role)
        {
            // Only recruited dealers talk about their cash and business.
            case Role.Dealer when s.Recruited:
                // Under 1 in cash they say there is none; Fill also drops {cash} templates below
                // that amount.
                if (u.Any(new[] { "cash", "money", "how much do you have", "what do you have for me", "what you got for me", "what have you got for me", "my cut", "earnings", "collect" }))
                    return s.DealerCash < 1f ? Pick(c, "dealernocash", Lines.DealerNoCash) : Pick(c, "moneydealer", Lines.MoneyDealer);
                if (u.Any(new[] { "business", "sales", "customers", "clients", "selling", "how is it going out there" })) return Pick(c, "dealerbiz", Lines.DealerBusiness);
                if (u.Any(new[] { "get caught", "be careful", "careful", "watch your back", "stay safe", "lay low", "keep it quiet", "watch out" })) return Pick(c, "dealercareful", Lines.DealerCareful);
                break;

            case Role.Worker:
            case Role.Crew:
                // Firing a worker or crew member scares them and lowers mood.
                if (u.Any(new[] { "you are fired", "you are done here", "pack your things", "i am firing you", "i fire you", "you are out of a job" }))
                { m.Fear += 0.4f; m.Mood -= 0.2f; c.ForcedEmotion = "Scared"; return Pick(c, "workerfired", Lines.WorkerFired); }
                if (u.Any(new[] { "get back to work", "back to work", "go to work", "get to work", "keep working", "stop slacking", "get working", "do your job", "work harder" })) return Pick(c, "workerwork", Lines.WorkerBackToWork);
                // Unpaid decides which pay answer they give.
                if (u.Any(new[] { "did i pay you", "have i paid you", "did you get paid", "you get paid", "your pay", "paid you", "your wage", "your wages", "your salary", "pay you" }))
                    return s.Unpaid ? Pick(c, "workerpaidno", Lines.WorkerPaidNo) : Pick(c, "workerpaidyes", Lines.WorkerPaidYes);
                break;
            case Role.Customer:
                // Only customers the player already knows talk about buying and quality.
                if (s.Known)
                {
                    if (u.Any(new[] { "need anything", "want anything", "need something", "want something", "how much do you want", "how much you want", "you buying", "are you buying", "looking for anything", "need some", "want some more", "need some more", "need a refill", "running low", "are you good on", "you good on", "want to order", "place an order" }))
                    {
                        // Addiction of 0.3 or more means they want more.
                        if (s.Addiction >= 0.3f) { c.ForcedEmotion = "Happy"; return Pick(c, "custneed", Lines.CustomerNeed); }
                        return Pick(c, "custnoneed", Lines.CustomerNoNeed);
                    }
                    // Rel above 0.6 praises the last batch; anything lower is lukewarm.
                    if (u.Any(new[] { "last batch", "the batch", "how was it", "how was the", "did you like the", "was it good", "the quality", "how did you like", "how was my" }))
                        return s.Rel > 0.6f ? Pick(c, "custgood", Lines.CustomerQualityGood) : Pick(c, "custmeh", Lines.CustomerQualityMeh);
                }
                break;
            case Role.Fighter:
                // A long list of fight words and fighter names all get fighter talk.
                if (u.Any(new[] { "fight", "fights", "fighter", "fighters", "boxing", "boxer", "box", "champ", "champion", "belt", "title", "ring", "knockout", "spar", "sparring", "training", "train", "rankings", "ranking", "iron bell", "punch", "round", "rounds", "cruz", "mori", "brooks", "petrov", "hale", "reyes", "mason", "kowalski", "dunn", "rourke", "beat", "win", "lose", "opponent" }))
                    return Pick(c, "fightertalk", Lines.FighterTalk);
                break;
            case Role.Rival:
                // Turf talk annoys rivals.
                if (u.Any(new[] { "turf", "territory", "my block", "my street", "this block", "our block", "your gang", "your crew", "my town", "my city", "this town", "my hood", "this neighborhood", "my corner", "this corner", "around here" }))
                { m.Annoy += 0.1f; c.ForcedEmotion = "Annoyed"; return Pick(c, "rivaltalk", Lines.RivalTalk); }
                break;
        }
        return null;
    }

    /// <summary>
    /// Checks run in a fixed order: fear, annoyance, special roles, the player's people, wanted
    /// level, cravings, late night, time since last talk, and familiarity.
    /// </summary>
    private static string Greet(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Even a scared or annoyed greeting raises mood a little.
        m.Mood += 0.04f;
        if (m.Fear > 0.5f) return Pick(c, "gscared", Lines.GreetScared);
        if (m.Annoy > 0.5f) return Pick(c, "gannoyed", Lines.GreetAnnoyed);

        switch (s.Role)
        {
            case Role.Cop:
                // A cop greets a wanted player with wanted lines.
                return s.Pursuit > 0 ? Pick(c, "wantedcop", Lines.WantedCop) : Pick(c, "gcop", Lines.GreetCop);
            case Role.Fighter: return Pick(c, "gfighter", Lines.GreetFighter);
            case Role.Rival: return Pick(c, "grival", Lines.GreetRival);
            case Role.Cook: return Pick(c, "gcook", Lines.GreetCook);
            case Role.Supplier: return Pick(c, "gsupplier", Lines.GreetSupplier);
            // Staff answer as bouncers or as ordinary staff depending on Kind.
            case Role.Staff: return Pick(c, s.Kind == "bouncer" ? "gbouncer" : "gstaff", s.Kind == "bouncer" ? Lines.GreetBouncer : Lines.GreetStaff);
        }
        if (Boss(s)) return Pick(c, "gboss", Lines.GreetBoss);
        // Ordinary people notice a wanted player.
        if (s.Pursuit > 0) return Pick(c, "wantedtownie", Lines.WantedTownie);
        // Known customers with Addiction over 0.55 greet with craving half the time.
        if (s.Role == Role.Customer && s.Known && s.Addiction > 0.55f && c.R.Next(2) == 0) return Pick(c, "gcraving", Lines.GreetCraving);
        // Late at night a townie is short with the player six times in ten, which also adds 0.05
        // annoyance.
        if (s.LateNight && s.Role == Role.Townie && c.R.Next(10) < 6) { m.Annoy += 0.05f; return Pick(c, "glate", Lines.GreetLate); }

        // Days since the last talk, or -1 if they never talked. Example: DayIndex 7 and LastDay 6
        // give 1, so half the time a "yesterday" greeting; LastDay 2 gives 5, so a "long time"
        // greeting once they have talked more than twice.
        int sinceTalk = m.D.LastDay >= 0 ? s.DayIndex - m.D.LastDay : -1;
        if (c.Fam >= 1 && sinceTalk == 1 && c.R.Next(2) == 0) return Pick(c, "gyesterday", Lines.GreetYesterday);
        if (c.Fam >= 1 && sinceTalk >= 5 && m.D.Talks > 2) return Pick(c, "glong", Lines.GreetLongTime);
        // Strangers get a time-of-day greeting or a plain stranger greeting.
        if (c.Fam == 0)
        {
            // They know your name without you having said it here: a name travels
            // like anything else around a town this small.
            string town = Minds.Town.PlayerName;
            // The name is known in town but not to this character: a chatty one (Chatty over 0.5)
            // brings it up one time in three.
            if (!string.IsNullOrEmpty(town) && string.IsNullOrEmpty(m.D.PlayerName) && c.T.Chatty > 0.5f && c.R.Next(3) == 0)
            {
                // c.Name is set for this reply only, so {name} can be filled; it is not stored in
                // this character's record.
                c.Name = town;
                return Pick(c, "heardofyou", Lines.HeardOfYou);
            }
            // Morning runs from hour 5 to before 11 and evening from hour 18, each chosen one time
            // in three.
            if (s.Hour >= 5 && s.Hour < 11 && c.R.Next(3) == 0) return Pick(c, "gmorning", Lines.GreetMorning);
            if (s.Hour >= 18 && c.R.Next(3) == 0) return Pick(c, "gevening", Lines.GreetEvening);
            return Pick(c, "gstranger", Lines.GreetStranger);
        }
        // Familiarity 1 is known and 2 or more is a friend.
        return c.Fam == 1 ? Pick(c, "gknown", Lines.GreetKnown) : Pick(c, "gfriend", Lines.GreetFriend);
    }

    /// <summary>
    /// The first matching role or state picks the opening; the character may then ask back.
    /// </summary>
    private static string HowAreYou(Ctx c)
    {
        var m = c.M; var s = c.S;
        string head;
        // Role checks come before fear and annoyance, so a cop or worker answers in role even when
        // upset.
        if (s.Role == Role.Cop) head = Pick(c, "hcop", Lines.HowCop);
        else if (s.Role == Role.Worker && s.Unpaid) head = Pick(c, "hunpaid", Lines.HowUnpaid);
        else if (s.Role == Role.Worker || s.Role == Role.Crew) head = Pick(c, "hworker", Lines.HowWorker);
        else if (s.Role == Role.Dealer && s.Recruited) head = Pick(c, "hdealer", Lines.HowDealer);
        else if (s.Role == Role.Fighter) head = Pick(c, "hfighter", Lines.HowFighter);
        else if (m.Fear > 0.5f) head = Pick(c, "hscared", Lines.HowScared);
        else if (m.Annoy > 0.4f) head = Pick(c, "hannoyed", Lines.HowAnnoyed);
        else if (s.Role == Role.Customer && s.Known && s.Addiction > 0.55f && c.R.Next(10) < 6) head = Pick(c, "hcraving", Lines.HowCraving);
        else if (m.Mood > 0.25f) head = Pick(c, "hgood", Lines.HowGood) + (c.R.Next(2) == 0 ? " " + Pick(c, "hgoodwhy", Lines.HowGoodWhy) : "");
        else if (m.Mood < -0.25f) head = Pick(c, "hbad", Lines.HowBad) + (c.R.Next(2) == 0 ? " " + Pick(c, "hbadwhy", Lines.HowBadWhy) : "");
        else head = Pick(c, "hmeh", Lines.HowMeh);
        // Being asked raises mood a little.
        m.Mood += 0.05f;

        // Sometimes they ask it back.
        if (m.Annoy < 0.4f && m.Fear < 0.4f && c.R.NextDouble() < 0.35 + c.T.Warm * 0.3)
        {
            // The chance of asking back is 0.35 plus 0.3 times Warm: at Warm 0.5 it is 0.5. A
            // pending HowAreYou makes the next line be read by Answer.
            head += " " + Pick(c, "hback", Lines.HowBack);
            m.Pending = Ask.HowAreYou;
            c.AskedSomething = true;
        }
        return head;
    }

    /// <summary>
    /// Maps the current Emotion onto four banks: scared, annoyed (Angry or Annoyed), happy (Happy
    /// or Cheery) and fine for anything else.
    /// </summary>
    private static string Feeling(Ctx c)
    {
        string e = c.M.Emotion();
        if (e == "Scared") return Pick(c, "fscared", Lines.FeelScared);
        if (e == "Angry" || e == "Annoyed") return Pick(c, "fannoyed", Lines.FeelAnnoyed);
        if (e == "Happy" || e == "Cheery") return Pick(c, "fhappy", Lines.FeelHappy);
        return Pick(c, "ffine", Lines.FeelFine);
    }

    // ---- names ------------------------------------------------------

    /// <summary>The name they just told you, or null. "it is X" counts only as the answer to
    /// their name question (nameAsked).</summary>
    private static string ToldName(Ctx c, bool nameAsked = false)
    {
        // Tries the explicit intro phrases first, then a bare "i am X"; the candidate must pass
        // the filters at the end.
        var u = c.U;
        Match explicitName = RxName.Match(u.Norm);
        string candidate = null;
        if (explicitName.Success)
        {
            // Any " it is " in the line blocks the explicit match unless the character had asked
            // for a name, so "it is cold" never sets a name.
            if (!u.Norm.Contains(" it is ") || nameAsked)
            {
                candidate = explicitName.Groups[1].Value;
            }
        }

        // Without an explicit phrase, only a line that is exactly "i am X", "this is X" or "it is
        // X" is considered.
        if (candidate == null)
        {
            // A bare "I'm john" only counts when it's a name or looks like one.
            var plain = RxIAm.Match(u.Norm);
            if (plain.Success)
            {
                string w = plain.Groups[1].Value;
                bool capitalized = c.U.Raw.IndexOf(" " + Words.Cap(w), StringComparison.Ordinal) >= 0
                                   || c.U.Raw.StartsWith(Words.Cap(w), StringComparison.Ordinal);
                // A known first name counts in any case; another word must be capitalized and not
                // a stop word.
                if (Words.FirstNames.Contains(w) || (capitalized && !Words.Stop.Contains(w))) candidate = w;
            }
        }

        if (candidate == null || candidate.Length < 2 || NotNames.Contains(candidate) || Words.Stop.Contains(candidate)) return null;
        return Words.Cap(candidate);
    }

    /// <summary>A single word typed as the whole reply to a name question:
    /// “john”, “jo smith”, “jo”. People give their name this way more often
    /// than in a sentence, and a regex never catches it.</summary>
    private static string BareName(Utterance u)
    {
        // Rejects questions, any '?', empty lines and lines longer than two words.
        if (u.Question || u.Raw.IndexOf('?') >= 0 || u.Words.Length == 0 || u.Words.Length > 2) return null;
        var keep = new List<string>();
        foreach (string w in u.Words)
        {
            // Only words of two or more letters that are not ordinary words stay as candidates.
            if (w.Length >= 2 && !Words.Stop.Contains(w) && !NotNames.Contains(w) && !NotNameWords.Contains(w)) keep.Add(w);
        }
        if (keep.Count == 0) return null;
        // With one kept word, it is taken if it is a known name, was typed capitalized anywhere,
        // or was the only word: in answer to a name question, "dude" alone becomes "Dude".
        string first = keep[0];
        // Looks for the capitalized form anywhere in Raw, not only as a whole word.
        bool firstCapital = u.Raw.IndexOf(Words.Cap(first), StringComparison.Ordinal) >= 0;
        // Example: "Jo Smith" keeps both words and gives "Jo"; "red car" keeps only "red", which
        // is neither a known name nor capitalized in a two-word line, so it gives null.
        if (keep.Count == 2)
        {
            // first [last]: only as the whole line, and only when what stands
            // alone is a name. Two ordinary words is not someone's name.
            if (!Words.FirstNames.Contains(first) && !(firstCapital && u.Raw.IndexOf(Words.Cap(keep[1]), StringComparison.Ordinal) >= 0)) return null;
            return Words.Cap(first);
        }
        // One word: a name they're known to use, or the whole line was one word.
        return (Words.FirstNames.Contains(first) || firstCapital || u.Words.Length == 1) ? Words.Cap(first) : null;
    }

    /// <summary>
    /// Stores the name for this character and for the town, and warms them slightly; the reply
    /// depends on whether a name was known before.
    /// </summary>
    private static string Introduced(Ctx c, string name)
    {
        var m = c.M;
        string had = m.D.PlayerName;
        m.D.PlayerName = name;
        c.Name = name;
        // The town-wide name lets strangers say they heard of the player in Greet.
        Minds.Town.PlayerName = name;
        m.D.Warmth += 0.03f;
        m.Mood += 0.05f;
        // First introduction: a meet line.
        if (string.IsNullOrEmpty(had))
        {
            string first = Pick(c, "meet", Lines.Meet);
            // If the chosen meet line mentions the character's own first name, they count as
            // having told it, and AskName later answers with "name again".
            if (first.Contains(c.S.First)) m.D.ToldName = true;
            return first;
        }
        // The same name again, compared ignoring case, gets a meet-again line.
        if (string.Equals(had, name, StringComparison.OrdinalIgnoreCase)) return Pick(c, "meetagain", Lines.MeetAgain);
        // A different name: the old one is kept for {old} in the changed-name lines.
        c.Old = had;
        return Pick(c, "meetchanged", Lines.MeetChanged);
    }

    // ---- memory ----------------------------------------------------

    private static string Remember(Ctx c)
    {
        // Answers with the name first, then with a stored fact, then with having talked before.
        var m = c.M;
        if (c.Name.Length > 0) return Pick(c, "remname", Lines.RememberName);
        if (m.D.Talks > 0)
        {
            // The newest fact of these kinds becomes a phrase such as "you're into jazz" through
            // FactPhrase.
            var f = m.LatestFact("like", "job", "home", "have", "want", "plan", "hate");
            if (f != null) { c.X = FactPhrase(f); return Pick(c, "remfact", Lines.RememberFact); }
            // They have talked before but nothing is stored: they remember the face.
            return Pick(c, "remface", Lines.RememberFace);
        }
        // No earlier talks at all.
        return Pick(c, "remno", Lines.RememberNo);
    }

    private static string AskName(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Cops answer name questions their own way.
        if (s.Role == Role.Cop) return Pick(c, "namecop", Lines.NameCop);
        if (m.D.ToldName && m.D.Talks > 0) return Pick(c, "nameagain", Lines.NameAgain);
        // Suspicion needs a stranger who is paranoid (over 0.72), a supplier or a rival. Add comes
        // last in the condition, so the one allowed suspicious answer is used up only when the
        // rest holds.
        if ((c.T.Paranoid > 0.72f || s.Role == Role.Supplier || s.Role == Role.Rival) && c.Fam == 0 && AskedNameOnce.Add(m.Id))
            return Pick(c, "namesus", Lines.NameSuspicious);
        // After this the character counts as having told the name.
        m.D.ToldName = true;
        string line = Pick(c, "nametell", Lines.NameTell);
        // Half the time, if the player's name is unknown and Familiarity is at most 1, they ask it
        // back and set a pending Name question.
        if (c.Name.Length == 0 && c.Fam <= 1 && c.R.Next(2) == 0)
        {
            line += " " + Pick(c, "nameback", Lines.NameAskBack);
            m.Pending = Ask.Name;
            c.AskedSomething = true;
        }
        return line;
    }

    // ---- closings -------------------------------------------------

    private static string Bye(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Fear and annoyance are checked before role, so even a cop says a scared goodbye when
        // fear is over 0.5.
        if (m.Fear > 0.5f) return Pick(c, "byescared", Lines.ByeScared);
        if (m.Annoy > 0.45f) return Pick(c, "byeannoyed", Lines.ByeAnnoyed);
        if (s.Role == Role.Cop) return Pick(c, "byecop", Lines.ByeCop);
        if (Boss(s)) return Pick(c, "byeboss", Lines.ByeBoss);
        return c.Fam >= 2 ? Pick(c, "byefriend", Lines.ByeFriend) : Pick(c, "bye", Lines.Bye);
    }

    private static string Thanks(Ctx c)
    {
        // Thanks raises mood and warmth a little; annoyance over 0.45 gets a curt reply.
        c.M.Mood += 0.05f; c.M.D.Warmth += 0.01f;
        return c.M.Annoy > 0.45f ? Pick(c, "thanksannoyed", Lines.ThanksAnnoyed) : Pick(c, "thanks", Lines.Thanks);
    }

    private static string Sorry(Ctx c)
    {
        var m = c.M;
        // An apology matters only when they are upset or m.RecentInsult() is below zero. Forgiving
        // needs Warm over 0.35 or Warmth over 0.2; it lowers Annoy and Fear and clears IgnoreUntil.
        // The grudge takes only 0.1 off Annoy.
        if (m.Annoy > 0.25f || m.Fear > 0.25f || m.RecentInsult() < 0)
        {
            if (c.T.Warm > 0.35f || m.D.Warmth > 0.2f)
            {
                // These may push Annoy and Fear below zero; Clamp in Respond brings them back to
                // zero.
                m.Annoy -= 0.35f; m.Fear -= 0.25f; m.D.Warmth += 0.03f; m.IgnoreUntil = 0;
                return Pick(c, "sorryok", Lines.SorryForgive);
            }
            m.Annoy -= 0.1f;
            return Pick(c, "sorryno", Lines.SorryGrudge);
        }
        // Nothing to forgive: a light answer.
        return Pick(c, "sorrynone", Lines.SorryNone);
    }

    private static string LikesYou(Ctx c)
    {
        // Example: Warmth 0.1, Rel 0.7 and Mood 0.5 give 0.1 + 0.2 + 0.15 = 0.45, over 0.35, so
        // the high lines.
        float liking = c.M.D.Warmth + (c.S.Rel - 0.5f) + c.M.Mood * 0.3f;
        if (liking > 0.35f) return Pick(c, "likeshigh", Lines.LikesYouHigh);
        if (liking > -0.1f) return Pick(c, "likesmid", Lines.LikesYouMid);
        return Pick(c, "likeslow", Lines.LikesYouLow);
    }

    private static string Flirt(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Every flirt is counted, even those a cop or the player's people turn aside.
        m.D.Flirts++;
        if (s.Role == Role.Cop) return Pick(c, "flirtcop", Lines.FlirtCop);
        if (Boss(s)) return Pick(c, "flirtboss", Lines.FlirtBoss);
        // Example: Warmth 0.2, Mood 0.5, Warm 0.6 and Rel 0.8 give 0.2 + 0.15 + 0.18 + 0.15 =
        // 0.68, over 0.5, so the flirt is welcomed.
        float open = m.D.Warmth + m.Mood * 0.3f + c.T.Warm * 0.3f + (s.Rel - 0.5f) * 0.5f;
        if (open <= 0.5f)
        {
            // After more than four flirts, each refusal also annoys.
            if (m.D.Flirts > 4) m.Annoy += 0.08f;
            // A pet owner turns it aside with a pet line three times in ten.
            if (c.T.Pet != null && c.R.Next(10) < 3) return Pick(c, "flirtpet", Lines.FlirtPet);
            return Pick(c, "flirtno", Lines.FlirtNo);
        }
        m.Mood += 0.1f; c.ForcedEmotion = "Happy";
        return Pick(c, "flirtyes", Lines.FlirtYes);
    }

    private static string Compliment(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Compliments are counted per character across meetings.
        m.D.Compliments++;
        m.D.Warmth += 0.05f;
        // Grumpiness dulls the mood lift: Grumpy 1 halves 0.22 to 0.11.
        m.Mood += 0.22f * (1f - c.T.Grumpy * 0.5f);
        m.Annoy -= 0.15f;
        // The test for exactly three means the rumor starts once, not on every later compliment.
        if (m.D.Compliments == 3) Minds.Deed("nice", s); // a third kind word starts a rumor

        if (s.Role == Role.Cop) return Pick(c, "compcop", Lines.ComplimentCop);
        if (Boss(s)) return Pick(c, "compboss", Lines.ComplimentBoss);
        // After three compliments, half the replies note the repetition.
        if (m.D.Compliments > 3 && c.R.Next(2) == 0) return Pick(c, "comprepeat", Lines.ComplimentRepeat);
        if (c.T.Paranoid > 0.7f && c.Fam == 0) return Pick(c, "compsus", Lines.ComplimentSuspicious);
        if (c.T.Grumpy > 0.7f) return Pick(c, "compgrumpy", Lines.ComplimentGrumpy);
        c.ForcedEmotion = "Happy";
        return Pick(c, "compwarm", Lines.ComplimentWarm);
    }

    /// <summary>
    /// Raises annoyance, lowers mood and warmth, and tracks insults in a ten-minute window that
    /// escalates to a rumor and then to ignoring.
    /// </summary>
    private static string Insult(Ctx c, Reply r)
    {
        var m = c.M; var s = c.S;
        float now = Time.unscaledTime;
        m.D.Insults++;
        // Annoyance rises by 0.3 plus 0.15 times Grumpy.
        m.Annoy += 0.3f + c.T.Grumpy * 0.15f;
        m.Mood -= 0.2f;
        m.D.Warmth -= 0.06f;
        // Timid characters (Nerve under 0.35) are also a little scared.
        if (c.T.Nerve < 0.35f) m.Fear += 0.12f;

        if (!InsultTimes.TryGetValue(m.Id, out var recent)) InsultTimes[m.Id] = recent = new List<float>();
        // Example: insults at 0, 100 and 200 seconds make three and start ignoring; at 0 and 700
        // the first is dropped, so the count is 1.
        recent.RemoveAll(t => now - t > 600f);
        recent.Add(now);

        // Only the second insult in the window is recorded as a town deed, so the town hears of it
        // once per run of insults.
        if (recent.Count == 2) Minds.Deed("insult", s); // a second insult is the town's news now
        // Timid non-cops look concerned rather than angry.
        c.ForcedEmotion = c.T.Nerve < 0.35f && s.Role != Role.Cop ? "Concerned" : "Angry";

        if (recent.Count >= 3)
        {
            // The third insult silences the character for 60 seconds and ends the conversation.
            m.IgnoreUntil = now + 60f;
            r.Ends = true;
            return Pick(c, "insultdone", Lines.InsultDone);
        }
        if (s.Role == Role.Cop) return Pick(c, "insultcop", Lines.InsultCop);
        if (Boss(s)) return Pick(c, "insultboss", Lines.InsultBoss);
        // Characters with Humor over 0.65 laugh it off, looking Annoyed instead of Angry.
        if (c.T.Humor > 0.65f) { c.ForcedEmotion = "Annoyed"; return Pick(c, "insultfunny", Lines.InsultFunny); }
        return c.T.Nerve < 0.35f ? Pick(c, "insultsoft", Lines.InsultSoft) : Pick(c, "insulttough", Lines.InsultTough);
    }

    private static string Threat(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Each threat is counted, cools warmth by 0.12 and is recorded as a town deed.
        m.D.Threats++;
        m.D.Warmth -= 0.12f;
        Minds.Deed("threat", s);

        // Only this mind reacts here; the deed carries the word to others.
        if (s.Role == Role.Cop) { m.Annoy += 0.4f; c.ForcedEmotion = "Angry"; return Pick(c, "threatcop", Lines.ThreatCop); }
        if (Boss(s)) { m.Fear += 0.2f; c.ForcedEmotion = "Concerned"; return Pick(c, "threatboss", Lines.ThreatBoss); }
        if (s.Role == Role.Fighter) { m.Annoy += 0.3f; c.ForcedEmotion = "Angry"; return Pick(c, "threatfighter", Lines.ThreatFighter); }
        if (s.Role == Role.Rival || c.T.Nerve >= 0.5f) { m.Annoy += 0.4f; c.ForcedEmotion = "Angry"; return Pick(c, "threatbrave", Lines.ThreatBrave); }
        // Anyone not matched above is timid and scared: fear rises by 0.65.
        m.Fear += 0.65f; c.ForcedEmotion = "Scared";
        return Pick(c, "threatscared", Lines.ThreatScared);
    }

    private static string Joke(Ctx c)
    {
        var m = c.M;
        var order = new List<int>();
        // Indexes of every joke, shuffled below.
        for (int i = 0; i < Lines.Jokes.Length; i++) order.Add(i);
        // Seeded with the character's Seed, so each character always shuffles the jokes into the
        // same order.
        var rng = new Random((int)c.T.Seed);
        // Fisher-Yates shuffle over the index list.
        for (int i = order.Count - 1; i > 0; i--) { int j = rng.Next(i + 1); (order[i], order[j]) = (order[j], order[i]); }

        int pick = -1;
        // The first joke in this character's order that it has not told yet.
        foreach (int i in order) if (!m.D.Jokes.Contains(i)) { pick = i; break; }
        // All jokes told: an "out of jokes" line.
        if (pick < 0) return Pick(c, "jokeout", Lines.JokeOut);

        m.D.Jokes.Add(pick);
        m.Mood += 0.1f;
        // Recorded so laughter in the next 25 seconds reads as laughing at this joke.
        JokeAt[m.Id] = Time.unscaledTime;
        c.ForcedEmotion = "Happy";
        string joke = Lines.Jokes[pick];
        // Low-humor characters (under 0.3) add an intro before the joke.
        return c.T.Humor < 0.3f ? Pick(c, "jokeintro", Lines.JokeIntro) + " " + joke : joke;
    }

    private static string News(Ctx c)
    {
        var s = c.S;
        // asked is true, so gossip about anyone in town counts, not only about friends.
        string gossip = Gossip(c, asked: true);
        if (gossip != null) return gossip;
        // With more than 18 town customers, non-cops sometimes talk about business.
        if (s.TownCustomers > 18 && c.R.Next(3) == 0 && s.Role != Role.Cop) return Pick(c, "newsbiz", Lines.NewsBusiness);
        // A random friend's name fills {other}.
        if (s.Friends.Count > 0 && c.R.Next(3) == 0) { c.Other = s.Friends[c.R.Next(s.Friends.Count)]; return Pick(c, "newsfriend", Lines.NewsFriend); }
        return Pick(c, "news", Lines.News);
    }

    private static string Home(Ctx c)
    {
        // Strangers who are paranoid (over 0.65), suppliers, rivals or cops won't say where they
        // live.
        if (c.Fam == 0 && (c.T.Paranoid > 0.65f || c.S.Role == Role.Supplier || c.S.Role == Role.Rival || c.S.Role == Role.Cop))
            return Pick(c, "homesus", Lines.HomeSuspicious);
        return Pick(c, "home", Lines.Home);
    }

    /// <summary>What they do. Their own words first: if the character has a
    /// job, the bio's job is that job, not a guess made from their shop.</summary>
    private static string Job(Ctx c)
    {
        // A job from the character's bio is preferred over one guessed from role or Kind.
        var s = c.S;
        var bio = c.T.Bio;
        // The bio job is skipped only half the time, and only for a stranger with Paranoid of 0.8
        // or more.
        if (bio != null && !string.IsNullOrEmpty(bio.Job))
        {
            // mostly when asked cold, or when they know you; not to a stranger every time
            if (c.Fam > 0 || c.T.Paranoid < 0.8f || c.R.Next(2) == 0)
            {
                // Asked again soon after, they mostly point back to what they said.
                if (!c.M.UsedLines.Contains("biojob") || c.R.Next(3) == 0) { Use(c.M, "biojob"); return bio.Job; }
                // Reached when "biojob" is still in this character's recent keys and the
                // one-in-three repeat did not happen.
                return Fill(c, c.R.Next(2) == 0 ? "Like I said, that's my line of work." : "I told you already. Same as yesterday.");
            }
        }
        // Without a bio job, the answer comes from role, then staff kind, then worker type, and
        // finally shop kind.
        switch (s.Role)
        {
            case Role.Cop: return Pick(c, "jobcop", Lines.JobCop);
            case Role.Dealer: return s.Recruited ? Pick(c, "jobdealerr", Lines.JobDealerRecruited) : Pick(c, "jobdealer", Lines.JobDealer);
            case Role.Supplier: return Pick(c, "jobsupplier", Lines.JobSupplier);
            case Role.Fighter: return Pick(c, "jobfighter", Lines.JobFighter);
            case Role.Rival: return Pick(c, "jobrival", Lines.JobRival);
            case Role.Guard: return Pick(c, "jobguard", Lines.JobGuard);
            case Role.Cook: return Pick(c, "jobcook", Lines.JobCook);
            case Role.Crew: return Pick(c, "jobcrew", Lines.JobCrew);
            // Staff with another kind fall through to the shop kinds below.
            case Role.Staff:
                if (s.Kind == "bartender") return Pick(c, "jobbartender", Lines.JobBartender);
                if (s.Kind == "bouncer") return Pick(c, "jobbouncer", Lines.JobBouncer);
                if (s.Kind == "dj") return Pick(c, "jobdj", Lines.JobDj);
                break;
            // Employees answer by the kind of work they were hired for.
            case Role.Worker:
                // A worker type not listed falls through to the shop kinds as well.
                switch (s.WorkerType)
                {
                    case "Botanist": return Pick(c, "jobbotanist", Lines.JobBotanist);
                    case "Handler": return Pick(c, "jobhandler", Lines.JobHandler);
                    case "Chemist": return Pick(c, "jobchemist", Lines.JobChemist);
                    case "Cleaner": return Pick(c, "jobcleaner", Lines.JobCleaner);
                }
                break;
        }
        // The last fallback uses Kind; anything unknown gets the generic job bank.
        return s.Kind switch
        {
            "hardware" => Pick(c, "jobhardware", Lines.JobHardware),
            "cars" => Pick(c, "jobcars", Lines.JobCars),
            "realty" => Pick(c, "jobrealty", Lines.JobRealty),
            "fixer" => Pick(c, "jobfixer", Lines.JobFixer),
            "artist" => Pick(c, "jobartist", Lines.JobArtist),
            _ => Pick(c, "job", Lines.Job),
        };
    }

    private static string Product(Ctx c)
    {
        var m = c.M; var s = c.S;
        // Roles listed here answer in role; townies, customers and guards go on to the checks
        // below.
        switch (s.Role)
        {
            case Role.Cop:
                m.Annoy += 0.1f; c.ForcedEmotion = "Annoyed";
                return Pick(c, "sellcop", Lines.SellCop);
            case Role.Dealer:
                return s.Recruited ? Pick(c, "selldealer", Lines.SellDealer) : Pick(c, "sellno", Lines.SellNo);
            case Role.Supplier:
                return Pick(c, "buysupplier", Lines.BuySupplier);
            case Role.Worker: case Role.Crew:
                return Pick(c, "sellworker", Lines.SellWorker);
            case Role.Fighter:
                return Fill(c, c.R.Next(2) == 0 ? "I don't touch that stuff before a fight." : "My body's a temple. A sore temple, but still.");
            case Role.Rival:
                return Fill(c, c.R.Next(2) == 0 ? "Not on our turf you don't." : "You're selling here? Bold. Real bold.");
            case Role.Staff:
                return Fill(c, c.R.Next(2) == 0 ? "Not in here, please." : "I'd keep that quiet if I were you.");
            case Role.Cook:
                return Fill(c, c.R.Next(2) == 0 ? "I just sell food, friend." : "The only thing I'm cooking is lunch.");
        }
        // Police nearby scare everyone not handled above.
        if (s.CopsNear > 0) { m.Fear += 0.15f; c.ForcedEmotion = "Scared"; return Pick(c, "sellcops", Lines.SellCopsNear); }
        // A known customer with Addiction of 0.3 or more is eager.
        if (s.Role == Role.Customer && s.Known && s.Addiction >= 0.3f) { c.ForcedEmotion = "Happy"; return Pick(c, "sellcraving", Lines.SellCraving); }
        if (s.Role == Role.Customer) return Pick(c, "sellno", Lines.SellNo);
        // Everyone else is surprised and a little annoyed.
        m.Annoy += 0.05f; c.ForcedEmotion = "Surprised";
        return Pick(c, "sellshock", Lines.SellShock);
    }

    private static string Buy(Ctx c)
    {
        var s = c.S;
        // Only recruited dealers and suppliers answer as sellers.
        if (s.Role == Role.Dealer && s.Recruited) return Pick(c, "buydealer", Lines.BuyDealer);
        if (s.Role == Role.Supplier) return Pick(c, "buysupplier", Lines.BuySupplier);
        // Shops, staff and cooks answer as sellers of their own goods.
        if (s.Kind == "hardware" || s.Kind == "cars" || s.Kind == "realty" || s.Role == Role.Staff || s.Role == Role.Cook)
            return Pick(c, "buyshop", Lines.BuyShop);
        return Pick(c, "buytownie", Lines.BuyTownie);
    }

    private static string Police(Ctx c)
    {
        var s = c.S;
        if (s.Role == Role.Cop) return Pick(c, "policecop", Lines.PoliceCop);
        if (s.Pursuit > 0) { c.M.Fear += 0.1f; return Pick(c, "policewanted", Lines.PoliceWanted); }
        // && binds tighter than ||, so the addiction test applies only to customers; dealers,
        // suppliers and rivals are always shady about police.
        if (s.Role == Role.Dealer || s.Role == Role.Supplier || s.Role == Role.Rival || s.Role == Role.Customer && s.Addiction > 0.4f)
            return Pick(c, "policeshady", Lines.PoliceShady);
        return Pick(c, "policetownie", Lines.PoliceTownie);
    }

    /// <summary>Stable opinion about a topic: likes, meh, dislikes or curious,
    /// same answer every time this character meets it.</summary>
    private static int Feels(Ctx c, string topic)
    {
        // Hashes the topic and mixes in the character's Seed, with the product wrapping in
        // unsigned arithmetic, then takes the result modulo 100. Values 0 to 35 mean likes (0), 36
        // to 59 indifferent (1), 60 to 85 dislikes (2) and 86 to 99 curious (3). The same topic
        // always gives the same answer for one character.
        int s = (int)((Traits.Hash(topic) ^ (c.T.Seed * 2654435761u)) % 100u);
        if (s < 36) return 0;
        if (s < 60) return 1;
        if (s < 86) return 2;
        return 3;
    }

    private static string Opinion(Ctx c, string rest)
    {
        var m = c.M;
        // At most four words of what follows the opinion phrase.
        string topic = Words.Short(rest, 4);
        // Pronouns give nothing to hold an opinion on.
        if (topic.Length == 0 || topic == "it" || topic == "that" || topic == "this")
            return Pick(c, "maybe", Lines.AnswerMaybe);
        // "what do you think of me" is a question about liking.
        if (topic == "me" || topic.StartsWith("me ")) return LikesYou(c);

        // The topic is parsed again so product, police and region words can be matched in it
        // alone.
        var tu = Utterance.Parse(topic);
        if (HasProduct(tu)) return Product(c);
        if (tu.Any(CopWords)) return Police(c);
        if (tu.Any(RegionWords))
        {
            c.X = Words.Title(topic);
            // For regions only a dislike (2) gives the hate lines; every other value gives like
            // lines.
            return Feels(c, topic) == 2 ? Pick(c, "regionhate", Lines.RegionHate) : Pick(c, "regionlike", Lines.RegionLike);
        }

        // one name or two: "what do you think of caleb fox" is a question
        // about a person even when the second name goes missed
        string first = tu.Words.Length > 0 ? tu.Words[0] : "";
        // A person from town: at most two words, first word over two letters, not the character's
        // own first name, and in the cached names.
        if (tu.Words.Length <= 2 && first.Length > 2 && first != c.S.First.ToLowerInvariant() && TownNames().ContainsKey(first))
        {
            c.X = Words.Cap(first);
            // Friends are always spoken of as friends.
            if (c.S.Friends.Exists(f => f.Equals(first, StringComparison.OrdinalIgnoreCase))) return Pick(c, "personfriend", Lines.PersonFriend);
            int pf = Feels(c, first);
            // Likes (0) and dislikes (2) map to their lines; indifferent and curious both say they
            // don't know them.
            return pf == 2 ? Pick(c, "personhate", Lines.PersonHate)
                 : pf == 0 ? Pick(c, "personlike", Lines.PersonLike)
                 : Pick(c, "personunknown", Lines.PersonUnknown);
        }

        // The reflected topic fills {topic} and is counted in the mind's topic history.
        c.Topic = Words.Reflect(topic);
        // The count is read before m.Topic records this mention, so "before" counts only earlier
        // mentions.
        m.D.Topics.TryGetValue(c.Topic, out int before);
        m.Topic(c.Topic);
        // A topic asked about before gets an "asked again" line half the time.
        if (before >= 1 && c.R.Next(2) == 0) return Pick(c, "opagain", Lines.OpinionAgain);

        switch (Feels(c, topic))
        {
            case 0: m.Mood += 0.05f; return Pick(c, "oplike", Lines.OpinionLike);
            case 2: return Pick(c, "ophate", Lines.OpinionHate);
            case 3: return Pick(c, "opcurious", Lines.OpinionCurious);
            default: return Pick(c, "opmeh", Lines.OpinionMeh);
        }
    }

    /// <summary>Town member names, cached for a minute.</summary>
    private static Dictionary<string, string> TownNames()
    {
        // Names are reloaded from People at most once a minute.
        if (_names == null || Time.unscaledTime - _namesAt > 60f) { _names = People.Names(); _namesAt = Time.unscaledTime; }
        return _names;
    }

    /// <summary>
    /// Returns "the " when the text starts with it after leading spaces, otherwise empty; null
    /// counts as empty.
    /// </summary>
    private static string The(string raw) => (raw ?? "").TrimStart().StartsWith("the ") ? "the " : "";

    private static string Statement(Ctx c)
    {
        var m = c.M; var u = c.U;
        int day = c.S.DayIndex;
        // Only lines containing "i" or starting with " i " are about the player; others return
        // null at once.
        if (!u.Has("i") && !u.Norm.StartsWith(" i ")) return null;

        // Plans, wants, places. Only things the player says about themselves.
        var plan = RxPlan.Match(u.Norm);
        // A plan that contains a threat phrase is not kept as a plan.
        if (plan.Success && !u.Any(ThreatPhrases))
        {
            c.X = Words.Reflect(Words.Short(plan.Groups[1].Value, 5));
            // Facts are stored with the day, so Dress can ask about them later and Remember can
            // bring them up.
            if (c.X.Length > 1) { m.Fact("plan", c.X, day); return Pick(c, "plan", Lines.Plan); }
        }
        var home = RxHome.Match(u.Norm);
        if (home.Success)
        {
            c.X = Words.Title(Words.Reflect(Words.Short(home.Groups[1].Value, 3)));
            if (c.X.Length > 1) { m.Fact("home", c.X, day); return Pick(c, "phome", Lines.PlayerHome); }
        }
        var work = RxWork.Match(u.Norm);
        if (work.Success)
        {
            var raw = work.Groups[1].Value.Trim();
            // A leading article is kept in front of the shortened place.
            var lead = raw.StartsWith("a ") ? "a " : raw.StartsWith("an ") ? "an " : raw.StartsWith("the ") ? "the " : "";
            var place = lead + Words.Reflect(Words.Short(raw, 4));
            if (place.Length > 1)
            {
                c.X = "at " + place;
                m.Fact("job", "work at " + place, day);
                // {x2} is not a placeholder Fill knows, so it survives Fill and is replaced with
                // the place here; X still holds "at " plus the place.
                return Fill(c, c.R.Next(2) == 0 ? "You work at {x2}? How's that going?" : "At {x2}, huh? Bet you've got stories.").Replace("{x2}", place);
            }
        }

        // "i am a developer", "i am the boss", "i am an artist"
        var identity = RxIdentity.Match(u.Norm);
        if (identity.Success)
        {
            string w = Words.Short(identity.Groups[1].Value, 3);
            // "fan of" is left for RxLike, and "bit" or "little" for RxFeel.
            if (!w.StartsWith("fan of ") && !w.StartsWith("big fan of") && w.Length > 1 && !w.StartsWith("bit") && !w.StartsWith("little"))
            {
                // The article is rebuilt from the first letter: "i am an artist" gives "an artist"
                // and "i am a developer" gives "a developer".
                string article = "aeiou".IndexOf(w[0]) >= 0 ? "an " : "a ";
                c.X = article + Words.Reflect(w);
                // Stored as a job, so FactPhrase later says "you're an artist".
                m.Fact("job", c.X, day);
                return Pick(c, "pjob", Lines.PlayerJob);
            }
        }

        // Dislikes are tried before likes and feelings; see RxHate.
        var hate = RxHate.Match(u.Norm);
        if (hate.Success)
        {
            c.X = The(hate.Groups[1].Value) + Words.Reflect(Words.Short(hate.Groups[1].Value, 4));
            // "me" and "you" are not topics to store.
            if (c.X.Length > 1 && c.X != "me" && c.X != "you")
            {
                m.Fact("hate", c.X, day); m.Topic(c.X);
                // Feels 2 agrees, 0 disagrees, and anything else just acknowledges.
                return Feels(c, c.X) == 2 ? Pick(c, "hatesame", Lines.HateSame) : Feels(c, c.X) == 0 ? Pick(c, "hatediff", Lines.HateDiff) : Pick(c, "ack", Lines.Ack);
            }
        }

        var like = RxLike.Match(u.Norm);
        if (like.Success)
        {
            c.X = The(like.Groups[1].Value) + Words.Reflect(Words.Short(like.Groups[1].Value, 4));
            if (c.X.Length > 1 && c.X != "me" && c.X != "you")
            {
                m.Fact("like", c.X, day); m.Topic(c.X);
                int f = Feels(c, c.X);
                // Shared taste warms the character a little.
                if (f == 0) { m.Mood += 0.08f; m.D.Warmth += 0.02f; return Pick(c, "likesame", Lines.LikeSame); }
                return f == 2 ? Pick(c, "likediff", Lines.LikeDiff) : Pick(c, "likemeh", Lines.LikeMeh);
            }
        }

        var feel = RxFeel.Match(u.Norm);
        if (feel.Success)
        {
            string f = feel.Groups[1].Value;
            // "not" ends Statement with null, so a line like "i am not sure" is also not tried for
            // have or want.
            if (f == "not") return null;
            c.X = f;
            // Only good, tired, sad, angry and sick feelings are stored as facts.
            if (GoodFeel.Contains(f)) { m.Mood += 0.05f; m.Fact("feel", f, day); return Pick(c, "feelgood", Lines.FeelGood); }
            if (TiredFeel.Contains(f)) { m.Fact("feel", f, day); return Pick(c, "feeltired", Lines.FeelTired); }
            if (f == "hungry" || f == "starving") return Pick(c, "feelhungry", Lines.FeelHungry);
            if (SadFeel.Contains(f)) { m.Fact("feel", f, day); m.Mood -= 0.05f; return Pick(c, "feelsad", Lines.FeelSad); }
            if (f == "bored") return Pick(c, "feelbored", Lines.FeelBored);
            if (AngryFeel.Contains(f)) { m.Fact("feel", f, day); return Pick(c, "feelangry", Lines.FeelAngry); }
            if (HighFeel.Contains(f)) return Pick(c, "feelhigh", Lines.FeelHigh);
            if (f == "broke" || f == "poor") return Pick(c, "feelbroke", Lines.FeelBroke);
            if (f == "sick" || f == "ill" || f == "unwell") { m.Fact("feel", f, day); return Pick(c, "feelsick", Lines.FeelSick); }
            if (ScaredFeel.Contains(f)) return Pick(c, "feelscared", Lines.FeelScaredYou);
            if (f == "lonely" || f == "alone") return Pick(c, "feellonely", Lines.FeelLonely);
            // Another word gets a general reply only if it is longer than three letters, not a
            // stop word and not ending in "ing".
            if (f.Length > 3 && !Words.Stop.Contains(f) && !f.EndsWith("ing")) return Pick(c, "feelother", Lines.FeelOther);
        }

        var have = RxHave.Match(u.Norm);
        // Phrases where "have" or "got" is not about owning something are excluded.
        if (have.Success && !u.Any(new[] { "i have to", "i have been", "i got to", "i have a question", "i got a question", "i have no", "i have got to" }))
        {
            c.X = Words.Reflect(Words.Short(have.Groups[1].Value, 4));
            if (c.X.Length > 1) { m.Fact("have", c.X, day); return Pick(c, "have", Lines.Have); }
        }
        var want = RxWant.Match(u.Norm);
        // Wanting to talk or ask is not a want to store.
        if (want.Success && !u.Any(new[] { "i want to talk", "i need to talk", "i want to ask", "i need to ask" }))
        {
            c.X = Words.Reflect(Words.Short(want.Groups[1].Value, 4));
            if (c.X.Length > 1) { m.Fact("want", c.X, day); return Pick(c, "want", Lines.Want); }
        }
        return null;
    }

    /// <summary>
    /// "of course" and the other phrases count as yes anywhere in the line.
    /// </summary>
    private static bool Yes(Utterance u) => u.Words.Length > 0 && (u.Words[0] == "yes" || u.Words[0] == "sure" || u.Words[0] == "okay" || u.Words[0] == "definitely" || u.Words[0] == "absolutely"
        || u.Words[0] == "totally" || u.Words[0] == "alright" || u.Any(new[] { "of course", "why not", "go ahead", "i do", "i guess", "go for it", "hit me", "sounds good", "let us hear it" }));

    /// <summary>
    /// "pass" and "i am good" count as no anywhere in the line.
    /// </summary>
    private static bool No(Utterance u) => u.Words.Length > 0 && (u.Words[0] == "no" || u.Words[0] == "never" || u.Words[0] == "negative" || u.Any(new[] { "not really", "no thanks", "i do not", "no way", "not at all", "pass", "i am good" }));

    /// <summary>An answer to something they asked last time.</summary>
    private static string Answer(Ctx c, Ask p)
    {
        // Each case returns null when the line does not fit as an answer, which sends it through
        // Think's normal cascade.
        var u = c.U; var m = c.M;
        switch (p)
        {
            case Ask.Name:
                // A refusal to give a name gets the "keep your secret" lines.
                if (No(u) || u.Any(new[] { "not telling", "none of your business", "why do you want", "why", "nobody", "secret" }))
                    return Pick(c, "meetsecret", Lines.MeetSecret);
                // "my name is dude", "i go by jamie", "call me boss", or just "dude"
                string named = ToldName(c, true) ?? BareName(u);
                // ToldName with nameAsked lets "it is sam" count here, and BareName catches a name
                // typed alone.
                return named == null ? null : Introduced(c, named);
            case Ask.HowAreYou:
                // The first feeling word decides; a "not" anywhere flips good words to bad, so
                // "not good" is bad while "pretty good" is good.
                foreach (var w in u.Words)
                {
                    if (GoodFeel.Contains(w) && !u.Has("not")) { m.Mood += 0.05f; return Pick(c, "howgood", Lines.HowAnswerGood); }
                    if (SadFeel.Contains(w) || TiredFeel.Contains(w) || AngryFeel.Contains(w) || w == "bad" || w == "terrible" || w == "awful" || w == "rough" || w == "shit" || w == "crap"
                        || (u.Has("not") && GoodFeel.Contains(w))) return Pick(c, "howbad", Lines.HowAnswerBad);
                }
                // A long answer with no feeling word is not treated as an answer; a short one gets
                // a neutral reply.
                return u.Words.Length > 4 ? null : Pick(c, "howmeh", Lines.HowAnswerMeh);
            case Ask.Job:
                // Lines starting with " i " are left for Statement, which reads "i work at" and "i
                // am a".
                if (u.Norm.StartsWith(" i ") || u.Question || u.Words.Length == 0) return null;
                if (NotAnAnswer.Contains(u.Words[0]) || Directed(u) || u.Any(ThreatPhrases)) return null;
                // Up to five words are taken as a job: "plumber" becomes a stored job fact.
                if (u.Words.Length <= 5)
                {
                    c.X = Words.Reflect(Words.Short(u.Norm, 4));
                    if (c.X.Length > 1) { m.Fact("job", c.X, c.S.DayIndex); return Pick(c, "pjob", Lines.PlayerJob); }
                }
                return null;
            case Ask.Joke:
                // A yes gets the joke at once; a line that is neither yes nor no falls through.
                if (Yes(u)) return Joke(c);
                if (No(u)) return Pick(c, "jokedecline", Lines.JokeDecline);
                return null;
            case Ask.LikeHobby:
                if (Yes(u)) { m.Mood += 0.12f; m.D.Warmth += 0.03f; c.ForcedEmotion = "Happy"; return Pick(c, "hobbyyes", Lines.HobbyYes); }
                if (No(u)) return Pick(c, "hobbyno", Lines.HobbyNo);
                return null;
            case Ask.Help:
                if (No(u) || u.Any(new[] { "never mind", "nevermind", "forget it" })) return Pick(c, "no", Lines.NoFree);
                // && binds tighter than ||: a cool character who is not yet a friend makes an
                // excuse, and so does anyone with Warm of 0.45 or less.
                return m.D.Warmth <= 0.25f && c.Fam < 2 || c.T.Warm <= 0.45f
                    ? Pick(c, "helpexcuse", Lines.HelpExcuse)
                    : Pick(c, "helpyes", Lines.HelpYes);
            case Ask.YesNo:
                if (Yes(u)) return Pick(c, "yes", Lines.YesFree);
                if (No(u)) return Pick(c, "no", Lines.NoFree);
                return null;
        }
        return null;
    }

    private static string Question(Ctx c)
    {
        var u = c.U;
        // Words.Topic picks a topic from the line, given the character's first name; null means
        // none.
        string topic = Words.Topic(u, c.S.First);
        string q = u.Words[0];
        // Any of these as the first word makes it a yes/no question.
        bool yesNo = q == "do" || q == "does" || q == "did" || q == "are" || q == "is" || q == "can" || q == "could" || q == "will" || q == "would" || q == "have" || q == "has" || q == "should" || q == "was" || q == "were";
        if (yesNo)
        {
            // With a topic the answer is stable through Feels; without one it is random from 0 to
            // 3.
            int feels = topic != null ? Feels(c, topic) : c.R.Next(4);
            // 2 answers no, 0 answers yes, and 1 or 3 answer maybe.
            string line = feels == 2 ? Pick(c, "ansno", Lines.AnswerNo)
                : feels == 0 ? Pick(c, "ansyes", Lines.AnswerYes)
                : Pick(c, "ansmaybe", Lines.AnswerMaybe);
            if (topic != null) c.M.Topic(topic);
            return line;
        }
        // a real topic and sometimes they say something about it before answering
        if (topic != null && c.R.Next(3) == 0) { c.Topic = topic; return Pick(c, "acktopic", Lines.AckTopic) + " " + Pick(c, "answh", Lines.AnswerWh); }
        // Wh-questions get a general answer.
        return Pick(c, "answh", Lines.AnswerWh);
    }

    private static string Chat(Ctx c)
    {
        var u = c.U;
        string topic = Words.Topic(u, c.S.First);
        // No topic: a one-word line gets "don't know", a longer one an acknowledgement.
        if (topic == null) return u.Words.Length == 1 ? Pick(c, "unknown", Lines.Unknown) : Pick(c, "ack", Lines.Ack);

        c.Topic = topic;
        c.M.D.Topics.TryGetValue(topic, out int before);
        c.M.Topic(topic);
        // From the third mention of a topic on, the character remarks on the repetition.
        if (before >= 2) return Fill(c, c.R.Next(2) == 0 ? "You really like talking about {topic}, huh?" : "{Topic} again? You've got a one-track mind.");
        string ack = Pick(c, "acktopic", Lines.AckTopic);
        // Likes, dislikes and curiosity add a second sentence; indifference gives the
        // acknowledgement alone.
        switch (Feels(c, topic))
        {
            case 0: return ack + " " + Fill(c, c.R.Next(2) == 0 ? "I'm a fan, honestly." : "Love it.");
            case 2: return ack + " " + Fill(c, c.R.Next(2) == 0 ? "Not my favorite thing." : "Can't say I care for it.");
            case 3: return ack + " " + Fill(c, c.R.Next(2) == 0 ? "Tell me more." : "What about it?");
            default: return ack;
        }
    }

    private static string FactPhrase(FactData f)
    {
        string v = f.Value ?? "";
        // Job facts are stored either as "work at X" or with an article, so they read "you work at
        // X" or "you're a cook".
        return f.Kind switch
        {
            "like" => "you're into " + v,
            "hate" => "you can't stand " + v,
            "job" => v.StartsWith("a ") || v.StartsWith("an ") ? "you're " + v : "you " + v,
            "home" => "you live in " + v,
            "have" => "you've got " + v,
            "want" => "you wanted " + v,
            "plan" => "you were going to " + v,
            "feel" => "you were feeling " + v,
            _ => v,
        };
    }

    /// <summary>Something a friend or anyone did recently. Used when asked
    /// "what's going on" or dropped into small talk a few times a day.</summary>
    private static string Gossip(Ctx c, bool asked)
    {
        // Deeds are walked newest first, so the most recent matching deed is told.
        var s = c.S; var deeds = Minds.Town.Deeds;
        for (int i = deeds.Count - 1; i >= 0; i--)
        {
            var d = deeds[i];
            // Deeds with this character's own Id as WhoId, and deeds more than three days old, are
            // skipped.
            if (d.WhoId == s.Id || s.DayIndex - d.Day > 3) continue;
            bool friend = s.Friends.Exists(f => f.Equals(d.Who, StringComparison.OrdinalIgnoreCase));
            // Unprompted gossip is only about friends.
            if (!friend && !asked) continue;
            // One key per deed, so each character tells a deed once while the key stays in its
            // 48-key history.
            string key = "gossip" + d.Day + d.WhoId + d.Kind;
            if (c.M.UsedLines.Contains(key)) continue;
            Use(c.M, key);
            c.Other = d.Who;
            // Same day gives "today", one day back "yesterday", older "the other day".
            c.When = s.DayIndex == d.Day ? "today" : s.DayIndex - d.Day == 1 ? "yesterday" : "the other day";
            // Bad news about someone cools this character toward the player a little; good news
            // warms them.
            if (d.Kind == "threat") { c.M.D.Warmth -= 0.03f; return Pick(c, "gossipthreat", Lines.GossipThreat); }
            if (d.Kind == "insult") { c.M.D.Warmth -= 0.02f; return Pick(c, "gossipinsult", Lines.GossipInsult); }
            if (d.Kind == "nice") { c.M.D.Warmth += 0.02f; return Pick(c, "gossipnice", Lines.GossipNice); }
        }
        return null;
    }

    // ---- nudges ---------------------------------------------------

    /// <summary>Adds a small extra the character tends toward. Occasional, not every time.</summary>
    private static string Dress(Ctx c, Reply r, string core)
    {
        // Called only when the reply is not Ignored. The core may get a greeting in front, then at
        // most one of gossip, a callback, a question or a small thought, each by chance and by
        // state.
        var m = c.M; var s = c.S;

        // A hello that came along with something else gets a short greeting
        // in front of the answer.
        string lead = c.Greeted && !c.IsGreeting && m.Annoy < 0.35f && m.Fear < 0.35f
            ? (s.Role == Role.Cop ? "Hello." : Boss(s) ? "Hey boss." : c.Fam >= 1 && c.Name.Length > 0 ? "Hey, " + c.Name + "."
               : c.R.Next(2) == 0 ? "Hey." : "Hi.") : null;
        // Example: "hey, where is the docks" answered by a friend whose name is known starts with
        // "Hey, Sam." before the directions.
        if (lead != null) core = lead + " " + core;

        // No extras when leaving, ignoring, or when annoyance or fear is 0.35 or more.
        if (r.Ends || r.Ignored || m.Annoy >= 0.35f || m.Fear >= 0.35f) return core;
        // Long replies get nothing added.
        if (core.Length > 120) return core;

        // A rumor about someone else, for the people who talk and know things.
        if (c.T.Chatty > 0.35f && c.R.NextDouble() < 0.45)
        {
            // Characters with Chatty over 0.35 add friend gossip 45% of the time when there is
            // any.
            string gossip = Gossip(c, asked: false);
            if (gossip != null) return core + " " + gossip;
        }

        // Nobody asks five questions in a row.
        if (c.AskedSomething || core.EndsWith("?")) return core;

        // Chance of adding something: 0.12 plus 0.33 times Chatty, so from 12% at Chatty 0 to 45%
        // at Chatty 1.
        double wantsQuestion = 0.12 + c.T.Chatty * 0.33;
        if (c.R.NextDouble() >= wantsQuestion) return core;

        // Sometimes the extra question is about something they already know
        // about you.
        var fact = m.LatestFact("like", "job", "want", "plan", "feel", "have");
        // One time in three the addition is about a fact the player told.
        if (fact != null && c.R.Next(3) == 0)
        {
            // A feeling only counts on the day it was told; anything else
            // only once a day has passed.
            bool due = fact.Kind == "feel" ? fact.Day == s.DayIndex : fact.Day < s.DayIndex;
            if (due)
            {
                string v = fact.Value ?? "";
                string callback = fact.Kind switch
                {
                    "like" => "Still into " + v + "?",
                    "job" => v.StartsWith("a ") || v.StartsWith("an ") ? "Still " + v + "?" : "How's work going?",
                    "want" => "Did you ever get " + v + "?",
                    "plan" => "Did you ever " + v + "?",
                    "feel" => "Still feeling " + v + "?",
                    "have" => "How's " + (v.StartsWith("a ") ? "the " + v[2..] : v.StartsWith("an ") ? "the " + v[3..] : v) + " working out?",
                    _ => null,
                };
                // Each fact value is called back once while "cb" plus the value stays in this
                // character's history; the callback is a yes/no question.
                if (callback != null && !m.UsedLines.Contains("cb" + v)) { Use(m, "cb" + v); m.Pending = Ask.YesNo; return core + " " + callback; }
            }
        }

        // Half the time a getting-to-know question is tried instead.
        if (c.R.Next(2) == 0)
        {
            var asks = new List<(string line, Ask ask)>();
            if (c.Name.Length == 0 && !Boss(s) && s.Role != Role.Cop) asks.Add(("What's your name, anyway?", Ask.Name));
            if (m.LatestFact("job") == null && s.Role != Role.Cop) asks.Add(("So what do you do, anyway?", Ask.Job));
            if (c.T.Humor > 0.45f) asks.Add(("Want to hear a joke?", Ask.Joke));
            asks.Add(("Do you like {hobby}?", Ask.LikeHobby));
            if (s.Role == Role.Townie || s.Role == Role.Customer) asks.Add(("You from around here?", Ask.YesNo));

            // One of the allowed questions is chosen at random.
            var (line, ask) = asks[c.R.Next(asks.Count)];
            string key = "ask" + ask;
            // Each kind of question is asked once while its key is remembered; if the chosen one
            // was already asked, nothing is asked and the small thought is tried.
            if (!m.UsedLines.Contains(key))
            {
                Use(m, key);
                m.Pending = ask;
                return core + " " + Fill(c, line);
            }
        }

        // Role replies set NoExtra, so they get no small thought.
        if (c.NoExtra) return core;

        // Otherwise an own thought: something small about them.
        string small;
        // Cops, recruited dealers, workers, fighters, craving customers and pet owners each have
        // their own small thoughts.
        if (s.Role == Role.Cop) small = Pick(c, "smallcop", Lines.SmallCop);
        else if (s.Role == Role.Dealer && s.Recruited) small = s.DealerCash > 1f || c.R.Next(2) == 0 ? Pick(c, "smalldealer", Lines.SmallDealer) : Pick(c, "small", Lines.Small);
        else if (s.Role == Role.Worker) small = Pick(c, "smallworker", Lines.SmallWorker);
        else if (s.Role == Role.Fighter) small = Pick(c, "smallfighter", Lines.SmallFighter);
        else if (s.Role == Role.Customer && s.Known && s.Addiction > 0.5f && c.R.Next(2) == 0) small = Pick(c, "smallcraving", Lines.SmallCraving);
        else if (c.T.Pet != null && c.R.Next(4) == 0) small = Pick(c, "smallpet", Lines.SmallPet);
        else small = Pick(c, "small", Lines.Small);

        return core + " " + small;
    }

    // ---- finishing: variables, length, wording ---------------------

    private static string Finish(Ctx c, string text)
    {
        // Style first, then third-person speech from the bio, then Tidy, then the length limit.
        text = Style(c, text ?? "");
        if (c.T.Bio != null && !string.IsNullOrEmpty(c.T.Bio.ThirdPerson))
            text = Cast.ThirdPerson(text, c.T.Bio.ThirdPerson);
        text = Words.Tidy(text);
        // Over 230 characters: cut after the last '.', '!' or '?' at or before index 229 if that
        // sentence end lies past index 40; otherwise cut to 227 characters plus "...", exactly
        // 230.
        if (text.Length > 230)
        {
            // say it clean and stop there
            int cut = text.LastIndexOfAny(new[] { '.', '!', '?' }, 229);
            text = cut > 40 ? text.Substring(0, cut + 1) : text.Substring(0, 227) + "...";
        }
        return text;
    }

    private static string Style(Ctx c, string s)
    {
        var t = c.T;
        // Cops keep their exact wording.
        if (c.S.Role == Role.Cop) return s;
        if (t.Slang > 0.68f)
        {
            // Heavy slang (over 0.68) shortens "going to" and "want to" and turns "Yes" into
            // "Yeah".
            s = s.Replace(" going to ", " gonna ").Replace(" want to ", " wanna ").Replace("Yes.", "Yeah.").Replace("Yes,", "Yeah,");
            // 40% of the time an address such as "man" goes before the first '.' or '!', if that
            // lies past index 8 with at least two words: "That's wild." becomes "That's wild,
            // man."
            if (c.R.NextDouble() < 0.4 && !s.Contains(", man") && !s.Contains("boss"))
            {
                int dot = s.IndexOfAny(new[] { '.', '!' });
                if (dot > 8 && s.Substring(0, dot).Split(' ').Length >= 2)
                    s = s.Substring(0, dot) + ", " + SlangAddr[c.R.Next(SlangAddr.Length)] + s.Substring(dot);
            }
        }
        else if (t.Polite > 0.72f)
        {
            // Very polite characters (over 0.72) undo casual forms.
            s = s.Replace("Yeah", "Yes").Replace("Nah", "No").Replace("Nope", "No").Replace(" gonna ", " going to ").Replace("Yep", "Yes").Replace("Uh huh", "Yes");
        }
        return s;
    }

    // ---- lines: varied per bank, never the same twice in a row ------

    private static void Use(Mind m, string key)
    {
        // Each character remembers its last 48 keys; the global history keeps only the last 14.
        m.UsedLines.Enqueue(key);
        while (m.UsedLines.Count > 48) m.UsedLines.Dequeue();
        GlobalUsed.Enqueue(key);
        while (GlobalUsed.Count > 14) GlobalUsed.Dequeue();
    }

    public static string Pick(Ctx c, string bank, string[] lines)
    {
        if (lines == null || lines.Length == 0) return "";
        // Starts at a random index and walks the bank in a circle.
        int n = lines.Length, start = c.R.Next(n);
        string fallback = null;
        for (int pass = 0; pass < 2; pass++)
        {
            for (int i = 0; i < n; i++)
            {
                int idx = (start + i) % n;
                // Keys are the bank name plus the index, such as "ack3", so two different arrays
                // under one bank name would share keys.
                string key = bank + idx;
                // The first pass skips lines used recently by this character or by anyone.
                if (pass == 0 && (c.M.UsedLines.Contains(key) || GlobalUsed.Contains(key))) continue;
                string built = Fill(c, lines[idx]);
                // Fill returns null when a line needs data that is missing; such lines are skipped
                // in both passes.
                if (built == null) continue;
                // The second pass takes the first fillable line from the start point, used or not,
                // and does not record it.
                if (pass == 1 && fallback == null) fallback = built;
                if (pass == 0) { Use(c.M, key); return built; }
            }
        }
        // "" when no line in the bank can be filled; Respond turns an empty core into an
        // acknowledgement.
        return fallback ?? "";
    }

    public static string Fill(Ctx c, string tpl)
    {
        if (tpl == null) return null;
        var t = c.T; var s = c.S;
        // Templates needing a pet, cash of at least 1, customers, X, a topic, a name or an old
        // name are refused when that value is missing.
        if (tpl.Contains("{pet}") || tpl.Contains("{petname}")) { if (t.Pet == null) return null; }
        if (tpl.Contains("{cash}") && s.DealerCash < 1f) return null;
        if (tpl.Contains("{n}") && s.DealerCustomers <= 0) return null;
        if (tpl.Contains("{x}") || tpl.Contains("{X}")) { if (string.IsNullOrEmpty(c.X)) return null; }
        if (tpl.Contains("{topic}") || tpl.Contains("{Topic}")) { if (string.IsNullOrEmpty(c.Topic)) return null; }
        if (tpl.Contains("{name}")) { if (string.IsNullOrEmpty(c.Name)) return null; }
        if (tpl.Contains("{old}")) { if (string.IsNullOrEmpty(c.Old)) return null; }
        // A template with no braces is returned as it is.
        if (tpl.IndexOf('{') < 0) return tpl;

        // The player is named only by characters who know them; the player's people say "boss";
        // otherwise empty, which removes ", {you}", turns "{You}" into "Hey" and puts the form of
        // address in "{you}".
        string you = c.Name.Length > 0 && c.Fam >= 1 ? c.Name : Boss(s) ? "boss" : "";
        // The form of address is fixed per character by Seed: bosses get "boss", cops "pal", and
        // others a slang or plain word.
        string addr = Boss(s) ? "boss" : s.Role == Role.Cop ? "pal" : t.Slang > 0.6f ? SlangAddr[(int)(t.Seed % (uint)SlangAddr.Length)] : PlainAddr[(int)(t.Seed % (uint)PlainAddr.Length)];
        string last = string.IsNullOrEmpty(s.Last) ? s.First : s.Last;
        // Without a set Other, a friend chosen by Seed, or "someone" if there are none.
        string other = string.IsNullOrEmpty(c.Other)
            ? (s.Friends.Count > 0 ? s.Friends[(int)(t.Seed % (uint)s.Friends.Count)] : "someone")
            : c.Other;
        // ", {you}" must be replaced before "{you}" so the comma goes with an empty name. {cash}
        // is rounded and formatted with group separators: 1234.6 becomes "$1,235".
        return tpl
            .Replace(", {you}", you.Length > 0 ? ", " + you : "").Replace("{You}", you.Length > 0 ? you : "Hey")
            .Replace("{you}", you.Length > 0 ? you : addr)
            .Replace(", {addr}", ", " + addr).Replace("{addr}", addr)
            .Replace("{Me}", s.First).Replace("{me}", s.First)
            .Replace("{last}", last).Replace("{full}", s.Full.Length > 0 ? s.Full : s.First)
            .Replace("{name}", c.Name).Replace("{old}", c.Old)
            .Replace("{Topic}", Words.Cap(c.Topic)).Replace("{topic}", c.Topic)
            .Replace("{X}", Words.Cap(c.X)).Replace("{x}", c.X)
            .Replace("{Region}", Words.Cap(s.Region)).Replace("{region}", s.Region)
            .Replace("{region2}", c.Region2).Replace("{home}", s.Home)
            .Replace("{clock}", Words.Clock(s.Clock)).Replace("{day}", s.Day)
            .Replace("{Hobby}", Words.Cap(t.Hobby)).Replace("{hobby}", t.Hobby)
            .Replace("{Food}", Words.Cap(t.Food)).Replace("{food}", t.Food)
            .Replace("{petname}", t.PetName).Replace("{pet}", t.Pet ?? "")
            .Replace("{dream}", t.Dream)
            .Replace("{Peeve}", t.Peeve).Replace("{peeve}", t.Peeve)
            .Replace("{Fear}", t.Fear).Replace("{fear}", t.Fear.ToLowerInvariant())
            .Replace("{family}", t.Family)
            .Replace("{job}", t.Job)
            .Replace("{years}", t.Years.ToString())
            .Replace("{cash}", "$" + Mathf.RoundToInt(s.DealerCash).ToString("N0"))
            .Replace("{n}", s.DealerCustomers.ToString())
            .Replace("{other}", other)
            .Replace("{when}", string.IsNullOrEmpty(c.When) ? "the other day" : c.When)
            .Replace("{crew}", string.IsNullOrEmpty(s.Kind) ? "my crew" : s.Kind);
    }
}

/// <summary>
/// What someone is to the player. People.RoleOf decides it; an ordinary townsperson is Townie.
/// </summary>
internal enum Role { Townie, Customer, Dealer, Supplier, Worker, Crew, Cop, Fighter, Staff, Cook, Rival, Guard }

/// <summary>
/// A question they asked, so the next line is read as its answer. The key of an asked question is
/// "ask" plus the member's name.
/// </summary>
internal enum Ask { None, Name, HowAreYou, Job, Joke, LikeHobby, YesNo, Help }
