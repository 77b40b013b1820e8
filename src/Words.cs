using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace StreetTalkMod;

/// <summary>
/// Word tools Brain and Prompt share: casing, the clock, cutting and mirroring what the player said,
/// and the lists that decide what can be a name or a topic.
/// </summary>
internal static class Words
{
    /// <summary>
    /// Lowercase, as Utterance gives words. BareName and ToldName take a listed name even when it
    /// was typed in lowercase. No entry may be a stop word, or ToldName would drop it again.
    /// </summary>
    public static readonly HashSet<string> FirstNames = new()
    {
        "aaron", "adam", "alan", "albert", "alex", "andrew", "anthony", "arthur", "ben", "benjamin", "bill", "billy", "bob", "brad", "brandon",
        "brian", "bruce", "carl", "charles", "charlie", "chris", "christian", "colin", "craig", "dan", "daniel", "danny", "dave", "david", "dennis",
        "derek", "dylan", "eddie", "edward", "eric", "ethan", "evan", "felix", "frank", "fred", "gary", "george", "greg", "harry", "henry", "ian",
        "isaac", "jack", "jacob", "jake", "james", "jason", "jeff", "jeremy", "jerry", "jim", "jimmy", "joe", "joel", "john", "johnny", "jon",
        "jonathan", "jordan", "jose", "joseph", "josh", "kevin", "kyle", "larry", "leo", "liam", "logan", "luke", "marcus", "mark", "martin", "matt",
        "matthew", "max", "michael", "mike", "nathan", "nick", "noah", "oliver", "oscar", "owen", "patrick", "paul", "pete", "peter", "phil", "ray",
        "richard", "rick", "rob", "robert", "roger", "ryan", "sam", "scott", "sean", "simon", "steve", "steven", "ted", "thomas", "tim", "todd",
        "tom", "tommy", "tony", "tyler", "victor", "vince", "walter", "wayne", "will", "zach", "abby", "alice", "alicia", "amanda", "amber", "amy",
        "andrea", "angela", "anna", "anne", "ashley", "beth", "bella", "betty", "brenda", "carol", "caroline", "chloe", "claire", "diana", "donna",
        "ella", "ellie", "emily", "emma", "erin", "eva", "fiona", "grace", "hannah", "heather", "helen", "holly", "isabel", "jane", "jasmine", "jen",
        "jenny", "jessica", "jess", "jill", "julia", "julie", "karen", "kate", "katie", "kelly", "kim", "laura", "lauren", "leah", "lily", "linda",
        "lisa", "liz", "lucy", "lydia", "maria", "mary", "megan", "melissa", "mia", "michelle", "molly", "monica", "nancy", "natalie", "nicole",
        "nina", "olivia", "paula", "rachel", "rebecca", "rose", "ruby", "ruth", "sally", "samantha", "sandra", "sara", "sarah", "sophia", "sophie",
        "stacy", "stephanie", "susan", "tara", "tina", "vanessa", "victoria", "wendy", "zoe", "alexis", "casey", "jamie", "taylor",
    };

    /// <summary>
    /// Words that carry no meaning of their own. Feelings ("tired", "good", "down", "okay") stay
    /// out, because Statement reads the word after "i am" as one; so do names such as "will".
    /// </summary>
    public static readonly HashSet<string> Stop = new()
    {
        "a", "an", "the", "this", "that", "these", "those", "some", "any", "each", "every", "all", "both", "no", "i", "me", "my", "mine", "myself",
        "you", "your", "yours", "yourself", "he", "him", "his", "himself", "she", "her", "hers", "herself", "it", "its", "itself", "we", "us", "our",
        "ours", "they", "them", "their", "theirs", "who", "whom", "whose", "what", "which", "when", "where", "why", "how", "there", "here", "am",
        "is", "are", "was", "were", "be", "been", "being", "do", "does", "did", "done", "have", "has", "had", "would", "should", "could", "can",
        "cannot", "must", "might", "shall", "not", "of", "to", "in", "on", "at", "by", "for", "with", "from", "into", "onto", "about", "above",
        "below", "over", "under", "up", "out", "off", "through", "between", "after", "before", "around", "near", "than", "and", "or", "but", "if",
        "so", "because", "then", "as", "while", "until", "though", "although", "either", "nor", "just", "really", "very", "too", "also", "still",
        "even", "only", "quite", "pretty", "always", "never", "ever", "again", "maybe", "sure", "yes", "like", "actually", "basically", "literally",
        "totally", "um", "uh", "hmm", "huh", "oh", "ah", "eh", "lol", "haha", "hi", "hello", "hey", "yo", "hiya", "howdy", "please",
    };

    /// <summary>
    /// Only for Topic: greetings, address words, time words and common verbs and adjectives, which
    /// make a poor "Funny you mention ..." but can still be names or feelings elsewhere.
    /// </summary>
    private static readonly HashSet<string> Filler = new()
    {
        "greetings", "morning", "afternoon", "evening", "night", "man", "dude", "bro", "buddy", "pal", "mate", "sir", "maam", "lady", "guys", "guy",
        "okay", "alright", "well", "fine", "good", "great", "nice", "cool", "bad", "today", "tonight", "tomorrow", "yesterday", "now", "later",
        "soon", "much", "many", "lot", "lots", "thing", "things", "stuff", "something", "anything", "everything", "nothing", "someone", "anyone",
        "way", "kind", "sort", "think", "know", "want", "need", "love", "get", "got", "going", "went", "gone", "come", "came", "make", "made", "say",
        "said", "tell", "told", "see", "saw", "seen", "look", "mean", "feel", "take", "took", "give", "let", "put", "doing", "having", "talk", "ask",
        "try", "guess", "favorite", "favourite", "will", "may", "thanks", "thank", "yeah", "down", "real", "new", "old", "other", "one", "more",
        "most", "probably",
    };

    private static readonly Dictionary<string, string> Mirror = new() { ["i"] = "you", ["me"] = "you", ["my"] = "your", ["mine"] = "yours", ["myself"] = "yourself", ["am"] = "are", ["your"] = "my", ["yours"] = "mine", ["yourself"] = "myself", ["you"] = "me" };

    private static readonly Regex Spaces = new(@"\s+");
    private static readonly Regex SpaceBeforeMark = new(@" (?=[,.!?])");
    // A comma with nothing after it, as a blank ", {x}" leaves it: before another mark or at the end.
    private static readonly Regex EmptyComma = new(@",\s*(?=[,.!?]|$)");

    /// <summary>
    /// Upper-cases the first letter, past any leading marks such as "..." or a quote, so a
    /// placeholder that opens a sentence reads right. A leading digit stays as it is.
    /// </summary>
    public static string Cap(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        int i = 0;
        while (i < s.Length && !char.IsLetterOrDigit(s[i])) i++;
        return i == s.Length || !char.IsLower(s[i]) ? s : s.Substring(0, i) + char.ToUpperInvariant(s[i]) + s.Substring(i + 1);
    }

    // Places are named with every word capitalised: "harbor street" gives "Harbor Street".
    public static string Title(string s)
        => string.IsNullOrEmpty(s) ? s : string.Join(" ", Array.ConvertAll(s.Split(' '), Cap));

    /// <summary>
    /// The game's HHMM clock as people say it: 1730 gives "5:30 PM", 0 gives "12:00 AM". Values
    /// past the day wrap, and stray minutes are clamped, so a bad reading still gives a real time.
    /// </summary>
    public static string Clock(int hhmm)
    {
        int h = ((hhmm / 100) % 24 + 24) % 24, m = Math.Clamp(Math.Abs(hhmm % 100), 0, 59);
        return (h % 12 == 0 ? 12 : h % 12) + ":" + m.ToString("00") + (h < 12 ? " AM" : " PM");
    }

    /// <summary>
    /// At most the first n words. A leading article is dropped: callers that want one put back the
    /// player's own ("the " + ...), and a place or topic reads better without it.
    /// </summary>
    public static string Short(string s, int n)
    {
        if (string.IsNullOrWhiteSpace(s) || n <= 0) return "";
        var w = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        int start = 0;
        while (start < w.Length - 1 && w[start].ToLowerInvariant() is "a" or "an" or "the") start++;
        return string.Join(" ", w, start, Math.Min(n, w.Length - start));
    }

    /// <summary>
    /// The player's words from the listener's side, since they are said back ("Did you ever {x}?"):
    /// "fix my car" gives "fix your car", "i hate you" gives "you hate me".
    /// </summary>
    public static string Reflect(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "";
        var w = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < w.Length; i++) if (Mirror.TryGetValue(w[i], out string m)) w[i] = m;
        return string.Join(" ", w);
    }

    /// <summary>
    /// What a line is about: its last content word, since English puts the thing talked about
    /// late ("do you like cats", "the weather is nice today"). Null when nothing is left once stop
    /// words, fillers, words under three letters and the listener's own first name are skipped.
    /// </summary>
    public static string Topic(Utterance u, string self)
    {
        if (u == null) return null;
        for (int i = u.Words.Length - 1; i >= 0; i--)
        {
            string w = u.Words[i];
            if (w.Length < 3 || w.Length > 30 || Stop.Contains(w) || Filler.Contains(w)) continue;
            if (!string.IsNullOrEmpty(self) && w.Equals(self, StringComparison.OrdinalIgnoreCase)) continue;
            // Numbers and prices are not topics.
            foreach (char ch in w) if (char.IsLetter(ch)) return w;
        }
        return null;
    }

    /// <summary>
    /// The finished reply cleaned of what blank placeholders leave: doubled spaces, a space before
    /// a mark, and an empty comma ("Sure, ." gives "Sure."). The first letter is capitalised.
    /// </summary>
    public static string Tidy(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "";
        s = EmptyComma.Replace(SpaceBeforeMark.Replace(Spaces.Replace(s, " "), ""), "");
        // A comma left opening the reply has nothing before it either.
        return Cap(s.Trim().TrimStart(',').TrimStart());
    }
}
