/*
 * Stores the game's street-dialogue text as a static class of string arrays, with no methods and
 * no other state. Each array is a pool of interchangeable lines for one conversational situation,
 * and the pools are grouped under section headers. Every pool holds at least one line. Many lines
 * carry brace tokens to be filled in elsewhere. Besides the tokens the header lists, pools also
 * use {clock}, {day}, {n}, {cash}, {other}, {when}, {last}, {addr}, {name} and {old}. The fields
 * are static readonly, so no array can be swapped for another once the class is initialized, but
 * its elements stay writable by any code in the assembly.
 */
using System;
using System.Linq;

namespace StreetTalkMod
{
    // ------------------------------------------------------------------
    //  StreetTalk dialogue bank.
    //
    //  Every `public static readonly string[]` on this class is a SPEECH
    //  LINE POOL. A random line is picked from the pool that fits the
    //  moment. Edit the text here if you want new lines.
    //
    //  PLACEHOLDERS
    //  ------------
    //  - "{you}" / "{You}"    : what the NPC calls the player.
    //  - "{me}"  is the NPC's own name. "{full}" their full name.
    //  - "{topic}", "{x}"     : a word the player just used.
    //  - "{Topic}" / "{X}"    : the same, with a capital first letter.
    //  - "{region}" / "{home}": a place in Hyland Point.
    //  - "{hobby}" etc        : filled from the NPC's own profile.
    //  - "{peeve}"            : something that frustrates this NPC.
    //  - "{pet}/{petname}"    : the NPC's pet and its name.
    // ------------------------------------------------------------------
    internal static class Lines
    {
        // ----------------------------------------------------- Greetings

        public static readonly string[] GreetStranger = new[]
        {
            "Hey.",
            "Hi there.",
            "Oh. Hello.",
            "Hey. Can I help you?",
            "Uh, hi?",
            "Hello, stranger.",
            "Hey there.",
            "Yeah? What's up?",
            "Hi. Do I know you?",
            "Oh, hey.",
        };

        /// <summary>
        /// Three short morning greetings with no tokens, so they need no substitution and read the
        /// same for any speaker.
        /// </summary>
        public static readonly string[] GreetMorning = new[]
        {
            "Morning.",
            "Good morning.",
            "Morning. Early, isn't it?",
        };

        /// <summary>
        /// The evening counterpart of GreetMorning: three greetings, again with no tokens.
        /// </summary>
        public static readonly string[] GreetEvening = new[]
        {
            "Evening.",
            "Good evening.",
            "Evening. Nice night.",
        };

        /// <summary>
        /// Six greetings for a player the speaker has met before. Three of them use {you}, so half
        /// the pool depends on a value for the player's name and the other half reads fine without
        /// one.
        /// </summary>
        public static readonly string[] GreetKnown = new[]
        {
            "Hey, it's you again.",
            "Oh hey, {you}. How's it going?",
            "Back again, huh?",
            "Hey, {you}. What's new?",
            "Well, look who it is.",
            "Hey hey. What's up, {you}?",
        };

        /// <summary>
        /// The warmest greetings. The first line starts with the capitalized "{You}" because it
        /// opens a sentence. The last line uses {region} instead of {you}, so it needs a place
        /// value rather than a name for the player.
        /// </summary>
        public static readonly string[] GreetFriend = new[]
        {
            "{You}! Good to see you.",
            "Hey, {you}! I was just thinking about you.",
            "There you are! What's going on, {you}?",
            "Hey, {you}! Perfect timing, I was getting bored.",
            "My favorite face in {region}!",
        };

        /// <summary>
        /// Three greetings that assume the last meeting was the day before; none of them uses a
        /// token.
        /// </summary>
        public static readonly string[] GreetYesterday = new[]
        {
            "Hey, you again. Two days in a row!",
            "Back already? I just saw you yesterday.",
            "Twice in two days. People are going to talk.",
        };

        /// <summary>
        /// Three greetings that assume a long gap since the last meeting, with no tokens.
        /// </summary>
        public static readonly string[] GreetLongTime = new[]
        {
            "Hey! Long time no see.",
            "Where have you been? It's been ages.",
            "Well, well. I thought you skipped town.",
        };

        /// <summary>
        /// Five curt greetings with no tokens. Unlike GreetKnown, none of them names the player.
        /// </summary>
        public static readonly string[] GreetAnnoyed = new[]
        {
            "What now?",
            "Oh. It's you.",
            "What do you want?",
            "Not you again.",
            "Make it quick.",
        };

        /// <summary>
        /// Four greetings that voice fear of the player and ask for no trouble. No tokens appear.
        /// </summary>
        public static readonly string[] GreetScared = new[]
        {
            "H-hi. Please don't start anything.",
            "Oh no. Hi.",
            "Hey... we're cool, right?",
            "Okay, hi. What do you want?",
        };

        /// <summary>
        /// Late-hour greetings. Only the first line uses {clock}, a token the header does not list,
        /// so the other three work even with no time value.
        /// </summary>
        public static readonly string[] GreetLate = new[]
        {
            "It's {clock}. Don't you sleep?",
            "Bit late for a chat, isn't it?",
            "Who says hi at this hour?",
            "You know what time it is, right?",
        };

        /// <summary>
        /// Five police greetings. The last one uses {last}, the surname token that NameCop also
        /// relies on.
        /// </summary>
        public static readonly string[] GreetCop = new[]
        {
            "Everything alright here?",
            "Evening, citizen.",
            "Something I can help you with?",
            "Hello. Keep it moving, please.",
            "Officer {last}. What can I do for you?",
        };

        /// <summary>
        /// Five greetings that call the player "boss" as literal text rather than through {you}, so
        /// they never change with the name the speaker holds for the player.
        /// </summary>
        public static readonly string[] GreetBoss = new[]
        {
            "Hey boss.",
            "What's up, boss?",
            "Boss! Good timing.",
            "Oh, hey boss. Everything good?",
            "Boss. What do you need?",
        };

        /// <summary>
        /// Four eager greetings that ask whether the player has something to hand over, with no
        /// tokens.
        /// </summary>
        public static readonly string[] GreetCraving = new[]
        {
            "Hey! Tell me you're holding.",
            "Oh good, it's you. I was hoping you'd show up.",
            "Hey you. Got anything for me today?",
            "Thank goodness. I need a pick-me-up.",
        };

        /// <summary>
        /// Four terse greetings, shorter and colder than GreetAnnoyed, with no tokens.
        /// </summary>
        public static readonly string[] GreetSupplier = new[]
        {
            "You again. What is it?",
            "Make it quick, I'm busy.",
            "Yeah?",
            "Talk fast.",
        };

        /// <summary>
        /// Four greetings about training and taking punches, with no tokens.
        /// </summary>
        public static readonly string[] GreetFighter = new[]
        {
            "Hey. You here to train or to talk?",
            "What's up, champ?",
            "Hey. Don't stand too close, I'm still warmed up.",
            "Yo. You look like you could take a punch.",
        };

        /// <summary>
        /// Four service-counter greetings that offer help, with no tokens.
        /// </summary>
        public static readonly string[] GreetStaff = new[]
        {
            "Hey there! What can I get you?",
            "Welcome in!",
            "Hi! Let me know if you need anything.",
            "Hey, good to see a friendly face.",
        };

        /// <summary>
        /// Three greetings that warn the player to keep calm inside, with no tokens.
        /// </summary>
        public static readonly string[] GreetBouncer = new[]
        {
            "Evening. Behave yourself in there.",
            "Hey. No trouble tonight, alright?",
            "You're good. Just keep it cool.",
        };

        /// <summary>
        /// Four hostile greetings. The second uses {addr}, which appears in no other pool and is
        /// not described in the header.
        /// </summary>
        public static readonly string[] GreetRival = new[]
        {
            "You've got some nerve walking up to me.",
            "Wrong part of town, {addr}.",
            "What do you want? Make it quick.",
            "Look who wandered over. Lost?",
        };

        /// <summary>
        /// Three food-themed greetings with no tokens.
        /// </summary>
        public static readonly string[] GreetCook = new[]
        {
            "Hey! Hungry?",
            "Welcome! Everything's fresh today.",
            "Hey there. Smell that? That's lunch.",
        };


        // ---------------------------------------------------- How are you?

        public static readonly string[] HowGood = new[]
        {
            "Pretty good, actually!",
            "Can't complain.",
            "Great, thanks for asking!",
            "Not bad at all.",
            "Honestly? Pretty great.",
        };

        /// <summary>
        /// Seven reasons given after a good-mood answer. Three of them use the profile tokens
        /// {pet}, {hobby} and {food}, and the {pet} line only makes sense for a speaker whose
        /// profile has a pet.
        /// </summary>
        public static readonly string[] HowGoodWhy = new[]
        {
            "The sun's out.",
            "I found five bucks on the sidewalk this morning.",
            "My {pet} learned a new trick.",
            "I actually slept last night.",
            "I've been getting back into {hobby}.",
            "I had {food} for lunch.",
            "Nobody's bothered me all day. Until now. Kidding.",
        };

        /// <summary>
        /// Seven neutral mood answers. The third uses {day}, another token outside the header's
        /// list.
        /// </summary>
        public static readonly string[] HowMeh = new[]
        {
            "Same old, same old.",
            "Getting by.",
            "Eh, it's {day}.",
            "Not bad. Not great.",
            "Surviving.",
            "One day at a time.",
            "Could be worse.",
        };

        /// <summary>
        /// Four bad-mood answers that give no cause; HowBadWhy holds the causes.
        /// </summary>
        public static readonly string[] HowBad = new[]
        {
            "Honestly? Rough day.",
            "Been better.",
            "Don't ask.",
            "Not great, to be honest.",
        };

        /// <summary>
        /// Six causes for a bad day. "{Peeve}" opens its line in capital form, matching the
        /// capital-first-letter convention the header describes for {Topic} and {X}. One line also
        /// uses {family}.
        /// </summary>
        public static readonly string[] HowBadWhy = new[]
        {
            "My back's killing me.",
            "Rent's due.",
            "{Peeve}. Again.",
            "I didn't sleep much.",
            "My {family} called. Never good news.",
            "Work's been brutal.",
        };

        /// <summary>
        /// Three mood answers that blame the player for the speaker's irritation, with no tokens.
        /// </summary>
        public static readonly string[] HowAnnoyed = new[]
        {
            "I was fine until a minute ago.",
            "Better when people leave me alone.",
            "Annoyed. Can you guess why?",
        };

        /// <summary>
        /// Two nervous answers. Along with HowUnpaid, these are the only two-line pools in the mood
        /// section, so their text repeats soonest.
        /// </summary>
        public static readonly string[] HowScared = new[]
        {
            "Nervous. Really nervous.",
            "Honestly? You're freaking me out a little.",
        };

        /// <summary>
        /// Three answers hinting that the speaker wants the player to be carrying something, with
        /// no tokens.
        /// </summary>
        public static readonly string[] HowCraving = new[]
        {
            "Honestly? I could really use a little something.",
            "Jittery. You know what would fix that.",
            "I'd be better if you were holding.",
        };

        /// <summary>
        /// Three clipped on-duty answers with no tokens.
        /// </summary>
        public static readonly string[] HowCop = new[]
        {
            "On duty. Always on duty.",
            "Quiet shift so far. Let's keep it that way.",
            "Fine, thank you. Move along.",
        };

        /// <summary>
        /// Two answers that link the speaker's mood to not yet being paid that day, the same theme
        /// as WorkerPaidNo.
        /// </summary>
        public static readonly string[] HowUnpaid = new[]
        {
            "I'd be better if I got paid today.",
            "Tired. And still waiting on today's pay.",
        };

        /// <summary>
        /// Three answers from an employee; the first calls the player "boss" as literal text.
        /// </summary>
        public static readonly string[] HowWorker = new[]
        {
            "Working hard, boss.",
            "Busy. You know how it is.",
            "Good! Just keeping things running.",
        };

        /// <summary>
        /// Three answers about trade going well; "boss" is literal text, not a token.
        /// </summary>
        public static readonly string[] HowDealer = new[]
        {
            "Business is good, boss.",
            "Can't complain. Customers keep calling.",
            "Busy. In a good way.",
        };

        /// <summary>
        /// Three answers about soreness and readiness to fight, with no tokens.
        /// </summary>
        public static readonly string[] HowFighter = new[]
        {
            "Sore. Good sore, though.",
            "Ready to fight. Always ready to fight.",
            "My knuckles hurt, but I'm good.",
        };

        /// <summary>
        /// Four lines that turn the mood question back on the player. Each is a bare question with
        /// no statement of its own, and none uses a token.
        /// </summary>
        public static readonly string[] HowBack = new[]
        {
            "How about you?",
            "You?",
            "And you?",
            "How are you holding up?",
        };


        // ------------------------------------------------ Name questions

        public static readonly string[] NameTell = new[]
        {
            "I'm {me}.",
            "{Me}. {full}.",
            "The name's {me}.",
            "People call me {me}.",
            "{full}. Nice to meet you.",
        };

        /// <summary>
        /// Three return questions that ask for the player's name, with no tokens.
        /// </summary>
        public static readonly string[] NameAskBack = new[]
        {
            "And you are?",
            "What's yours?",
            "And what do I call you?",
        };

        /// <summary>
        /// Four answers to a repeated name question. Every line uses {me}, and the third opens with
        /// the capitalized "{Me}".
        /// </summary>
        public static readonly string[] NameAgain = new[]
        {
            "I already told you. It's {me}.",
            "Still {me}. Did you forget already?",
            "{Me}. Same as last time.",
            "It's {me}. Try to keep up.",
        };

        /// <summary>
        /// Three guarded replies that hold back the name, so no line contains {me} or {full}.
        /// </summary>
        public static readonly string[] NameSuspicious = new[]
        {
            "Who's asking?",
            "Why do you want to know?",
            "Depends. Who wants to know?",
        };

        /// <summary>
        /// Two answers that give only a title and {last}, never {me} or {full}.
        /// </summary>
        public static readonly string[] NameCop = new[]
        {
            "Officer {last}.",
            "I'm Officer {last}.",
        };



        // ------------------------------------------------------ Meeting

        public static readonly string[] Meet = new[]
        {
            "Nice to meet you, {name}.",
            "{name}, huh? I'll remember that.",
            "Good to meet you, {name}. I'm {me}.",
            "{name}. Got it. I'm {me}, by the way.",
            "Pleasure, {name}.",
        };

        /// <summary>
        /// Three replies that repeat {name} back to the player. None of them uses {me}.
        /// </summary>
        public static readonly string[] MeetAgain = new[]
        {
            "I know, {name}. You told me.",
            "Yeah, I remember, {name}.",
            "I haven't forgotten, {name}.",
        };

        /// <summary>
        /// Three lines that compare the new name with an earlier one. Every line uses {old}; only
        /// the second also uses {name}.
        /// </summary>
        public static readonly string[] MeetChanged = new[]
        {
            "Wait, last time you said your name was {old}.",
            "{name}? I thought you were {old}.",
            "Huh. You told me it was {old} before. Which is it?",
        };

        /// <summary>
        /// Three replies for a player who gives no name, so no line contains {name}.
        /// </summary>
        public static readonly string[] MeetSecret = new[]
        {
            "Mysterious. Fine.",
            "Keep your secrets, then.",
            "Okay, no name. I'll just call you trouble.",
        };



        // -------------------------------------------- Remembering people

        public static readonly string[] RememberName = new[]
        {
            "Of course. You're {name}.",
            "{name}! How could I forget?",
            "You're {name}. We've talked before.",
            "Sure I do, {name}.",
        };

        /// <summary>
        /// Three lines that recognize the player without knowing a name, so {name} is absent.
        /// </summary>
        public static readonly string[] RememberFace = new[]
        {
            "You look familiar. You never told me your name, though.",
            "We've talked before, right? You never said your name.",
            "I know the face. Not the name.",
        };

        /// <summary>
        /// Three lines denying any earlier meeting, with no tokens.
        /// </summary>
        public static readonly string[] RememberNo = new[]
        {
            "Should I? I don't think we've met.",
            "Sorry, I don't think I know you.",
            "Nope. Should I?",
        };

        /// <summary>
        /// Three lines recalling something the player said. The third opens with "{X}", so a stored
        /// phrase such as "likes jazz" would come out as "Likes jazz, right?".
        /// </summary>
        public static readonly string[] RememberFact = new[]
        {
            "You're the one who told me {x}.",
            "Sure. You told me {x}.",
            "Of course. {X}, right?",
        };

        /// <summary>
        /// Three lines where the speaker knows {name} secondhand; every line uses that token.
        /// </summary>
        public static readonly string[] HeardOfYou = new[]
        {
            "{name}, right? People talk.",
            "You're {name}. Word gets around.",
            "Hey, you're {name}. I've heard about you.",
        };


        // ------------------------------------------ Goodbyes + courtesy

        public static readonly string[] Bye = new[]
        {
            "See you around.",
            "Take care, {you}.",
            "Later.",
            "Bye now.",
            "Catch you later, {you}.",
            "Don't be a stranger.",
            "Alright, see you.",
            "Stay safe out there.",
        };

        /// <summary>
        /// Four dismissive farewells with no tokens.
        /// </summary>
        public static readonly string[] ByeAnnoyed = new[]
        {
            "Finally.",
            "Good.",
            "Yeah, bye.",
            "Don't let the door hit you.",
        };

        /// <summary>
        /// Three nervous farewells with no tokens.
        /// </summary>
        public static readonly string[] ByeScared = new[]
        {
            "Okay... bye.",
            "Bye! Bye.",
            "Please go.",
        };

        /// <summary>
        /// Three farewells that warn the player to stay out of trouble.
        /// </summary>
        public static readonly string[] ByeCop = new[]
        {
            "Stay out of trouble.",
            "Have a good one. Keep it legal.",
            "Move along, then.",
        };

        /// <summary>
        /// Three farewells that use "boss" as literal text.
        /// </summary>
        public static readonly string[] ByeBoss = new[]
        {
            "Later, boss.",
            "See you, boss. I'll keep things running.",
            "Catch you later, boss.",
        };

        /// <summary>
        /// Three warm farewells, each addressing the player through {you}.
        /// </summary>
        public static readonly string[] ByeFriend = new[]
        {
            "Already? Alright, see you soon, {you}.",
            "Come back soon, {you}.",
            "Later, {you}! Don't do anything I wouldn't do.",
        };

        public static readonly string[] Thanks = new[]
        {
            "No problem.",
            "Anytime.",
            "Don't mention it.",
            "Sure thing.",
            "You're welcome, {you}.",
            "Happy to help.",
        };

        /// <summary>
        /// Three flat replies to thanks, with no tokens.
        /// </summary>
        public static readonly string[] ThanksAnnoyed = new[]
        {
            "Uh huh.",
            "Whatever.",
            "Sure.",
        };

        /// <summary>
        /// Four lines that accept an apology.
        /// </summary>
        public static readonly string[] SorryForgive = new[]
        {
            "Apology accepted. Just don't do it again.",
            "Fine. We're good.",
            "Alright. Thanks for saying that.",
            "Okay. Water under the bridge.",
        };

        /// <summary>
        /// Three lines that refuse an apology.
        /// </summary>
        public static readonly string[] SorryGrudge = new[]
        {
            "Sorry doesn't cut it.",
            "Yeah, you should be.",
            "We'll see.",
        };

        /// <summary>
        /// Three replies for when the speaker sees nothing to apologize for.
        /// </summary>
        public static readonly string[] SorryNone = new[]
        {
            "For what?",
            "Don't worry about it.",
            "Huh? What did you do?",
        };


        // -------------------------------------------- Reactions to words

        public static readonly string[] ComplimentWarm = new[]
        {
            "Aw, thanks! You made my day.",
            "That's sweet of you to say.",
            "Ha, stop it. Okay, don't stop.",
            "You're not so bad yourself.",
            "Well, thank you! I try.",
        };

        /// <summary>
        /// Three grudging replies to a compliment.
        /// </summary>
        public static readonly string[] ComplimentGrumpy = new[]
        {
            "Uh... thanks, I guess.",
            "Okay. What do you want?",
            "Hmph. Thanks.",
        };

        /// <summary>
        /// Three replies that treat a compliment as a sales pitch.
        /// </summary>
        public static readonly string[] ComplimentSuspicious = new[]
        {
            "Flattery won't get you anywhere.",
            "Okay, what are you selling?",
            "Nice try. What's the catch?",
        };

        /// <summary>
        /// Three replies that assume the same compliment was already given.
        /// </summary>
        public static readonly string[] ComplimentRepeat = new[]
        {
            "You keep saying that. I'm starting to believe it.",
            "Again? You're going to give me a big head.",
            "Alright, alright, I get it. I'm great.",
        };

        /// <summary>
        /// Two replies that brush off a compliment in an officer's voice.
        /// </summary>
        public static readonly string[] ComplimentCop = new[]
        {
            "Compliments don't get you out of tickets.",
            "Thank you. Now move along.",
        };

        /// <summary>
        /// Two thankful replies addressed to "boss".
        /// </summary>
        public static readonly string[] ComplimentBoss = new[]
        {
            "Thanks, boss. Means a lot.",
            "Hey, I learned from the best.",
        };

        /// <summary>
        /// Four hurt replies to an insult, with no tokens.
        /// </summary>
        public static readonly string[] InsultSoft = new[]
        {
            "Wow. Okay. That was mean.",
            "Why would you say that?",
            "That's... really not nice.",
            "Did I do something to you?",
        };

        /// <summary>
        /// Five confrontational replies to an insult.
        /// </summary>
        public static readonly string[] InsultTough = new[]
        {
            "Say that again. I dare you.",
            "Watch your mouth.",
            "Real mature.",
            "You kiss your mother with that mouth?",
            "Keep talking and see what happens.",
        };

        /// <summary>
        /// Four replies that mock the insult instead of taking offence.
        /// </summary>
        public static readonly string[] InsultFunny = new[]
        {
            "I've been called worse by better.",
            "Wow, did you think of that one all by yourself?",
            "Is that the best you've got?",
            "Cute. Did you practice that in the mirror?",
        };

        /// <summary>
        /// Four lines that shut the conversation down.
        /// </summary>
        public static readonly string[] InsultDone = new[]
        {
            "I'm done talking to you.",
            "Get lost.",
            "We're finished here.",
            "Go bother someone else.",
        };

        /// <summary>
        /// Three warnings about insulting an officer.
        /// </summary>
        public static readonly string[] InsultCop = new[]
        {
            "Keep talking and see where it gets you.",
            "Insulting an officer. Bold choice.",
            "I'd think very carefully about the next thing you say.",
        };

        /// <summary>
        /// Three hurt replies addressed to "boss".
        /// </summary>
        public static readonly string[] InsultBoss = new[]
        {
            "Nice way to talk to your crew, boss.",
            "Wow. That's how it is, boss?",
            "I work hard for you, you know.",
        };

        /// <summary>
        /// Four reactions to swearing, with no tokens.
        /// </summary>
        public static readonly string[] Swear = new[]
        {
            "Language!",
            "Whoa, what happened?",
            "Easy there.",
            "Bad day?",
        };

        /// <summary>
        /// Four panicked replies to a threat.
        /// </summary>
        public static readonly string[] ThreatScared = new[]
        {
            "Whoa, whoa, easy! I don't want any trouble!",
            "Please, just leave me alone!",
            "Okay! Okay! I didn't do anything!",
            "I'll scream, I swear!",
        };

        /// <summary>
        /// Four defiant replies to a threat.
        /// </summary>
        public static readonly string[] ThreatBrave = new[]
        {
            "You don't scare me.",
            "Try it and see what happens.",
            "Big words. Let's see you back them up.",
            "I've dealt with worse than you.",
        };

        /// <summary>
        /// Three replies to a threat in an officer's voice.
        /// </summary>
        public static readonly string[] ThreatCop = new[]
        {
            "Threatening an officer? Think very carefully about your next words.",
            "Say that again and you're spending the night downtown.",
            "Hands where I can see them.",
        };

        /// <summary>
        /// Two confused replies to a threat, addressed to "boss".
        /// </summary>
        public static readonly string[] ThreatBoss = new[]
        {
            "Boss, chill. We're on the same side.",
            "Whoa. Did I do something wrong, boss?",
        };

        /// <summary>
        /// Three replies that redirect a threat toward the ring.
        /// </summary>
        public static readonly string[] ThreatFighter = new[]
        {
            "You want to go? Get in the ring.",
            "Cute. I hit things for a living.",
            "Save it for the ring.",
        };


        // ----------------------------------------------------- Flirting

        public static readonly string[] FlirtYes = new[]
        {
            "Ha! Smooth. Real smooth.",
            "Careful, I might start to like you.",
            "Buy me dinner first.",
            "You're sweet. Keep talking.",
        };

        /// <summary>
        /// Five refusals of a flirt, with no tokens.
        /// </summary>
        public static readonly string[] FlirtNo = new[]
        {
            "Uh, I'm flattered, but no.",
            "Is that a line? That's a line.",
            "Nice try.",
            "I don't even know you!",
            "Not happening, but thanks.",
        };

        /// <summary>
        /// The only one-line pool in the class. It needs both {pet} and {petname}, so it only reads
        /// right for a speaker whose profile has a pet.
        /// </summary>
        public static readonly string[] FlirtPet = new[]
        {
            "Sorry, my heart belongs to my {pet}, {petname}.",
        };

        /// <summary>
        /// Two replies that keep an officer's tone professional.
        /// </summary>
        public static readonly string[] FlirtCop = new[]
        {
            "I'm on duty.",
            "Let's keep this professional.",
        };

        /// <summary>
        /// Two replies that keep a flirt with "boss" to business.
        /// </summary>
        public static readonly string[] FlirtBoss = new[]
        {
            "Boss, I think we should keep it business.",
            "Ha. Focus, boss.",
        };


        // ------------------------------------------------- About themselves

        // {job} is a verb clause, so each line must read right after "I".
        public static readonly string[] Job = new[]
        {
           "I {job}.",
           "I {job}. It pays the bills. Mostly.",
           "Me? I {job}. Not glamorous, but it's honest.",
           "I {job}. Have for {years} years.",
        };

        /// <summary>
        /// Three lines from someone selling for the player. The third uses {n}: with n = 4 it reads
        /// "Selling your stuff to 4 of my best customers."
        /// </summary>
        public static readonly string[] JobDealerRecruited = new[]
        {
            "I move product for you, boss. Remember?",
            "Working for you, last I checked.",
            "Selling your stuff to {n} of my best customers.",
        };

        /// <summary>
        /// Three evasive job answers with no tokens.
        /// </summary>
        public static readonly string[] JobDealer = new[]
        {
            "This and that. Mostly that.",
            "I'm a businessperson. Let's leave it there.",
            "I sell things to people who want things.",
        };

        /// <summary>
        /// Two vague job answers about supplying goods.
        /// </summary>
        public static readonly string[] JobSupplier = new[]
        {
            "I supply things. Things people need. That's all you need to know.",
            "Import, export. Mostly import.",
        };

        /// <summary>
        /// Three job answers about police work.
        /// </summary>
        public static readonly string[] JobCop = new[]
        {
            "I keep the peace in Hyland Point. Or try to.",
            "Police work. Long hours, bad coffee.",
            "I'm a cop. Kind of obvious, isn't it?",
        };

        /// <summary>
        /// Two job answers about tending plants for "boss".
        /// </summary>
        public static readonly string[] JobBotanist = new[]
        {
            "I grow your plants, boss.",
            "Watering, trimming, harvesting. The plant life.",
        };

        /// <summary>
        /// Two job answers about packaging.
        /// </summary>
        public static readonly string[] JobHandler = new[]
        {
            "I package things. All day, every day.",
            "Bag it, box it, stack it. Repeat.",
        };

        /// <summary>
        /// Two job answers about lab work.
        /// </summary>
        public static readonly string[] JobChemist = new[]
        {
            "I work the lab. Don't touch my stuff.",
            "Chemistry. The fun kind. Don't ask questions.",
        };

        /// <summary>
        /// Two job answers about cleaning up after the player.
        /// </summary>
        public static readonly string[] JobCleaner = new[]
        {
            "I clean up after you. You're welcome.",
            "Trash. Lots and lots of trash.",
        };

        /// <summary>
        /// Two job answers for a hardware shopkeeper.
        /// </summary>
        public static readonly string[] JobHardware = new[]
        {
            "I run the hardware store. Need a hammer?",
            "Tools, paint, pipes. If it's broken, I've got the fix.",
        };

        /// <summary>
        /// Two job answers for a car seller.
        /// </summary>
        public static readonly string[] JobCars = new[]
        {
            "I sell cars. Want one? I can do you a deal.",
            "Cars. The best deals in Hyland Point, ask anyone.",
        };

        /// <summary>
        /// Two job answers for property sales.
        /// </summary>
        public static readonly string[] JobRealty = new[]
        {
            "Real estate. Looking to buy a property?",
            "I sell places to live. And places to... work.",
        };

        /// <summary>
        /// Two job answers about matching workers with work.
        /// </summary>
        public static readonly string[] JobFixer = new[]
        {
            "I find people work. And workers for people.",
            "I'm a fixer. You need hands, I find hands.",
        };

        /// <summary>
        /// Two job answers about prize fighting.
        /// </summary>
        public static readonly string[] JobFighter = new[]
        {
            "I fight. In a ring, for money.",
            "Boxing. I punch people and they pay me for it.",
        };

        /// <summary>
        /// Two job answers about guarding the player.
        /// </summary>
        public static readonly string[] JobCrew = new[]
        {
            "I watch your back, boss.",
            "Keeping you and your place safe. That's the job.",
        };

        /// <summary>
        /// Two job answers for a bartender.
        /// </summary>
        public static readonly string[] JobBartender = new[]
        {
            "I pour drinks and listen to problems.",
            "Bartender. Cheaper than therapy.",
        };

        /// <summary>
        /// Two job answers for a door bouncer.
        /// </summary>
        public static readonly string[] JobBouncer = new[]
        {
            "I decide who gets in.",
            "I keep the trouble outside.",
        };

        /// <summary>
        /// Two job answers for a DJ.
        /// </summary>
        public static readonly string[] JobDj = new[]
        {
            "I play the music. Loud.",
            "DJ. I keep this place moving.",
        };

        /// <summary>
        /// Two job answers for a food cook.
        /// </summary>
        public static readonly string[] JobCook = new[]
        {
            "I cook. Best food on four wheels.",
            "I make the food. You eat the food. Simple.",
        };

        /// <summary>
        /// Two job answers for a painter.
        /// </summary>
        public static readonly string[] JobArtist = new[]
        {
            "I paint. Mostly the sky.",
            "I'm an artist. Starving, as tradition requires.",
        };

        /// <summary>
        /// Two job answers, both using {crew}, which no other pool uses and the header does not
        /// describe.
        /// </summary>
        public static readonly string[] JobRival = new[]
        {
            "Running this side of town for {crew}.",
            "None of your business. But it's {crew} business.",
        };

        /// <summary>
        /// Two job answers for a guard.
        /// </summary>
        public static readonly string[] JobGuard = new[]
        {
            "I keep people where they belong.",
            "Guard. Long shifts, bad pay.",
        };


        public static readonly string[] Home = new[]
        {
            "Over in {home}.",
            "I've been in {home} about {years} years now.",
            "Here and there. Mostly {home}.",
            "{home}. It's not much, but it's home.",
        };

        /// <summary>
        /// Three refusals to say where the speaker lives, so no {home} appears.
        /// </summary>
        public static readonly string[] HomeSuspicious = new[]
        {
            "Nice try. I don't tell strangers where I live.",
            "Around. Why?",
            "Why, you planning to visit?",
        };


        // ------------------------------------------------- How they feel

        public static readonly string[] FeelHappy = new[]
        {
            "Honestly? I'm in a great mood.",
            "I'm good! Why, do I look weird?",
        };

        /// <summary>
        /// Two lines admitting annoyance.
        /// </summary>
        public static readonly string[] FeelAnnoyed = new[]
        {
            "I'm a little annoyed, if you must know.",
            "Just a lot on my mind. And you're not helping.",
        };

        /// <summary>
        /// Two lines admitting fear.
        /// </summary>
        public static readonly string[] FeelScared = new[]
        {
            "Honestly, I'm a bit on edge.",
            "Scared. There. I said it.",
        };

        /// <summary>
        /// Three lines that play a mood down, with no tokens.
        /// </summary>
        public static readonly string[] FeelFine = new[]
        {
            "I'm fine. Really.",
            "Just tired.",
            "Nothing. Long day.",
        };

        /// <summary>
        /// Three lines about the speaker's {hobby}. Two of them open with "{Hobby}" in capital form
        /// because the token starts the sentence.
        /// </summary>
        public static readonly string[] Hobby = new[]
        {
            "{Hobby}, mostly. Keeps me sane.",
            "I'm really into {hobby}.",
            "When I get time? {Hobby}. Every time.",
        };

        /// <summary>
        /// Three lines about the speaker's {food}. The first opens with the capitalized form.
        /// </summary>
        public static readonly string[] Food = new[]
        {
            "Now you're talking. {Food} is my weakness.",
            "I could go for some {food} right now.",
            "Food? I'm always down for {food}.",
        };

        /// <summary>
        /// Two lines that each need both {pet} and {petname}; NoPet is the pet-less alternative.
        /// </summary>
        public static readonly string[] Pet = new[]
        {
            "I've got a {pet} named {petname}. Best roommate ever.",
            "{petname}, my {pet}. Smarter than most people around here.",
        };

        /// <summary>
        /// Two lines for a speaker with no pet, with no tokens.
        /// </summary>
        public static readonly string[] NoPet = new[]
        {
            "No pets. My landlord would kill me.",
            "No, but I've always wanted a dog.",
        };

        /// <summary>
        /// Three lines about the speaker's {family}. The token sits after "My" or "my", so it reads
        /// as a relative, for example "sister".
        /// </summary>
        public static readonly string[] Family = new[]
        {
            "My {family}? Don't get me started.",
            "My {family} keeps me on my toes.",
            "Family's complicated. My {family} especially.",
        };

        /// <summary>
        /// Two lines where {dream} follows "going to" or "want to", so it must read as a verb
        /// phrase such as "open a bakery".
        /// </summary>
        public static readonly string[] Dream = new[]
        {
            "Someday I'm going to {dream}.",
            "Honestly? I want to {dream}. Don't laugh.",
        };

        /// <summary>
        /// Two lines where the capitalized "{Fear}" is a whole sentence or opens one, so the value
        /// must stand on its own.
        /// </summary>
        public static readonly string[] Fear = new[]
        {
            "Honestly? {Fear}.",
            "{Fear}. Don't tell anyone.",
        };

        /// <summary>
        /// Three evasive answers about age, with no tokens.
        /// </summary>
        public static readonly string[] Age = new[]
        {
            "Old enough to know better.",
            "Never ask that. Rude.",
            "Younger than I look. I hope.",
        };

        /// <summary>
        /// Five replies to being asked whether the speaker is real or scripted.
        /// </summary>
        public static readonly string[] Meta = new[]
        {
            "Real as anyone in Hyland Point.",
            "A robot? Rude.",
            "What kind of question is that?",
            "Sometimes I feel like someone's controlling my every move. Weird, right?",
            "NPC? Is that some kind of insult?",
        };

        /// <summary>
        /// Three refusals or token efforts at singing.
        /// </summary>
        public static readonly string[] Sing = new[]
        {
            "La la la. There. Happy?",
            "I only sing in the shower.",
            "You don't want to hear that. Trust me.",
        };

        /// <summary>
        /// Two refusals to dance.
        /// </summary>
        public static readonly string[] Dance = new[]
        {
            "Not a chance. Not sober, anyway.",
            "Maybe if you buy me a drink.",
        };

        /// <summary>
        /// Three refusals to follow the player.
        /// </summary>
        public static readonly string[] Follow = new[]
        {
            "I don't think so.",
            "Where? Why?",
            "I've got my own stuff to do.",
        };

        /// <summary>
        /// Two curious replies to a gift, with no tokens.
        /// </summary>
        public static readonly string[] Gift = new[]
        {
            "For me? What is it?",
            "You shouldn't have. Seriously, what is it?",
        };

        /// <summary>
        /// Three answers for a speaker who likes the player.
        /// </summary>
        public static readonly string[] LikesYouHigh = new[]
        {
            "Yeah, you're alright.",
            "Of course I do!",
            "You're one of the good ones.",
        };

        /// <summary>
        /// Three undecided answers about liking the player.
        /// </summary>
        public static readonly string[] LikesYouMid = new[]
        {
            "Jury's still out.",
            "Ask me again in a week.",
            "You're growing on me. Slowly.",
        };

        /// <summary>
        /// Three answers for a speaker who dislikes the player.
        /// </summary>
        public static readonly string[] LikesYouLow = new[]
        {
            "Not really, no.",
            "Honestly? No.",
            "You're not making it easy.",
        };


        // ---------------------------- Taste (likes / hates from profile)

        public static readonly string[] OpinionLike = new[]
        {
            "Oh, I love {topic}.",
            "{Topic}? Can't get enough of it.",
            "Now you're talking. {Topic} is great.",
            "Big fan of {topic}, actually.",
            "{Topic} is underrated, if you ask me.",
        };

        /// <summary>
        /// Five negative opinions. Every line uses {topic} or its capital form at the start of a
        /// sentence.
        /// </summary>
        public static readonly string[] OpinionHate = new[]
        {
            "Ugh, {topic}. Not my thing.",
            "Don't get me started on {topic}.",
            "I could live without {topic}, honestly.",
            "{Topic}? Hard pass.",
            "Honestly? {Topic} gets on my nerves.",
        };

        /// <summary>
        /// Four indifferent opinions, each using {topic} or {Topic}.
        /// </summary>
        public static readonly string[] OpinionMeh = new[]
        {
            "{Topic}... I don't think about it much.",
            "Never really had an opinion on {topic}.",
            "{Topic} is fine, I guess.",
            "Eh. {Topic}. It's whatever.",
        };

        /// <summary>
        /// Three lines asking the player to say more about {topic}.
        /// </summary>
        public static readonly string[] OpinionCurious = new[]
        {
            "{Topic}? Tell me more.",
            "What's the deal with {topic}, anyway?",
            "{Topic}, huh? Why do you ask?",
        };

        /// <summary>
        /// Two lines for a topic asked about before, each using the topic token.
        /// </summary>
        public static readonly string[] OpinionAgain = new[]
        {
            "You asked me about {topic} before. My answer hasn't changed.",
            "{Topic} again? You really like that subject.",
        };


        // ------------------------------------ People (custom profiles)

        // Opinions of other people. {X} is the person's name.

        public static readonly string[] PersonLike = new[]
        {
            "{X}? Good people.",
            "{X}'s alright. I like {X}.",
            "Oh, {X}! Love that guy. Or girl. You know who I mean.",
        };

        /// <summary>
        /// Three negative opinions of a named person, each using {X}.
        /// </summary>
        public static readonly string[] PersonHate = new[]
        {
            "{X}? Don't get me started.",
            "Ugh. {X}. We don't talk anymore.",
            "{X} owes me twenty bucks.",
        };

        /// <summary>
        /// Three lines claiming a friendship with {X}.
        /// </summary>
        public static readonly string[] PersonFriend = new[]
        {
            "{X}? We go way back.",
            "{X} is a friend of mine. Why?",
            "You know {X}? Small world.",
        };

        /// <summary>
        /// Three lines for a person the speaker does not know. The second omits {X}, so it reads
        /// the same for any name.
        /// </summary>
        public static readonly string[] PersonUnknown = new[]
        {
            "{X}? Never met them.",
            "Doesn't ring a bell.",
            "{X}... nope. Who's that?",
        };


        // ------------------------------------------------------- Places

        public static readonly string[] RegionLike = new[]
        {
            "{X}? Nice enough during the day.",
            "I like {X}. Good people over there.",
            "{X}'s got character.",
        };

        /// <summary>
        /// Three negative opinions of a place, each using {X}.
        /// </summary>
        public static readonly string[] RegionHate = new[]
        {
            "I avoid {X} after dark.",
            "{X}? You couldn't pay me to live there.",
            "{X} has seen better days.",
        };


        // ---------------------------------------------- Being funny

        public static readonly string[] Jokes = new[]
        {
            "I tried to start a business selling invisible ink. Nobody's seen any profits.",
            "My landlord said he'd fix the roof. Now he says it's above him.",
            "I told my plants a joke. They didn't laugh, but they grew on me.",
            "What do you call a sleepy bull? A bulldozer.",
            "I used to play piano by ear. Now I use my hands.",
            "Why don't skeletons fight each other? They don't have the guts.",
            "I got a job at a bakery because I kneaded the dough.",
            "I asked the librarian for books about paranoia. She whispered, they're right behind you.",
            "My car's so old, the alarm is just a guy yelling.",
            "I'm reading a book about anti-gravity. I can't put it down.",
            "Why did the scarecrow get promoted? He was outstanding in his field.",
            "I'd tell you a construction joke, but I'm still working on it.",
            "The traffic Downtown is so slow, I saw a snail pass a bus.",
            "I wanted to be a cop, but I couldn't arrest my bad habits.",
            "Why did the bicycle fall over? It was two tired.",
            "I don't trust stairs. They're always up to something.",
            "My cousin got arrested for stealing a calendar. He got twelve months.",
            "What do you call a fish with no eyes? A fsh.",
            "I bought shoes from a drug dealer once. No idea what he laced them with, but I was tripping all day.",
            "The rent in Hyland Point is so high, even the rats have roommates.",
            "I told my boss I needed a raise because three companies were after me. He asked which. Gas, water and electric.",
            "Hyland Point's so small, the town drunk is a part-time job.",
        };

        /// <summary>
        /// Three reluctant lead-ins to telling a joke, with no tokens.
        /// </summary>
        public static readonly string[] JokeIntro = new[]
        {
            "I'm not really a joke person. But okay.",
            "Fine. Here's the only one I know.",
            "Ugh, okay. Here goes.",
        };

        /// <summary>
        /// Two lines for when the speaker has no jokes left.
        /// </summary>
        public static readonly string[] JokeOut = new[]
        {
            "I'm all out of jokes. Come back next week.",
            "That's all I've got. I'm a one-trick pony.",
        };

        /// <summary>
        /// Three pleased reactions to the player laughing at a joke.
        /// </summary>
        public static readonly string[] JokeLaughed = new[]
        {
            "Ha! Glad someone appreciates me.",
            "See? I'm hilarious.",
            "I knew you'd like that one.",
        };

        /// <summary>
        /// Four reactions to the player laughing.
        /// </summary>
        public static readonly string[] Laugh = new[]
        {
            "Ha, glad you think so.",
            "Heh. Yeah.",
            "What's so funny?",
            "You've got a weird laugh, you know that?",
        };

        /// <summary>
        /// Four answers about the time. All use {clock}; in the fourth, the token plus "-ish" makes
        /// up the whole reply.
        /// </summary>
        public static readonly string[] Time = new[]
        {
            "It's about {clock}.",
            "Almost {clock}. Why, you late for something?",
            "Little after {clock}, I think.",
            "{clock}-ish.",
        };

        /// <summary>
        /// Three answers about the day, each using {day}.
        /// </summary>
        public static readonly string[] Today = new[]
        {
            "It's {day}.",
            "{day}, all day.",
            "{day}. Feels longer.",
        };

        /// <summary>
        /// Three weather remarks for rain.
        /// </summary>
        public static readonly string[] WeatherWet = new[]
        {
            "It's pouring. Obviously.",
            "Nice weather for ducks.",
            "I'm soaked, if that answers your question.",
        };

        /// <summary>
        /// Three weather remarks for dry conditions.
        /// </summary>
        public static readonly string[] WeatherDry = new[]
        {
            "Not bad out today.",
            "Could be worse. Could be raining.",
            "Nice enough. Can't complain.",
        };

        /// <summary>
        /// Two weather remarks for night.
        /// </summary>
        public static readonly string[] WeatherNight = new[]
        {
            "Nice night, at least.",
            "It's cooling off. Pretty nice, actually.",
        };

        /// <summary>
        /// Nine pieces of town news. Three use place tokens: {Region} opens the first, {region}
        /// appears in the third, and {region2} in the second and sixth, where it names a place
        /// distinct from the {region} token.
        /// </summary>
        public static readonly string[] News = new[]
        {
            "{Region}'s been quiet lately. Too quiet.",
            "Heard the cops are cracking down around {region2}.",
            "Somebody said there's a new face selling around {region}.",
            "The Benzies have been throwing their weight around lately.",
            "Rent's going up everywhere. Again.",
            "Someone keeps tagging walls over in {region2}.",
            "A guy at the bar swears he saw a goblin in the sewers. A goblin!",
            "Prices at the gas station are a crime. Somebody should arrest them.",
            "Nothing ever happens here. Except all the time.",
        };

        /// <summary>
        /// Three pieces of gossip that all use {other}; the third also uses {region}.
        /// </summary>
        public static readonly string[] NewsFriend = new[]
        {
            "{other} has been acting weird lately. Don't tell them I said that.",
            "I heard {other} is thinking about moving away.",
            "{other} owes half of {region} money, from what I hear.",
        };

        /// <summary>
        /// Two remarks about a new supplier in town, with no tokens.
        /// </summary>
        public static readonly string[] NewsBusiness = new[]
        {
            "Half the town's buying from someone new these days. Wonder who that could be.",
            "There's some really good stuff going around lately. Not that I'd know.",
        };

        /// <summary>
        /// Two lines relaying an insult from the player. Both use {other}; only the first uses
        /// {when}.
        /// </summary>
        public static readonly string[] GossipInsult = new[]
        {
            "Word is you gave {other} a hard time {when}.",
            "{other} told me what you said to them. Not cool.",
        };

        /// <summary>
        /// Two lines relaying a threat. Both use {other} and {when}.
        /// </summary>
        public static readonly string[] GossipThreat = new[]
        {
            "Heard you threatened {other} {when}. People talk around here, you know.",
            "{other} says you scared them half to death {when}.",
        };

        /// <summary>
        /// Two lines relaying praise of the player, both using {other}.
        /// </summary>
        public static readonly string[] GossipNice = new[]
        {
            "{other} says you're a real charmer. I'll be the judge of that.",
            "{other} won't stop talking about you. In a good way.",
        };


        // ---------------------------------------------------- Errands

        public static readonly string[] Directions = new[]
        {
            "{X}? Somewhere around {region}, I think.",
            "Never heard of it.",
            "Try the map on your phone.",
            "{X}? Follow the main road. You can't miss it. Probably.",
            "I'd help, but I get lost going to the store.",
        };

        /// <summary>
        /// Two suspicious replies when the player asks the way to the police station.
        /// </summary>
        public static readonly string[] DirectionsPolice = new[]
        {
            "The police station? Why do you want to know?",
            "You'll end up there eventually, the way you're going.",
        };


        // --------------------------------------------- The underworld

        public static readonly string[] BuyTownie = new[]
        {
            "Buy what? I'm not a store.",
            "I don't sell anything, pal.",
            "Do I look like a shop to you?",
        };

        /// <summary>
        /// Two replies reminding "boss" that the flow of goods runs the other way.
        /// </summary>
        public static readonly string[] BuyDealer = new[]
        {
            "From me? Boss, you supply me, remember?",
            "Ha. You're funny, boss.",
        };

        /// <summary>
        /// Two replies telling the player to order by phone.
        /// </summary>
        public static readonly string[] BuySupplier = new[]
        {
            "Order through your phone like everyone else.",
            "You know how this works. Message me.",
        };

        /// <summary>
        /// Two replies inviting the player into a shop.
        /// </summary>
        public static readonly string[] BuyShop = new[]
        {
            "Come inside, it's all on the shelves.",
            "Step into my office and we'll talk numbers.",
        };

        /// <summary>
        /// Four eager replies to an offer to sell, each moving the deal off the street to a phone.
        /// </summary>
        public static readonly string[] SellCraving = new[]
        {
            "Now you're speaking my language. Message me, we'll set it up.",
            "Not out here. Send me a message.",
            "You know I'm interested. Hit my phone.",
            "Yes. Please. But not on the street.",
        };

        /// <summary>
        /// Four polite refusals of an offer to sell.
        /// </summary>
        public static readonly string[] SellNo = new[]
        {
            "Not interested.",
            "I'm good, thanks.",
            "Maybe some other time.",
            "I don't really do that anymore.",
        };

        /// <summary>
        /// Four shocked refusals of an offer to sell.
        /// </summary>
        public static readonly string[] SellShock = new[]
        {
            "Excuse me? I don't do that stuff.",
            "Are you serious right now? Out here in the open?",
            "Wow. Okay. I'm going to pretend you didn't say that.",
            "I don't know what you're talking about.",
        };

        /// <summary>
        /// Three refusals that point to police nearby.
        /// </summary>
        public static readonly string[] SellCopsNear = new[]
        {
            "Shh! There's a cop right over there!",
            "Are you crazy? The cops are right there!",
            "Not now. Not with the police around.",
        };

        /// <summary>
        /// Four replies from an officer to an offer to sell.
        /// </summary>
        public static readonly string[] SellCop = new[]
        {
            "I'm going to pretend I didn't hear that.",
            "Interesting choice of words to say to a police officer.",
            "Careful. I'm listening.",
            "Say that again, slower. For my report.",
        };

        /// <summary>
        /// Two replies that welcome more stock, addressed to "boss".
        /// </summary>
        public static readonly string[] SellDealer = new[]
        {
            "I'll take whatever you've got, boss. Customers are hungry.",
            "Drop it off and I'll move it fast.",
        };

        /// <summary>
        /// Two replies that pass an offer up the chain.
        /// </summary>
        public static readonly string[] SellWorker = new[]
        {
            "Above my pay grade, boss.",
            "I just work here.",
        };

        /// <summary>
        /// Three refusals to explain anything illicit.
        /// </summary>
        public static readonly string[] HowTo = new[]
        {
            "I don't know anything about that, and you shouldn't either.",
            "Whoa. I'm not getting into that.",
            "Ask somebody else. I like staying out of trouble.",
        };

        /// <summary>
        /// Three mild opinions of the police.
        /// </summary>
        public static readonly string[] PoliceTownie = new[]
        {
            "The cops around here? They mean well. Mostly.",
            "Cops have been everywhere lately.",
            "I keep my head down. The police don't bother me.",
        };

        /// <summary>
        /// Three nervous reactions to the police being mentioned.
        /// </summary>
        public static readonly string[] PoliceShady = new[]
        {
            "Keep your voice down about the cops.",
            "Don't even say that word around me.",
            "The cops? I stay far, far away.",
        };

        /// <summary>
        /// Two replies reminding the player that the police are after them.
        /// </summary>
        public static readonly string[] PoliceWanted = new[]
        {
            "Uh, aren't they looking for you right now?",
            "Should you really be standing around chatting? The cops are after you.",
        };

        /// <summary>
        /// Two replies from an officer identifying as police.
        /// </summary>
        public static readonly string[] PoliceCop = new[]
        {
            "That's me. What do you need?",
            "You're looking at one. Problem?",
        };

        /// <summary>
        /// Two replies that avoid a player wanted by the police.
        /// </summary>
        public static readonly string[] WantedTownie = new[]
        {
            "Aren't you the one the cops are chasing?",
            "I don't want to get involved. Please go.",
        };

        /// <summary>
        /// Two commands from an officer to halt.
        /// </summary>
        public static readonly string[] WantedCop = new[]
        {
            "You! Stop right there!",
            "Don't move!",
        };


        // ---------------------------------------------------- Currency

        public static readonly string[] MoneyAsk = new[]
        {
            "Do I look like a bank?",
            "I'm broke too, pal.",
            "Ha! Good one.",
            "I'd lend you some, but I'm tapped out.",
        };

        /// <summary>
        /// Two lines reporting money owed to the player, both using {cash}. With cash = "$300" the
        /// second reads "$300 and counting, boss."
        /// </summary>
        public static readonly string[] MoneyDealer = new[]
        {
            "I've got {cash} for you, boss. Come get it the usual way.",
            "{cash} and counting, boss.",
        };

        /// <summary>
        /// Three reactions to the player being wealthy.
        /// </summary>
        public static readonly string[] MoneyRich = new[]
        {
            "Must be nice.",
            "Good for you. Spread it around.",
            "Money talks. Yours is shouting.",
        };


        // ------------------------------------------------- Asking for help

        public static readonly string[] HelpAsk = new[]
        {
            "Depends. What kind of help?",
            "Sure, what do you need?",
            "Maybe. What's in it for me?",
        };

        /// <summary>
        /// Five excuses for not helping. Only the last uses {family}.
        /// </summary>
        public static readonly string[] HelpExcuse = new[]
        {
            "I'd love to, but I've got a thing.",
            "Can't help with that, sorry.",
            "Not today. Ask me tomorrow. Or never.",
            "I'm not the right person for that.",
            "I would, but my {family} needs me today.",
        };

        /// <summary>
        /// Three agreements to help, with no tokens.
        /// </summary>
        public static readonly string[] HelpYes = new[]
        {
            "Alright, I'll keep my eyes open for you.",
            "Leave it with me. No promises.",
            "For you? Sure, I'll see what I can do.",
        };


        // ------------------------------------- Generic, character-less

        public static readonly string[] YesFree = new[]
        {
            "Glad we agree.",
            "Okay then.",
            "Fair enough.",
            "Right on.",
        };

        /// <summary>
        /// Four neutral acknowledgements of a no.
        /// </summary>
        public static readonly string[] NoFree = new[]
        {
            "No? Okay.",
            "Suit yourself.",
            "Alright then.",
            "Fine by me.",
        };

        /// <summary>
        /// Three replies to a player who says they are well.
        /// </summary>
        public static readonly string[] HowAnswerGood = new[]
        {
            "Glad to hear it!",
            "Good, good.",
            "Nice. Keep it that way.",
        };

        /// <summary>
        /// Three sympathetic replies to a player who is not well.
        /// </summary>
        public static readonly string[] HowAnswerBad = new[]
        {
            "Sorry to hear that.",
            "Hang in there.",
            "That's rough. It'll turn around.",
        };

        /// <summary>
        /// Three replies to a middling answer.
        /// </summary>
        public static readonly string[] HowAnswerMeh = new[]
        {
            "Fair enough.",
            "I hear that.",
            "Same, honestly.",
        };

        /// <summary>
        /// Two replies to a player declining a joke.
        /// </summary>
        public static readonly string[] JokeDecline = new[]
        {
            "Your loss.",
            "Fine, I'll save it for someone fun.",
        };

        /// <summary>
        /// Two replies to a player who shares the speaker's hobby.
        /// </summary>
        public static readonly string[] HobbyYes = new[]
        {
            "Finally, someone who gets it!",
            "We should go sometime.",
        };

        /// <summary>
        /// Two replies to a player who does not share it. The second uses {hobby}.
        /// </summary>
        public static readonly string[] HobbyNo = new[]
        {
            "Your loss.",
            "More {hobby} for me, then.",
        };

        /// <summary>
        /// Three upbeat replies to a player's good mood.
        /// </summary>
        public static readonly string[] FeelGood = new[]
        {
            "Good for you!",
            "Love that energy.",
            "Hey, nice. Someone's having a good day.",
        };

        /// <summary>
        /// Three replies to a tired player.
        /// </summary>
        public static readonly string[] FeelTired = new[]
        {
            "Get some sleep, you look rough.",
            "Same here, honestly.",
            "Coffee. Lots of coffee.",
        };

        /// <summary>
        /// Two replies to a hungry player. The first suggests the speaker's {food}.
        /// </summary>
        public static readonly string[] FeelHungry = new[]
        {
            "There's food all over town. Try {food}.",
            "Now I'm hungry too. Thanks.",
        };

        /// <summary>
        /// Three comforting replies to a sad player.
        /// </summary>
        public static readonly string[] FeelSad = new[]
        {
            "Hey, it gets better. Usually.",
            "Sorry to hear that. Want to talk about it?",
            "That's rough. Hang in there.",
        };

        /// <summary>
        /// Two replies to a bored player. The second suggests the speaker's {hobby}.
        /// </summary>
        public static readonly string[] FeelBored = new[]
        {
            "Bored? In Hyland Point? Fair enough.",
            "Try {hobby}. Works for me.",
        };

        /// <summary>
        /// Two replies to an angry player.
        /// </summary>
        public static readonly string[] FeelAngry = new[]
        {
            "Whoa, take a breath.",
            "Don't take it out on me.",
        };

        /// <summary>
        /// Two replies to a player who says they are high.
        /// </summary>
        public static readonly string[] FeelHigh = new[]
        {
            "Yeah, I can tell.",
            "Your eyes say the same thing.",
        };

        /// <summary>
        /// Two replies to a broke player.
        /// </summary>
        public static readonly string[] FeelBroke = new[]
        {
            "Join the club.",
            "Aren't we all.",
        };

        /// <summary>
        /// Two replies to a sick player.
        /// </summary>
        public static readonly string[] FeelSick = new[]
        {
            "Then stay over there!",
            "Get some rest. And don't breathe on me.",
        };

        /// <summary>
        /// Two replies to a frightened player.
        /// </summary>
        public static readonly string[] FeelScaredYou = new[]
        {
            "Of what? Should I be scared too?",
            "What's got you spooked?",
        };

        /// <summary>
        /// Two replies to a lonely player.
        /// </summary>
        public static readonly string[] FeelLonely = new[]
        {
            "Well, you've got me. For a minute.",
            "Hey, I'm right here.",
        };

        /// <summary>
        /// Three fallback replies for any other feeling. With the word "restless", the first reads
        /// "Restless, huh?" and the second "Feeling restless?".
        /// </summary>
        public static readonly string[] FeelOther = new[]
        {
            "{X}, huh?",
            "Feeling {x}? Fair enough.",
            "{X}. Okay. I've been there.",
        };

        /// <summary>
        /// Three replies for sharing a liking. Each uses {X} or {x} for the player's word.
        /// </summary>
        public static readonly string[] LikeSame = new[]
        {
            "Me too! {X} is great.",
            "Oh, same here. {X} is the best.",
            "A fellow fan of {x}! Respect.",
        };

        /// <summary>
        /// Three replies for not sharing a liking, each using the word token.
        /// </summary>
        public static readonly string[] LikeDiff = new[]
        {
            "Really? {X}? To each their own.",
            "{X}? Can't say I agree.",
            "Huh. I never got the appeal of {x}.",
        };

        /// <summary>
        /// Two neutral replies to something the player likes.
        /// </summary>
        public static readonly string[] LikeMeh = new[]
        {
            "{X}, huh? Good for you.",
            "Nice. I don't know much about {x}.",
        };

        /// <summary>
        /// Two replies agreeing with a dislike. Only the second uses {X}.
        /// </summary>
        public static readonly string[] HateSame = new[]
        {
            "Same, honestly.",
            "Right? {X} is the worst.",
        };

        /// <summary>
        /// Two replies disagreeing with a dislike, each using the word token.
        /// </summary>
        public static readonly string[] HateDiff = new[]
        {
            "Hey! I like {x}!",
            "Wow. {X} never did anything to you.",
        };

        /// <summary>
        /// Four replies to something the player has. Only the first two use the word token.
        /// </summary>
        public static readonly string[] Have = new[]
        {
            "{X}? Nice.",
            "What are you going to do with {x}?",
            "Lucky you.",
            "Good for you. I've got nothing. As usual.",
        };

        /// <summary>
        /// Three replies to something the player wants. The first has no token.
        /// </summary>
        public static readonly string[] Want = new[]
        {
            "Don't we all.",
            "Good luck finding {x} around here.",
            "{X}? Join the line.",
        };

        /// <summary>
        /// Three replies to a player's plan. Only the second uses {x}, so the word must fit after
        /// "Going to".
        /// </summary>
        public static readonly string[] Plan = new[]
        {
            "Bold. Let me know how it goes.",
            "Going to {x}? Sounds like a plan.",
            "Huh. Well, good luck with that.",
        };

        /// <summary>
        /// Three replies to the player's job, each using the word token.
        /// </summary>
        public static readonly string[] PlayerJob = new[]
        {
            "{X}? Huh. How's that going?",
            "No kidding, {x}? I'd never have guessed.",
            "{X}, huh? Bet you've got stories.",
        };

        /// <summary>
        /// Two replies to where the player lives. Only the second uses {X}.
        /// </summary>
        public static readonly string[] PlayerHome = new[]
        {
            "Oh yeah? I know the area.",
            "{X}? Nice. Quieter than here, I bet.",
        };

        /// <summary>
        /// Four plain yes answers.
        /// </summary>
        public static readonly string[] AnswerYes = new[]
        {
            "Yeah, I think so.",
            "Yep.",
            "Sure, why not.",
            "Definitely.",
        };

        /// <summary>
        /// Four plain no answers.
        /// </summary>
        public static readonly string[] AnswerNo = new[]
        {
            "Nah, not really.",
            "Nope.",
            "I don't think so.",
            "No way.",
        };

        /// <summary>
        /// Four noncommittal answers.
        /// </summary>
        public static readonly string[] AnswerMaybe = new[]
        {
            "Maybe. Why do you ask?",
            "Depends on the day.",
            "Hard to say.",
            "Good question.",
        };

        /// <summary>
        /// Five answers that dodge an open question.
        /// </summary>
        public static readonly string[] AnswerWh = new[]
        {
            "Good question. No idea.",
            "Why would I know that?",
            "Ask me something easier.",
            "I've wondered that myself.",
            "Beats me.",
        };

        /// <summary>
        /// Seven generic acknowledgements with no tokens.
        /// </summary>
        public static readonly string[] Ack = new[]
        {
            "Huh. Didn't know that.",
            "If you say so.",
            "Interesting.",
            "Right...",
            "Okay.",
            "Fair enough.",
            "I hear you.",
        };

        /// <summary>
        /// Four acknowledgements that echo {topic}, two of them in capital form at the start.
        /// </summary>
        public static readonly string[] AckTopic = new[]
        {
            "{Topic}, huh?",
            "Funny you mention {topic}.",
            "{Topic}? Hm.",
            "Ah, {topic}.",
        };

        /// <summary>
        /// Four replies to an unrecognized word.
        /// </summary>
        public static readonly string[] Unknown = new[]
        {
            "...What?",
            "Huh?",
            "Come again?",
            "Is that a word?",
        };

        /// <summary>
        /// Six small-talk lines, each built on a profile token: {hobby}, {Food}, {dream}, {peeve},
        /// {family}, and {home} with {years}.
        /// </summary>
        public static readonly string[] Small = new[]
        {
            "I've been getting into {hobby} lately.",
            "You know what I could go for right now? {Food}.",
            "Someday I'm going to {dream}.",
            "You know what really gets me? {peeve}.",
            "My {family} keeps calling. Never good news.",
            "I've lived in {home} for {years} years. Still not used to it.",
        };

        /// <summary>
        /// Two small-talk lines that need the speaker's {pet} or {petname}.
        /// </summary>
        public static readonly string[] SmallPet = new[]
        {
            "My {pet}, {petname}, would like you.",
            "I should get home soon. {petname} gets lonely.",
        };

        /// <summary>
        /// Three small-talk lines in an officer's voice.
        /// </summary>
        public static readonly string[] SmallCop = new[]
        {
            "Quiet shift so far.",
            "If you see anything suspicious, let me know.",
            "The coffee at the station is terrible.",
        };

        /// <summary>
        /// Three small-talk lines. The second uses {n} and the third {cash}.
        /// </summary>
        public static readonly string[] SmallDealer = new[]
        {
            "Business is good, boss.",
            "{n} customers on my list right now.",
            "I've got {cash} on me for you.",
        };

        /// <summary>
        /// Two small-talk lines hinting the speaker wants more product.
        /// </summary>
        public static readonly string[] SmallCraving = new[]
        {
            "You wouldn't happen to be holding, would you?",
            "I keep thinking about that stuff you had.",
        };

        /// <summary>
        /// Two small-talk lines about pay and workload.
        /// </summary>
        public static readonly string[] SmallWorker = new[]
        {
            "When's payday again?",
            "This place keeps me busy, I'll say that.",
        };

        /// <summary>
        /// Two small-talk lines about fighting and training.
        /// </summary>
        public static readonly string[] SmallFighter = new[]
        {
            "I've got a fight coming up. You should come watch.",
            "Roadwork at five every morning. Don't try it.",
        };

        /// <summary>
        /// Five questions the speaker puts to the player. The fourth uses {hobby}.
        /// </summary>
        public static readonly string[] AskBack = new[]
        {
            "So what do you do, anyway?",
            "You from around here?",
            "Want to hear a joke?",
            "Do you like {hobby}?",
            "What's your name, anyway?",
        };

        /// <summary>
        /// Three lines recalling something the player raised earlier, each using {x}.
        /// </summary>
        public static readonly string[] Callback = new[]
        {
            "Still into {x}?",
            "How's the {x} thing going?",
            "Did you ever get {x}?",
        };

        /// <summary>
        /// Four replies to a repeated message.
        /// </summary>
        public static readonly string[] Repeat = new[]
        {
            "You just said that.",
            "Yeah, I heard you the first time.",
            "Are you stuck on repeat?",
            "Again?",
        };

        /// <summary>
        /// Two replies asking the player to slow down.
        /// </summary>
        public static readonly string[] Spam = new[]
        {
            "Slow down. One thing at a time.",
            "Whoa, let me get a word in.",
        };

        /// <summary>
        /// Four refusals to engage. The first is only an ellipsis.
        /// </summary>
        public static readonly string[] Ignore = new[]
        {
            "...",
            "I'm not talking to you.",
            "Go away.",
            "Not listening.",
        };

        /// <summary>
        /// Four requests to repeat.
        /// </summary>
        public static readonly string[] DidntCatch = new[]
        {
            "Sorry, what?",
            "Huh? Speak up.",
            "Come again?",
            "What was that?",
        };

        /// <summary>
        /// Two short holding replies.
        /// </summary>
        public static readonly string[] Busy = new[]
        {
            "Hold on, I'm thinking.",
            "One second.",
        };

        /// <summary>
        /// Two lines that close the conversation.
        /// </summary>
        public static readonly string[] ByeOut = new[]
        {
            "Anyway. See you.",
            "Alright, I've got to go.",
        };

        /// <summary>
        /// Four business reports, all using {n}. With n = 12 the first reads "Steady, boss. 12
        /// customers on my list right now."
        /// </summary>
        public static readonly string[] DealerBusiness = new[]
        {
            "Steady, boss. {n} customers on my list right now.",
            "Can't complain. {n} regulars and counting.",
            "Good. {n} people keep coming back.",
            "Busy. {n} customers, and they all want it yesterday.",
        };

        /// <summary>
        /// Three lines for when there is no money to hand over, with no tokens.
        /// </summary>
        public static readonly string[] DealerNoCash = new[]
        {
            "Nothing on me yet, boss. Slow day.",
            "Empty pockets right now. Give it time.",
            "Not much yet. The day's young.",
        };

        /// <summary>
        /// Three reassurances about staying careful.
        /// </summary>
        public static readonly string[] DealerCareful = new[]
        {
            "Always careful, boss. Always.",
            "Nobody's catching me. I keep it quiet.",
            "I watch my back. Don't worry about me.",
        };

        /// <summary>
        /// Four replies to being told to get back to work.
        /// </summary>
        public static readonly string[] WorkerBackToWork = new[]
        {
            "On it, boss.",
            "Going, going.",
            "I was just taking a breather, I swear.",
            "Right away, boss.",
        };

        /// <summary>
        /// Three dismayed replies to being fired.
        /// </summary>
        public static readonly string[] WorkerFired = new[]
        {
            "Wait, what? Boss, come on, I've been working hard!",
            "Fired? Please tell me you're kidding.",
            "You can't be serious. Who's going to do my job?",
        };

        /// <summary>
        /// Three replies saying today's pay has not arrived.
        /// </summary>
        public static readonly string[] WorkerPaidNo = new[]
        {
            "Not yet today, boss. Just saying.",
            "Not today, no. Payday is payday, boss.",
            "Now that you mention it, no.",
        };

        /// <summary>
        /// Three replies confirming pay was received.
        /// </summary>
        public static readonly string[] WorkerPaidYes = new[]
        {
            "Yeah, we're square, boss.",
            "All paid up. Thanks, boss.",
            "You did. No complaints here.",
        };

        /// <summary>
        /// Three replies confirming a need for product, each steering the deal to the phone.
        /// </summary>
        public static readonly string[] CustomerNeed = new[]
        {
            "Honestly? Always. Message me and we'll sort it out.",
            "You read my mind. Not out here though, hit my phone.",
            "Always. Text me, I'll tell you what I want.",
        };

        /// <summary>
        /// Three replies that put off buying for now.
        /// </summary>
        public static readonly string[] CustomerNoNeed = new[]
        {
            "I'm good for now. Maybe later in the week.",
            "Not right now. I'll message you.",
            "I'm alright. Ask me again in a few days.",
        };

        /// <summary>
        /// Three favourable reviews of product quality.
        /// </summary>
        public static readonly string[] CustomerQualityGood = new[]
        {
            "Good. Real good. Same again next time.",
            "Honestly? Best I've had in a while.",
            "No complaints. Keep it coming.",
        };

        /// <summary>
        /// Three lukewarm reviews of product quality.
        /// </summary>
        public static readonly string[] CustomerQualityMeh = new[]
        {
            "Not bad. I've had worse.",
            "It did the job.",
            "It was alright. Could be better.",
        };

        /// <summary>
        /// Six lines of fight talk with no tokens; the names in them are fixed text.
        /// </summary>
        public static readonly string[] FighterTalk = new[]
        {
            "Cruz holds the belt, for now. Everybody's chasing him.",
            "Come by the Iron Bell and see for yourself.",
            "The rankings are on the board at the Iron Bell. Go look.",
            "Every fight's a war. You just try to be the one standing at the end.",
            "Mori's fast. Too fast. But speed isn't everything.",
            "Training's the easy part. Getting hit is the hard part.",
        };

        /// <summary>
        /// Three replies to being wished luck, in a fighter's voice.
        /// </summary>
        public static readonly string[] FighterLuck = new[]
        {
            "Luck's for people who don't train.",
            "Thanks. I'll need it.",
            "Appreciate it. Come watch.",
        };

        /// <summary>
        /// Three general replies to being wished luck.
        /// </summary>
        public static readonly string[] GoodLuck = new[]
        {
            "Thanks. I'll need it.",
            "Appreciate it.",
            "Luck? With my week? Thanks though.",
        };

        /// <summary>
        /// Four hostile lines about territory.
        /// </summary>
        public static readonly string[] RivalTalk = new[]
        {
            "This block's ours. Walk away while you can.",
            "Your turf? Cute. Say that again with your crew behind you.",
            "Keep talking. See what happens.",
            "You don't run anything around here.",
        };

        /// <summary>
        /// Four replies to being told to leave.
        /// </summary>
        public static readonly string[] Dismissed = new[]
        {
            "Fine. I'm going.",
            "Wow. Okay.",
            "Rude. Whatever.",
            "Alright, alright. I'm gone.",
        };

        /// <summary>
        /// Two compliant replies to "boss".
        /// </summary>
        public static readonly string[] DismissedBoss = new[]
        {
            "Sure thing, boss.",
            "Got it. I'll be around.",
        };

        /// <summary>
        /// Two defiant replies to being told to leave.
        /// </summary>
        public static readonly string[] DismissedRival = new[]
        {
            "You don't tell me where to go.",
            "I'll leave when I feel like it.",
        };

        /// <summary>
        /// Two replies in which an officer refuses to leave.
        /// </summary>
        public static readonly string[] DismissedCop = new[]
        {
            "Watch your tone.",
            "I'll go where I want. I'm the police.",
        };

        /// <summary>
        /// Four wry replies to the player saying they were kidding.
        /// </summary>
        public static readonly string[] Kidding = new[]
        {
            "Ha. You got me.",
            "Uh huh. Sure you were.",
            "Funny guy.",
            "Real funny.",
        };

        /// <summary>
        /// Three relieved replies to the player saying they were kidding.
        /// </summary>
        public static readonly string[] KiddingRelief = new[]
        {
            "Don't scare me like that.",
            "Not funny. My heart can't take it.",
            "Oh, thank god. Don't do that to me.",
        };
    }
}
