/*
 * Turns a line the player said or typed into lowercase words, with contractions and slang
 * expanded, then offers whole-word phrase tests on the result. Parse builds Words and a
 * space-padded Norm string. Has, Any, StartsWith and After search Norm for phrases wrapped in
 * spaces, so matches fall only on word boundaries. WithoutGreeting returns a copy with leading
 * greetings and filler words removed, reusing Raw and the Question flag from the original.
 */
using System.Collections.Generic;
using System.Text;

namespace StreetTalkMod;

/// <summary>
/// What the player said, broken into plain lowercase words, with common contractions and
/// shorthand expanded so that phrases can be matched on the normalised text.
/// </summary>
internal sealed class Utterance
{
    private static readonly (string, string)[] Expand =
    {
        ("what's", "what is"), ("whats", "what is"), ("who's", "who is"), ("where's", "where is"),
        ("wheres", "where is"), ("how's", "how is"), ("hows", "how is"), ("when's", "when is"),
        ("why's", "why is"), ("that's", "that is"), ("thats", "that is"), ("it's", "it is"),
        ("there's", "there is"), ("here's", "here is"), ("i'm", "i am"), ("im", "i am"),
        ("you're", "you are"), ("youre", "you are"), ("we're", "we are"), ("they're", "they are"),
        ("he's", "he is"), ("she's", "she is"), ("i've", "i have"), ("ive", "i have"),
        ("you've", "you have"), ("we've", "we have"), ("i'll", "i will"), ("you'll", "you will"),
        ("we'll", "we will"), ("i'd", "i would"), ("you'd", "you would"),
        ("don't", "do not"), ("dont", "do not"), ("doesn't", "does not"), ("doesnt", "does not"),
        ("didn't", "did not"), ("didnt", "did not"), ("can't", "cannot"), ("cant", "cannot"),
        ("won't", "will not"), ("wont", "will not"), ("isn't", "is not"), ("isnt", "is not"),
        ("aren't", "are not"), ("arent", "are not"), ("wasn't", "was not"), ("weren't", "were not"),
        ("haven't", "have not"), ("hasn't", "has not"), ("shouldn't", "should not"),
        ("wouldn't", "would not"), ("couldn't", "could not"), ("ain't", "is not"), ("aint", "is not"),
        ("let's", "let us"), ("lets", "let us"), ("y'all", "you all"),
        ("gonna", "going to"), ("wanna", "want to"), ("gotta", "got to"), ("gimme", "give me"),
        ("lemme", "let me"), ("kinda", "kind of"), ("sorta", "sort of"), ("ya", "you"), ("u", "you"),
        ("ur", "your"), ("r", "are"), ("yo", "yo"), ("sup", "what is up"), ("wassup", "what is up"),
        ("whassup", "what is up"), ("wazzup", "what is up"), ("thx", "thanks"), ("ty", "thank you"),
        ("pls", "please"), ("plz", "please"), ("cya", "see you"), ("bro", "bro"), ("cuz", "because"),
        ("cause", "because"), ("dunno", "do not know"), ("idk", "i do not know"),
        ("nah", "no"), ("yeah", "yes"), ("yea", "yes"), ("yep", "yes"), ("yup", "yes"),
        ("nope", "no"), ("ok", "okay"), ("k", "okay"), ("o'clock", "oclock"),
    };

    /// <summary>
    /// Lookup built once from Expand; if a key appeared twice, the later pair would win.
    /// </summary>
    private static readonly Dictionary<string, string> ExpandMap = BuildMap();

    private static Dictionary<string, string> BuildMap()
    {
        var d = new Dictionary<string, string>();
        foreach (var (k, v) in Expand) d[k] = v;
        return d;
    }

    public string Raw = "";
    public string Norm = "";           // " words separated by spaces " for substring checks
    public string[] Words = System.Array.Empty<string>();
    /// <summary>
    /// Set by a '?' anywhere in the text or by the opening-word rules at the end of Parse.
    /// </summary>
    public bool Question;

    public static Utterance Parse(string raw)
    {
        // Null input becomes an utterance with no words and a Norm of two spaces.
        var u = new Utterance { Raw = (raw ?? "").Trim() };
        // Curly quotes become straight ones so contractions like "i'm" expand.
        string text = u.Raw.Replace('’', '\'').Replace('‘', '\'').ToLowerInvariant();
        // Checked before punctuation is stripped, because the '?' becomes a space below.
        u.Question = text.Contains('?');

        // Keep letters, digits, quotes and $; everything else becomes a space.
        var sb = new StringBuilder(text.Length);
        foreach (char c in text) sb.Append(char.IsLetterOrDigit(c) || c == '\'' || c == '$' ? c : ' ');

        var words = new List<string>();
        foreach (string token in sb.ToString().Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
        {
            // Quotes used as quotation marks are trimmed from the ends, e.g. 'hello' becomes
            // hello, while inner apostrophes stay so the contraction lookup can match.
            string w = token.Trim('\'');
            if (w.Length == 0) continue;

            // An expansion can add several words, e.g. "hey, what's up?" gives the tokens hey,
            // what's, up and then the Words hey, what, is, up, with Norm " hey what is up ".
            if (ExpandMap.TryGetValue(w, out string expanded))
            {
                foreach (string part in expanded.Split(' ')) words.Add(part);
                continue;
            }
            // Strip a leftover 's (someone's) and stray apostrophes.
            if (w.EndsWith("'s")) w = w.Substring(0, w.Length - 2);
            // Any apostrophe still left is dropped, so an unlisted form like shan't becomes shant.
            w = w.Replace("'", "");
            if (w.Length > 0) words.Add(w);
        }
        u.Words = words.ToArray();
        // Padded at both ends so every word, the first and last included, sits between spaces for
        // the phrase checks.
        u.Norm = " " + string.Join(" ", u.Words) + " ";

        // Treat sentences starting with a question word as questions even without "?".
        if (!u.Question && u.Words.Length > 0)
        {
            // Runs on the expanded words, so "whats up" counts through what. An auxiliary counts
            // only when a listed pronoun follows it, so "can you help" is a question but "can do"
            // is not.
            string first = u.Words[0];
            if (first == "what" || first == "who" || first == "where" || first == "when" ||
                first == "why" || first == "how" || first == "which")
                u.Question = true;
            else if (u.Words.Length > 1 && (first == "do" || first == "does" || first == "did" || first == "are" ||
                   first == "is" || first == "can" || first == "could" || first == "will" || first == "would" ||
                   first == "have" || first == "has" || first == "should" || first == "was" || first == "were") &&
                   (u.Words[1] == "you" || u.Words[1] == "i" || u.Words[1] == "we" ||
                    u.Words[1] == "it" || u.Words[1] == "they" || u.Words[1] == "there" || u.Words[1] == "that" ||
                    u.Words[1] == "he" || u.Words[1] == "she"))
                u.Question = true;
        }
        return u;
    }

    public bool Empty => Words.Length == 0;

    /// <summary>
    /// Phrases must be given in normalised form (lowercase, contractions expanded) and match whole
    /// words only, so Has("hi") does not match "this".
    /// </summary>
    public bool Has(string phrase) => Norm.Contains(" " + phrase + " ");
    public bool Any(params string[] phrases)
    {
        foreach (string p in phrases) if (Norm.Contains(" " + p + " ")) return true;
        return false;
    }
    public bool StartsWith(params string[] phrases)
    {
        foreach (string p in phrases) if (Norm.StartsWith(" " + p + " ")) return true;
        return false;
    }

    /// Text after the first occurrence of any given phrase, e.g. After("my name is") for "my name is Alex."
    public string After(params string[] phrases)
    {
        // Phrases are tried in argument order and the first one present wins, not the earliest in
        // the sentence. For Norm " my name is alex " and "my name is", i is 0; skipping the phrase
        // plus both padding spaces (12 chars) leaves "alex". Null means no phrase matched.
        foreach (string p in phrases)
        {
            int i = Norm.IndexOf(" " + p + " ", System.StringComparison.Ordinal);
            if (i < 0) continue;
            return Norm.Substring(i + p.Length + 2).Trim();
        }
        return null;
    }

    /// <summary>If the sentence opens with a greeting ("hey mate, are you okay?"), drop it and remember that the player said hello.</summary>
    public Utterance WithoutGreeting(out bool greeted)
    {
        greeted = false;
        int start = 0;
        string[] w = Words;
        // Greetings may repeat, and filler words such as there, man or you are skipped only after
        // a greeting has been seen; the first other word stops the scan.
        while (start < w.Length)
        {
            string word = w[start];
            string next = start + 1 < w.Length ? w[start + 1] : "";
            if (word == "hi" || word == "hello" || word == "hey" || word == "yo" || word == "hiya" ||
                word == "howdy" || word == "heya" || word == "greetings" || word == "ello" || word == "oi")
            {
                start++; greeted = true;
            }
            else if (word == "good" && (next == "morning" || next == "afternoon" || next == "evening" || next == "day"))
            {
                start += 2; greeted = true;
            }
            else if ((word == "morning" || word == "evening" || word == "afternoon") && start == 0)
            {
                // A bare time word counts as a greeting only when it is the very first word.
                start++; greeted = true;
            }
            else if (greeted && (word == "there" || word == "man" || word == "dude" || word == "bro" ||
                 word == "buddy" || word == "pal" || word == "friend" || word == "sir" || word == "maam" ||
                 word == "lady" || word == "guys" || word == "you"))
            {
                start++;
            }
            else break;
        }
        // Without a greeting the same instance is returned, not a copy.
        if (!greeted || start == 0) return this;
        // Question is copied, not recomputed: "hello, are you okay" was parsed as no question
        // because its first word is hello, so its copy with Words are, you, okay stays false. A
        // sentence that is only a greeting leaves Words empty.
        var rest = new Utterance { Raw = Raw, Question = Question, Words = w[start..] };
        rest.Norm = " " + string.Join(" ", rest.Words) + " ";
        return rest;
    }
}
