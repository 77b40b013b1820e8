/*
 * Drives Brain.Respond directly on a hand-built Situation and Mind. Each test checks which line
 * bank a rule drew from, by the keys left in Mind.UsedLines, and what the mind's data remembered.
 * Each Sit call gets a fresh id. Say moves the clock five seconds and empties Brain's private
 * GlobalUsed queue by reflection before every line. Tests that hinge on the next line clear
 * Pending first, since a reply may end with a random follow-up question.
 */
using System.Text.RegularExpressions;
using StreetTalkMod;
using UnityEngine;

// Brain.Respond's rules, in the order they win.
public class BrainTests
{
    static int _n;

    /// <summary>
    /// The counter gives every situation a distinct Id: rule1, rule2 and so on.
    /// </summary>
    static Situation Sit(Role role = Role.Townie) => new() { Id = "rule" + ++_n, First = "Ann", Full = "Ann Lee", Role = role };

    // Plain traits, so no style or mood rule gets in the way of the one tested.
    static Mind Mind(Situation s)
    {
        var t = Traits.For(s);
        t.Slang = 0; t.Polite = 0.5f; t.Warm = 0.5f; t.Grumpy = 0; t.Chatty = 0; t.Humor = 0.5f; t.Nerve = 0.2f; t.Paranoid = 0;
        return new Mind { Id = s.Id, T = t, D = new MindData() };
    }

    // A line a few seconds after the last, with the shared line history cleared so the bank picked
    // always records its key.
    static Reply Say(Mind m, Situation s, string line)
    {
        // Repeat_ThenSpam sends its last line through Brain.Respond directly, so there no time
        // passes and GlobalUsed isn't cleared.
        Time.unscaledTime += 5;
        ((Queue<string>)typeof(Brain).GetField("GlobalUsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        return Brain.Respond(m, s, line);
    }

    /// <summary>
    /// A bank's keys are its name followed only by digits. With bank "ans", "ans3" matches but
    /// "ansyes3" does not, so each answer bank is named in full.
    /// </summary>
    static bool Used(Mind m, string bank) => m.UsedLines.Any(k => Regex.IsMatch(k, "^" + bank + @"\d+$"));

    [Fact]
    public void Ignoring_ThenTheWantedCop_ComeFirst()
    {
        // Both rules could apply here; ignoring wins until IgnoreUntil is reset to 0, and only
        // then does the wanted-cop bank answer with an angry face.
        var s = Sit(Role.Cop); s.Pursuit = 2; var m = Mind(s);
        m.IgnoreUntil = Time.unscaledTime + 100;
        var r = Say(m, s, "hello officer");
        Assert.True(r.Ignored);
        Assert.True(Used(m, "ignore"));
        m.IgnoreUntil = 0;
        r = Say(m, s, "hello officer");
        Assert.True(r.Fixed);
        Assert.Equal("Angry", r.Emotion);
        Assert.True(Used(m, "wantedcop"));
    }

    [Fact]
    public void Repeat_ThenSpam()
    {
        var s = Sit(); var m = Mind(s);
        Say(m, s, "nice weather today");
        Assert.True(Say(m, s, "nice weather today").Fixed);
        Assert.True(Used(m, "repeat"));
        // This line comes with no time passed since the repeat, and the test expects the spam
        // bank.
        Brain.Respond(m, s, "what about pizza");
        Assert.True(Used(m, "spam"));
    }

    [Fact]
    public void PendingQuestion_IsAnswered_UnlessAskedBack()
    {
        var s = Sit(); var m = Mind(s);
        m.Pending = Ask.Joke;
        // A line with "why" counts as asking back, so the pending joke isn't told and no joke is
        // stored.
        Say(m, s, "why do you ask");
        Assert.Empty(m.D.Jokes);
        m.Pending = Ask.Joke;
        Say(m, s, "sure");
        Assert.Single(m.D.Jokes);
    }

    [Fact]
    public void BareGreeting_IsGreeted()
    {
        // Minds.Town is static and shared by every test, so it is replaced before checking the
        // stranger greeting.
        Minds.Town = new TownData();
        var s = Sit(); var m = Mind(s);
        Say(m, s, "hey there");
        Assert.True(Used(m, "gstranger"));
    }

    [Fact]
    public void Threat_WinsOverInsult()
    {
        var s = Sit(); var m = Mind(s);
        var r = Say(m, s, "i will kill you, idiot");
        // The line holds both a threat and an insult; only the threat counter moves.
        Assert.Equal(1, m.D.Threats);
        Assert.Equal(0, m.D.Insults);
        Assert.Equal("Scared", r.Emotion);
    }

    [Fact]
    public void Names_OnlyWhenTheyAreNames()
    {
        var s = Sit(); var m = Mind(s);
        // A lower-case word after "i am" isn't taken as a name; a capitalised one is, and the
        // reply repeats it.
        Say(m, s, "i am zed");
        Assert.Null(m.D.PlayerName);
        Assert.Contains("Sam", Say(m, s, "I am Sam").Text);
        Assert.Equal("Sam", m.D.PlayerName);
        // A random follow-up "So what do you do?" would take the next line as a job.
        m.Pending = Ask.None;
        Say(m, s, "My name is Zed");
        Assert.Equal("Zed", m.D.PlayerName);
    }

    [Fact]
    public void ItIs_IsANameOnlyWhenTheyAskedForIt()
    {
        var s = Sit(); var m = Mind(s);
        m.Pending = Ask.Name;
        Say(m, s, "it is zorp");
        Assert.Equal("Zorp", m.D.PlayerName);
        s = Sit(); m = Mind(s);
        Say(m, s, "it is zorp");
        Assert.Null(m.D.PlayerName);
    }

    [Theory]
    [InlineData("I'm going to fix my car", "plan", "fix your car")]
    [InlineData("I live in harbor street", "home", "Harbor Street")]
    [InlineData("I work at the docks", "job", "work at the docks")]
    [InlineData("I am a mechanic", "job", "a mechanic")]
    [InlineData("I hate the rain", "hate", "the rain")]
    [InlineData("I love pizza", "like", "pizza")]
    [InlineData("I am so tired", "feel", "tired")]
    [InlineData("I have a new bike", "have", "new bike")]
    [InlineData("I want a new car", "want", "new car")]
    public void Statements_AreRemembered(string line, string kind, string value)
    {
        var s = Sit(); var m = Mind(s);
        Say(m, s, line);
        Assert.Equal(value, m.LatestFact(kind)?.Value);
    }

    [Fact]
    public void Questions_GetAnswers()
    {
        var s = Sit(); var m = Mind(s);
        Say(m, s, "can you swim");
        Assert.True(Used(m, "ansyes") || Used(m, "ansno") || Used(m, "ansmaybe"));
        Assert.True(m.D.Topics.ContainsKey("swim"));
        // The answer may end with a follow-up question drawn at random; "What's your name?" would
        // take any reply holding "why" as a refusal, so none is left pending.
        m.Pending = Ask.None;
        Say(m, s, "why is the sky blue");
        Assert.True(Used(m, "answh"));
    }

    [Fact]
    public void ThirdInsult_EndsItAndTheyIgnoreYou()
    {
        var s = Sit(); var m = Mind(s);
        // Two insults leave the talk open; the third ends it, and from then on even a greeting is
        // ignored.
        Assert.False(Say(m, s, "you idiot").Ends);
        Assert.False(Say(m, s, "you are stupid").Ends);
        Assert.True(Say(m, s, "shut up loser").Ends);
        Assert.True(Used(m, "insultdone"));
        Assert.True(Say(m, s, "hello").Ignored);
    }
}
