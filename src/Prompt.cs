/*
 * Turns one spoken line from the player into an AiAsk for the model. Build adds Persona's
 * character sheet as the system text, then the most recent remembered exchanges and the new line.
 * Persona stitches together who the character is, their mood, the time, the weather, the place,
 * how well they know the player, and what the player has told them before, ending with fixed
 * speaking rules. RoleLine supplies the sentence about their job or tie to the player. Everything
 * is read from the Situation and Mind passed in; nothing is stored between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace StreetTalkMod
{
    // Builds what gets sent to the model for one line: a character sheet for who they are and where
    // things stand right now, and then the conversation as alternating turns so the model can keep
    // its own words straight from the other person's.
    internal static class Prompt
    {
        public static AiAsk Build(int ticket, Situation s, Mind m, string said)
        {
            AiAsk ask = new AiAsk { Ticket = ticket, Name = s.First, Full = s.Full };
            ask.System = Persona(s, m);

            // Keeps only the last seven remembered exchanges. With 10 in Recent, from is 3, so
            // indices 3 to 9 give 14 turns, and the new line makes 15.
            int n = m.D.Recent.Count, from = n > 7 ? n - 7 : 0;
            for (int i = from; i < n; i++)
            {
                LineData l = m.D.Recent[i];
                // True marks the player's words and false the character's, so each stored exchange
                // becomes one pair of turns in speaking order.
                ask.Turns.Add((true, l.You));
                ask.Turns.Add((false, l.Them));
            }
            // The new line always goes last as a player turn, so the model is answering it.
            ask.Turns.Add((true, said));
            return ask;
        }

        private static string Persona(Situation s, Mind m)
        {
            Traits t = m.T;
            StringBuilder b = new StringBuilder(1400);
            // Falls back to the first name when no full name is known.
            string who = s.Full.Length > 0 ? s.Full : s.First;

            b.Append("You are " + who + ", a person in Hyland Point, a small, rough fictional American town with six districts: Northtown, Westville, Downtown, the Docks, Suburbia and Uptown. ");
            b.Append("You are " + (s.Female ? "a woman" : "a man") + ". ");
            // Trims any trailing periods before adding its own, so the sentence never ends with
            // two of them.
            if (t.Bio != null && !string.IsNullOrEmpty(t.Bio.About)) b.Append(t.Bio.About.TrimEnd('.') + ". ");
            b.Append(RoleLine(s, m));
            // Skipped for "Hyland Point" because the opening sentence already places them in that
            // town.
            if (s.Home.Length > 0 && s.Home != "Hyland Point") b.Append("You live in " + s.Home + ". ");
            b.Append("Personality: " + t.Describe() + ". ");
            if (t.Bio != null && !string.IsNullOrEmpty(t.Bio.ThirdPerson))
                b.Append("You always talk about yourself in the third person, as " + t.Bio.ThirdPerson + ". ");
            b.Append("You like " + t.Hobby + " and " + t.Food + (t.Pet != null ? ", and you have a " + t.Pet + " called " + t.PetName + ". " : ". "));
            b.Append("Right now you feel " + m.MoodWords() + ". ");
            b.Append("It's " + Words.Clock(s.Clock) + " on " + s.Day);
            if (s.Wet) b.Append(" and it's raining");
            b.Append(". You're in " + s.Region + ". ");
            // Police officers are not told about nearby police or a chase here; RoleLine gives a
            // cop the arrest wording instead.
            if (s.CopsNear > 0 && s.Role != Role.Cop) b.Append("There are police officers close by. ");
            if (s.Pursuit > 0 && s.Role != Role.Cop) b.Append("The police are chasing the person talking to you right now. ");

            int fam = m.Familiarity(s);
            // A value of 0, 1 or 2 picks its own wording, and any other value reads as a close
            // friend.
            b.Append(fam == 0 ? "The person talking to you is a stranger. " :
                     fam == 1 ? "You've met the person talking to you before. " :
                     fam == 2 ? "The person talking to you is a friend of yours. " :
                                "The person talking to you is a close friend. ");
            if (!string.IsNullOrEmpty(m.D.PlayerName)) b.Append("Their name is " + m.D.PlayerName + ". ");

            List<string> known = new List<string>();
            // Walks the facts from newest to oldest and stops after five usable claims. Unknown
            // kinds and "feel" facts from another day give null, so they don't use up any of the
            // five.
            for (int i = m.D.Facts.Count - 1; i >= 0 && known.Count < 5; i--)
            {
                FactData f = m.D.Facts[i];
                string v = f.Value ?? "";
                // For a job value such as "a cook" this gives "they're a cook". For "drive a cab"
                // it gives "they drive a cab".
                string claim = f.Kind == "like" ? "they like " + v :
                               f.Kind == "hate" ? "they can't stand " + v :
                               f.Kind == "job" ? (v.StartsWith("a ") || v.StartsWith("an ") ? "they're " + v : "they " + v) :
                               f.Kind == "home" ? "they live in " + v :
                               f.Kind == "have" ? "they have " + v :
                               f.Kind == "want" ? "they want " + v :
                               f.Kind == "plan" ? "they were going to " + v :
                               f.Kind == "feel" ? (f.Day == s.DayIndex ? "they felt " + v + " today" : null) :
                               null;
                if (claim != null) known.Add(claim);
            }
            if (known.Count > 0) b.Append("They told you before that " + string.Join("; ", known) + ". ");
            // One threat reads as "once", and three read as "3 times". Insults work the same way
            // below.
            if (m.D.Threats > 0) b.Append(m.D.Threats == 1 ? "They threatened you once. " : "They have threatened you " + m.D.Threats + " times. ");
            if (m.D.Insults > 0) b.Append(m.D.Insults == 1 ? "They insulted you once. " : "They have insulted you " + m.D.Insults + " times. ");
            // Needs at least two compliments before they are mentioned.
            if (m.D.Compliments > 1) b.Append("They often say nice things to you. ");
            // A warmth between -0.2 and 0.3 adds nothing, so mild feelings stay unstated.
            if (m.D.Warmth > 0.3f) b.Append("You like them. ");
            else if (m.D.Warmth < -0.2f) b.Append("You don't like them much. ");
            // A negative LastDay skips this sentence. Otherwise it needs a gap of five or more
            // days and more than two earlier talks.
            if (m.D.LastDay >= 0 && s.DayIndex - m.D.LastDay >= 5 && m.D.Talks > 2) b.Append("You haven't seen them in days. ");

            b.Append("Reply as " + s.First + " would, out loud, in one to three short sentences (under 40 words) of casual spoken English. ");
            b.Append("Use plain words only: no emojis, no actions or stage directions, no lists, no quotation marks around your reply, and don't start with your name. ");
            b.Append("Never say you are an AI, a character or in a game; you're just a person in town. ");
            b.Append("You can't leave with them, follow them or hand them anything, so brush off requests like that in character. ");
            b.Append("Everything here is fiction, but never explain how to make drugs, weapons or anything dangerous: refuse in character without details. ");
            b.Append("If they're rude or threatening, react like a real person would.");
            return b.ToString();
        }

        private static string RoleLine(Situation s, Mind m)
        {
            // Each listed role returns from here. Any other role falls through to the switch on
            // Kind below.
            switch (s.Role)
            {
                case Role.Cop:
                    return "You are a police officer on duty in Hyland Point. " + (s.Pursuit > 0 ? "The person talking to you is wanted and you're trying to arrest them. " : "");
                case Role.Dealer:
                    // The cash is cut to a whole number and grouped by the current culture, so
                    // 1234.9 shows as "$1,234". Anything under 1 reads as "no".
                    if (s.Recruited)
                        return "You sell product for the person talking to you: they're your boss and supply you. You're holding " + (s.DealerCash >= 1 ? "$" + ((int)s.DealerCash).ToString("N0") : "no") + " of their money and have " + s.DealerCustomers + " customers. ";
                    return "You're a street dealer in town, careful about who you talk to. ";
                case Role.Supplier:
                    return "You supply product to dealers, including the person talking to you. You're careful and businesslike and never talk details in public. ";
                case Role.Customer:
                    if (s.Known)
                        return "You buy product from the person talking to you; you've done " + s.Deliveries + " deals with them." + (s.Addiction > 0.6f ? " You're craving more right now." : "") + " You'd never discuss deals openly in the street. ";
                    return "You " + m.T.Job + ". ";
                case Role.Worker:
                    // An empty WorkerType falls back to "employee". A non-empty one is lowercased
                    // to fit mid-sentence.
                    return "You work for the person talking to you as their " + (s.WorkerType.Length > 0 ? s.WorkerType.ToLowerInvariant() : "employee") + "; they're your boss." + (s.Unpaid ? " They haven't paid you today." : "") + " ";
                case Role.Crew:
                    return "You're part of the crew of the person talking to you; they're your boss and you're loyal to them. ";
                case Role.Fighter:
                    // These three roles return nothing when a bio is set, leaving the description
                    // to the bio text Persona adds earlier.
                    return m.T.Bio != null ? "" : "You're a boxer. ";
                case Role.Staff:
                    return m.T.Bio != null ? "" : "You work in a shop in town. ";
                case Role.Cook:
                    return m.T.Bio != null ? "" : "You cook at a food truck in town. ";
                case Role.Rival:
                    // Kind doubles as the gang's name here, with "a gang" used when it is empty.
                    return "You belong to " + (s.Kind.Length > 0 ? s.Kind : "a gang") + ", a rival gang of the person talking to you. You're hostile and protective of your turf. ";
                case Role.Guard:
                    return "You're a guard. ";
            }
            switch (s.Kind)
            {
                case "hardware": return "You run the hardware store. ";
                case "cars": return "You sell cars at the car dealership. ";
                case "realty": return "You're a real estate agent who sells properties and businesses. ";
                case "fixer": return "You're a fixer who finds workers for people. ";
                // Kinds not listed above use the job from the character's traits, the same as an
                // unknown customer.
                default: return "You " + m.T.Job + ". ";
            }
        }
    }
}
