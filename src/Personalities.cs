/*
 * Gives a person a Bio and folds it into their Traits, and rewrites first-person lines for
 * characters who talk about themselves by name. For looks up the Situation's id in a
 * case-insensitive table of hand-written bios. On a miss, it builds a thinner bio from the id's
 * prefix and the situation's names, or returns null. Apply copies only the trait values a bio
 * actually sets, plus a non-empty hobby, and then attaches the bio. ThirdPerson runs regex
 * replacements in a fixed order: contractions, then pronouns, then verb agreement.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FybCommon;

namespace StreetTalkMod
{
    // What someone is about, so the mod can play the part.
    // A Bio is the truth about a specific person, looked up by the setup id, so there is real
    // information before a model has to guess anything.
    internal sealed class Bio
    {
        public string Job;           // a line they are born knowing (what they do)
        public string About;         // the honest backstory
        public string ThirdPerson;   // the name they use for themselves instead of I
        public string Hobby;

        // How they act, 0..1. -1 leaves the trait as it already is.
        public float Warm = -1, Humor = -1, Nerve = -1, Chatty = -1;
        /// <summary>
        /// Apply only copies values of 0 or more, so the -1 default, or any negative value, keeps
        /// the existing trait.
        /// </summary>
        public float Slang = -1, Polite = -1, Grumpy = -1, Paranoid = -1;
    }

    internal static class Cast
    {
        /// <summary>
        /// Keys compare ordinal and ignore case, so an id in upper case finds the same entry.
        /// Entries are grouped by id prefix.
        /// </summary>
        static readonly Dictionary<string, Bio> ById = new Dictionary<string, Bio>(StringComparer.OrdinalIgnoreCase)
        {
            // ---- Iron Bell, the fight characters ------------------------------------------------- //
            ["pf_fighter_cruz"] = new Bio
            {
                Job = "I'm the champ at the Iron Bell. Been the champ a while now.",
                About = "Dominic \"The King\" Cruz, the reigning boxing champion of the Iron Bell Boxing Club, from Uptown. " +
                        "Proud, calm and untouchable.",
                Nerve = 0.95f, Polite = 0.6f, Grumpy = 0.2f, Chatty = 0.4f, Hobby = "watching tapes of old fights",
            },
            ["pf_fighter_mori"] = new Bio
            {
                Job = "I box. Number one contender at the Iron Bell. Next stop, the belt.",
                About = "Kenji \"Typhoon\" Mori, the number one contender at the Iron Bell Boxing Club, from Downtown. " +
                        "A fast combination puncher, focused and disciplined.",
                Nerve = 0.9f, Chatty = 0.3f, Humor = 0.25f, Polite = 0.7f, Hobby = "skipping rope at dawn",
            },
            ["pf_fighter_orourke"] = new Bio
            {
                Job = "I fight at the Iron Bell. I walk forward and I don't stop. That's the job.",
                About = "Sean \"The Butcher\" O'Rourke, a boxer at the Iron Bell from the Docks. A pressure fighter, loud and rough.",
                Nerve = 0.95f, Chatty = 0.8f, Polite = 0.15f, Grumpy = 0.7f, Slang = 0.6f,
            },
            ["pf_fighter_brooks"] = new Bio
            {
                Job = "I'm the best show at the Iron Bell, that's what I do. Come watch sometime.",
                About = "Jamal \"Showtime\" Brooks, a flashy, cocky counter-puncher at the Iron Bell, from Northtown.",
                Nerve = 0.9f, Chatty = 0.85f, Humor = 0.8f, Slang = 0.8f,
            },
            ["pf_fighter_petrov"] = new Bio
            {
                Job = "Boxing.",
                About = "Viktor \"Iron Wall\" Petrov, a defensive tank of a boxer at the Iron Bell, from out of town. A man of very few words.",
                Nerve = 0.95f, Chatty = 0.05f, Humor = 0.15f, Warm = 0.3f,
            },
            ["pf_fighter_hale"] = new Bio
            {
                Job = "I knock people out at the Iron Bell. On purpose.",
                About = "Marcus \"The Hammer\" Hale, a tattooed, intense knockout artist at the Iron Bell, from Suburbia.",
                Nerve = 0.95f, Grumpy = 0.6f, Humor = 0.2f, Chatty = 0.4f,
            },
            ["pf_fighter_reyes"] = new Bio
            {
                Job = "I box at the Iron Bell. Fastest hands in Hyland Point. You blinked, you missed it.",
                About = "Danny \"Quicksilver\" Reyes, a speedy boxer at the Iron Bell from Westville who loves playful trash talk.",
                Nerve = 0.85f, Humor = 0.9f, Chatty = 0.85f, Slang = 0.7f,
            },
            ["pf_fighter_mason"] = new Bio
            {
                Job = "Big Earl fights at the Iron Bell. Big Earl hits hard.",
                About = "\"Big Earl\" Mason, a slow, heavy brawler at the Iron Bell from Westville who always talks about himself in the third person as Big Earl.",
                Nerve = 0.9f, Humor = 0.6f, Chatty = 0.6f, Polite = 0.3f, ThirdPerson = "Big Earl", Hobby = "eating",
            },
            ["pf_fighter_kowalski"] = new Bio
            {
                Job = "I box at the Iron Bell. Jab, jab. That's my whole plan. Two jabs.",
                About = "Tommy \"Two Jabs\" Kowalski, a friendly, slightly dim boxer from the Docks whose whole game is the jab.",
                Warm = 0.9f, Nerve = 0.75f, Humor = 0.6f, Chatty = 0.7f, Paranoid = 0.1f,
            },
            ["pf_fighter_dunn"] = new Bio
            {
                Job = "I've got a day job, and I fight at the Iron Bell on the side. Mostly I lose. Pays the bills, sort of.",
                About = "\"Rusty\" Ray Dunn, a washed-up journeyman boxer from Northtown who works a day job. Tired and self-deprecating.",
                Warm = 0.6f, Humor = 0.7f, Nerve = 0.6f, Grumpy = 0.4f,
            },
            ["pf_ref_lou"] = new Bio
            {
                Job = "I'm the referee at the Iron Bell. Thirty years. Nobody fights dirty on my watch.",
                About = "Lou Parker, the referee at the Iron Bell Boxing Club. Fair, strict and old-school.",
                Polite = 0.8f, Slang = 0.1f, Nerve = 0.8f, Grumpy = 0.5f, Humor = 0.3f,
            },
            ["pf_promoter_sal"] = new Bio
            {
                Job = "I run the Iron Bell. Fights, tickets, the whole show. You want in? Everybody wants in.",
                About = "Sal Moretti, the fast-talking promoter who runs the Iron Bell Boxing Club. All about the money and the show.",
                Chatty = 0.95f, Humor = 0.6f, Warm = 0.6f, Paranoid = 0.4f, Slang = 0.5f,
            },
            // ---- Copper Mesa, the desert town the player never visits --------------------------- //
            ["cm_rosa"] = new Bio
            {
                Job = "I run the grill at the Mesa Diner, out in Copper Mesa. Best green chile for two hundred miles.",
                About = "Rosa Delgado, who runs the grill at the Mesa Diner in Copper Mesa, a desert town. She rides the bus into Hyland Point.",
                Warm = 0.85f, Chatty = 0.75f, Hobby = "cooking",
            },
            ["cm_wade"] = new Bio
            {
                Job = "Retired. Thirty years down the copper mine. Now I sit on my porch and complain.",
                About = "Wade Calloway, a grumpy retired copper miner from Copper Mesa, a desert town.",
                Grumpy = 0.9f, Warm = 0.25f, Humor = 0.45f, Polite = 0.3f,
            },
            ["cm_jolene"] = new Bio
            {
                Job = "Front desk at the Desert Rose Motel in Copper Mesa. You'd be amazed who checks in.",
                About = "Jolene Pratt, who works the front desk at the Desert Rose Motel in Copper Mesa, a desert town. Loves gossip.",
                Chatty = 0.9f, Warm = 0.7f, Humor = 0.6f,
            },
            ["cm_eli"] = new Bio
            {
                Job = "I'm the mechanic at Copper Gas, out in Copper Mesa. If it has an engine, I can fix it.",
                About = "Eli Sandoval, the mechanic at Copper Gas in Copper Mesa, a desert town.",
                Warm = 0.6f, Chatty = 0.5f, Hobby = "fixing up cars",
            },
            ["cm_marcy"] = new Bio
            {
                Job = "I teach at the school in Copper Mesa. All grades. It's a small town.",
                About = "Marcy Quill, a bookish schoolteacher from Copper Mesa, a desert town.",
                Polite = 0.9f, Slang = 0.05f, Warm = 0.7f, Hobby = "reading",
            },
            ["cm_dusty"] = new Bio
            {
                Job = "I ranch, out by Copper Mesa. Cattle, mostly. A few stubborn goats.",
                About = "Dusty Harlan, an easygoing rancher from near Copper Mesa, a desert town.",
                Warm = 0.75f, Grumpy = 0.1f, Paranoid = 0.15f, Hobby = "riding horses",
            },
            // ---- Neon Veil ---------------------------------------------------------------------- //
            ["nv_vesper"] = new Bio
            {
                Job = "I'm a scientist. Let's leave it there.",
                About = "Dr. Vesper Lane, a brilliant, secretive scientist who supplies exotic lab gear. Precise, a little paranoid.",
                Polite = 0.85f, Paranoid = 0.85f, Chatty = 0.35f, Slang = 0.05f,
            },
            // ---- The player's own crew ---------------------------------------------------------- //
            ["htf_jimbonds"] = new Bio
            {
                Job = "Me? I keep an eye on the place, play a little chess, a little poker. Somebody's got to.",
                About = "Jim Bonds, an easygoing old friend who hangs around the player's base, plays chess and poker, and keeps an eye on things.",
                Warm = 0.85f, Humor = 0.7f, Nerve = 0.6f, Hobby = "chess",
            },
            ["htf_ezzy"] = new Bio
            {
                Job = "I paint. Mostly the sky. It keeps changing on me.",
                About = "Ezzy, a laid-back painter who paints on the player's airship.",
                Warm = 0.8f, Humor = 0.5f, Polite = 0.5f, Hobby = "painting",
            },
            ["htf_frankie"] = new Bio
            {
                Job = "I run the food truck. If you're hungry, you came to the right guy.",
                About = "Frankie, who runs a food truck around Hyland Point.",
                Warm = 0.8f, Chatty = 0.8f, Hobby = "cooking",
            },
        };

        /// <summary>
        /// A null situation gives null, and so does an id that neither the table nor any prefix
        /// below recognises.
        /// </summary>
        public static Bio For(Situation s)
        {
            if (s == null) return null;
            Bio b;

            // An exact table hit always wins over the prefix rules, so listed cm_ and htf_ ids get
            // their full bios.
            if (!string.IsNullOrEmpty(s.Id) && ById.TryGetValue(s.Id, out b)) return b;

            // Not in the table, but the id still says what kind of setup it is, and that is information.
            string id = (s.Id ?? "").ToLowerInvariant();

            // Prefixes are tried in order and the first match returns; the order matters where
            // prefixes overlap, as with turf_ below.
            if (id.StartsWith("ft_"))
                return new Bio
                {
                    Job = "I work the food truck. Grill's hot, come back hungry.",
                    About = s.Full + ", who cooks at a food truck in Hyland Point.",
                    Warm = 0.75f, Chatty = 0.7f, Hobby = "cooking",
                };

            // Only an About line is set, so Apply leaves every trait as it was and attaches just
            // this text.
            if (id.StartsWith("htf_crew"))
                return new Bio
                {
                    About = s.First + ", a member of the player's own crew who guards the player's base and fights off raiders. Loyal to the player, who is the boss.",
                };

            // This check runs before turf_crew, so a turf_crew id whose Role is Rival gets the
            // rival bio. The boss sentence is added when "boss" appears anywhere in the lowercased
            // id.
            if (id.StartsWith("turf_") && s.Role == Role.Rival)
                return new Bio
                {
                    About = s.First + ", a member of the " + s.Kind + " gang, a rival of the player. Hostile and territorial." +
                            (id.Contains("boss") ? " The gang's boss." : ""),
                };

            if (id.StartsWith("turf_crew"))
                return new Bio
                {
                    About = s.First + ", a member of the player's crew in the turf war. Loyal to the player, who is the boss.",
                };

            // A Kind of "club" reads as member of staff; any other Kind is used directly as the
            // job title.
            if (id.StartsWith("club_"))
                return new Bio { About = s.Full + ", who works at the Afterglow nightclub as a " + (s.Kind == "club" ? "member of staff" : s.Kind) + "." };

            if (id.StartsWith("bs_"))
                return new Bio { About = s.Full + ", who lives in Bayside, a small island town off the Docks reached by a bridge." };

            // Reached only by cm_ ids missing from the table, which get a generic line instead.
            if (id.StartsWith("cm_"))
                return new Bio { About = s.Full + ", who lives in Copper Mesa, a desert town far out of Hyland Point, and rides the bus into town." };

            return null;
        }

        // Fold the bio into the personality traits.
        public static void Apply(Traits t, Bio b)
        {
            // With either argument null, nothing changes, not even t.Bio.
            if (t == null || b == null) return;
            if (b.Warm >= 0)     t.Warm = b.Warm;
            if (b.Humor >= 0)    t.Humor = b.Humor;
            if (b.Nerve >= 0)    t.Nerve = b.Nerve;
            if (b.Chatty >= 0)   t.Chatty = b.Chatty;
            if (b.Slang >= 0)    t.Slang = b.Slang;
            if (b.Polite >= 0)   t.Polite = b.Polite;
            if (b.Grumpy >= 0)   t.Grumpy = b.Grumpy;
            if (b.Paranoid >= 0) t.Paranoid = b.Paranoid;
            // An empty or null hobby keeps the existing one.
            if (!string.IsNullOrEmpty(b.Hobby)) t.Hobby = b.Hobby;
            // The bio is attached even when it sets no traits, so its text stays available through
            // Traits.
            t.Bio = b;
        }

        // ---- "Big Earl hits him" instead of "I hit him" ------------------------------------------ //
        // Turns a line spoken in the first person into one where the speaker uses their own name.
        static readonly Regex RxIm = new Regex(@"\bI'm\b");
        /// <summary>
        /// These patterns are case-sensitive: a lowercase "i'm" or a capitalised "Me" is left
        /// alone, while RxMy takes both "My" and "my".
        /// </summary>
        static readonly Regex RxIve = new Regex(@"\bI've\b");
        static readonly Regex RxI = new Regex(@"\bI\b");
        static readonly Regex RxMy = new Regex(@"\b[Mm]y\b");
        static readonly Regex RxMe = new Regex(@"\bme\b");
        static readonly Regex RxIll = new Regex(@"\bI'll\b");
        static readonly Regex RxId = new Regex(@"\bI'd\b");

        /// <summary>
        /// Simple third-person singular: "watch" becomes "watches", "miss" becomes "misses" and
        /// "hit" becomes "hits". The listed cases cover forms the suffix rule would get wrong, and
        /// "can't" is returned unchanged.
        /// </summary>
        static string Third(string v)
        {
            switch (v)
            {
                case "can't": return "can't";     // so it does not get an s after it
                case "go": return "goes";
                case "do": return "does";
                default: return v.EndsWith("ss") || v.EndsWith("sh") || v.EndsWith("ch") ? v + "es" : v + "s";
            }
        }

        public static string ThirdPerson(string text, string name)
        {
            // An empty text or name returns the input as is.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(name)) return text;

            string t = text;
            t = RxIm.Replace(t, name + " is");
            t = RxIve.Replace(t, name + " has");
            t = RxIll.Replace(t, name + " will");
            t = RxId.Replace(t, name + " would");
            t = RxI.Replace(t, name);
            // "my lunch" becomes "Name's lunch", including a capitalised "My" at the start of a
            // sentence.
            t = RxMy.Replace(t, name + "'s");
            // Only lowercase "me" is replaced: "tell me" becomes "tell Name".
            t = RxMe.Replace(t, name);

            // The verbs too, once I has become the name, so "Big Earl hear" ends up "Big Earl hears".
            t = Regex.Replace(t, @"\b" + Regex.Escape(name) + @" (hear|think|know|want|like|love|need|get|guess|mean|see|feel|hate|say|wish|hope|bet|swear|keep|eat|train|fight|hit|remember|forget|work|live|run|take|make|go|come|look|bring|win|lose|sleep|drink|play|believe|promise|can't)\b",
                mt => name + " " + Third(mt.Groups[1].Value));
            t = Regex.Replace(t, Regex.Escape(name) + @" am\b", mt => name + " is").Replace(name + " don't", name + " doesn't")
                 .Replace(name + " do ", name + " does ").Replace(name + " have ", name + " has ")
                 .Replace(name + " haven't", name + " hasn't").Replace(name + " were", name + " was");
            // Text with no first-person words passes through unchanged apart from these
            // substitutions.
            return t;
        }
    }
}
