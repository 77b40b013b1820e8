using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace StreetTalkMod
{
    // Talks to one AI. Three provider shapes:
    //   Claude   - Anthropic's own API, one POST to /v1/messages
    //   OpenAI   - the chat-completions API, which LM Studio, Ollama's /v1 and many
    //              hosted services also speak, differing only in URL.
    //   Ollama   - its native /api/chat, for anyone who points the url at Ollama itself.
    // The Custom mode takes a url and an optional key and then assumes the OpenAI shape.
    internal static class Ai
    {
        /// <summary>
        /// Custom has no endpoint of its own; it sends the chat-completions shape to whatever AIUrl
        /// names.
        /// </summary>
        public enum Provider { Off, Claude, OpenAI, Ollama, Custom }

        // The answers are read by the main thread because the dialogue code is, and
        // because the conversation can close while the answer is still on its way.
        public static readonly ConcurrentQueue<AiAnswer> Answers = new ConcurrentQueue<AiAnswer>();

        // Four at a time and no more.
        private static int running;
        /// <summary>
        /// One client is shared by all requests and built on first use. The gate lock covers both
        /// building and disposing it.
        /// </summary>
        private static HttpClient http;
        private static readonly object gate = new object();

        /// <summary>
        /// The length caps stop a stray asterisk or bracket from swallowing a whole reply. A
        /// direction may run to 80 characters between asterisks or 60 inside brackets, and may not
        /// cross a line break.
        /// </summary>
        private static readonly Regex Stars = new Regex(@"\*[^*\n]{0,80}\*");
        private static readonly Regex Brackets = new Regex(@"\[[^\]\n]{0,60}\]");
        private static readonly Regex StageParens = new Regex(@"\((?:[a-z][^()\n]{0,40})\)");
        private static readonly Regex Spaces = new Regex(@"\s+");
        private static readonly Regex SpaceBefore = new Regex(@"\s+([,.!?;:])");
        // A model that thinks out loud sends "<think>...</think>" ahead of the answer.
        // Without this pass the player reads the model's reasoning and then its answer.
        private static readonly Regex Think = new Regex(@"<think>.*?</think>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Accepts a handful of spellings for each provider, in any letter case.
        public static Provider Parse(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            if (s.Length == 0 || s == "off" || s == "none" || s == "false" || s == "no")
                return Provider.Off;
            if (s.Contains("claude") || s.Contains("anthropic")) return Provider.Claude;
            // Order matters here. A name holding both "claude" and "gpt" counts as Claude, and
            // "gpt" alone matches any GPT model name.
            if (s.Contains("openai") || s.Contains("chatgpt") || s.Contains("gpt")) return Provider.OpenAI;
            // "local" must match exactly, so a longer name such as "local server" is not taken as
            // Ollama.
            if (s.Contains("ollama") || s == "local") return Provider.Ollama;
            if (s.Contains("custom") || s.Contains("lm studio") || s.Contains("lmstudio") || s.Contains("compatible"))
                return Provider.Custom;
            // An unrecognised name turns replies off rather than guessing a provider.
            return Provider.Off;
        }

        /// <summary>
        /// The mode is parsed anew on every read, so a settings change applies to the next
        /// question.
        /// </summary>
        public static Provider Mode { get { return Parse(Settings.AiMode); } }

        // A hosted provider is not usable without its key, and Custom not without its url.
        public static bool Configured
        {
            get
            {
                switch (Mode)
                {
                    case Provider.Claude:
                    // A key shorter than 20 characters counts as unset, and the built-in generator
                    // answers instead.
                    case Provider.OpenAI: return Settings.AiKey.Length >= 20;
                    // Ollama needs neither a key nor a url, because an empty url falls back to
                    // localhost:11434.
                    case Provider.Ollama: return true;
                    case Provider.Custom: return Settings.AiUrl.Length > 7;
                    default: return false;
                }
            }
        }

        public static string DefaultModel(Provider p)
        {
            switch (p)
            {
                case Provider.Claude: return "claude-haiku-4-5";
                case Provider.OpenAI: return "gpt-4o-mini";
                case Provider.Ollama: return "llama3.2";
                default: return "local-model";
            }
        }

        // A one-line status of the current AI setting.
        public static string Describe()
        {
            Provider m = Mode;
            if (m == Provider.Off) return "off";
            string model = Settings.AiModel.Length > 0 ? Settings.AiModel : DefaultModel(m);
            if (!Configured)
                return m + (m == Provider.Custom ? " (no AIUrl set, using the built-in generator)"
                                                 : " (no API key set, using the built-in generator)");
            return m + ", " + model;
        }

        public static void Ask(AiAsk a)
        {
            // The settings are copied into the ask on the calling thread. A change made while the
            // request is in flight does not reach it.
            a.Mode = Mode.ToString(); a.Key = Settings.AiKey; a.Model = Settings.AiModel;
            a.Url = Settings.AiUrl; a.Timeout = Settings.AiTimeout;
            // Incrementing first and undoing on overflow makes the check and the count one atomic
            // step. A fifth caller gets an error answer at once instead of waiting.
            if (Interlocked.Increment(ref running) > 4)
            {
                Interlocked.Decrement(ref running);
                Answers.Enqueue(new AiAnswer { Ticket = a.Ticket, Error = "too many questions at once" });
                return;
            }
            Task.Run(async () =>
            {
                try { await Run(a).ConfigureAwait(false); } finally { Interlocked.Decrement(ref running); }
            });
        }

        public static void Shutdown()
        {
            // After this, the next Http() call builds a fresh client.
            lock (gate) { try { if (http != null) http.Dispose(); } catch { } http = null; }
        }

        private static HttpClient Http()
        {
            lock (gate)
            {
                if (http == null)
                {
                    // The timeout is per request, through the cancellation token. A local
                    // model loading its weights can take longer than any fixed number.
                    http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
                    http.DefaultRequestHeaders.UserAgent.ParseAdd("StreetTalk/1.0");
                }
                return http;
            }
        }

        private static async Task Run(AiAsk a)
        {
            Stopwatch sw = Stopwatch.StartNew();
            AiAnswer ans = new AiAnswer { Ticket = a.Ticket };
            try
            {
                Provider p = Parse(a.Mode);
                using (CancellationTokenSource cts = new CancellationTokenSource(
                           TimeSpan.FromSeconds(Math.Max(3, a.Timeout))))
                {
                    string raw;
                    switch (p)
                    {
                        case Provider.Claude: raw = await Claude(a, cts.Token).ConfigureAwait(false); break;
                        // One implementation for "a key and some turns", so a new
                        // OpenAI-shaped service needs nothing here but a url.
                        case Provider.OpenAI:
                            raw = await OpenAi(a, "https://api.openai.com/v1/chat/completions",
                                               a.Key,
                                               a.Model.Length > 0 ? a.Model : DefaultModel(p), cts.Token)
                                  .ConfigureAwait(false);
                            break;
                        case Provider.Ollama: raw = await Ollama(a, cts.Token).ConfigureAwait(false); break;
                        case Provider.Custom:
                            raw = await OpenAi(a, ChatUrl(a.Url), a.Key,
                                               a.Model.Length > 0 ? a.Model : DefaultModel(p), cts.Token)
                                  .ConfigureAwait(false);
                            break;
                        default: throw new InvalidOperationException("AI replies are off");
                    }
                    // Clean returns null when nothing is left, and the next line reports that as
                    // an error.
                    ans.Text = Clean(raw, a.Name, a.Full);
                    if (string.IsNullOrWhiteSpace(ans.Text)) ans.Error = "the AI's answer was empty";
                }
            }
            catch (OperationCanceledException) { ans.Error = $"no answer within {a.Timeout:0} seconds"; }
            catch (HttpRequestException e) { ans.Error = "couldn't reach the AI (" + Short(e.Message) + ")"; }
            catch (Exception e) { ans.Error = Short(e.Message); }
            ans.Seconds = sw.Elapsed.TotalSeconds;
            // Run catches every failure, so each ask produces exactly one answer carrying its
            // ticket.
            Answers.Enqueue(ans);
        }

        // ---- the three shapes ------------------------------------------------------

        // Anthropic's Messages API: the system text is a field of its own, and there is
        // no "system" role inside `messages` at all.
        private static async Task<string> Claude(AiAsk a, CancellationToken ct)
        {
            var msgs = new List<object>();
            foreach (var (player, text) in Merge(a.Turns))
                msgs.Add(new { role = player ? "user" : "assistant", content = text });
            var body = new { model = a.Model.Length > 0 ? a.Model : DefaultModel(Provider.Claude),
                             max_tokens = 120, temperature = 0.9, system = a.System, messages = msgs };
            using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "https://api.anthropic.com/v1/messages"))
            {
                req.Headers.Add("x-api-key", a.Key);
                // The Messages API rejects requests that lack this header.
                req.Headers.Add("anthropic-version", "2023-06-01");
                req.Content = Json(body);
                using (JsonDocument doc = await Send(req, ct).ConfigureAwait(false))
                {
                    JsonElement root = doc.RootElement;
                    if (root.TryGetProperty("content", out JsonElement content) && content.ValueKind == JsonValueKind.Array)
                    {
                        StringBuilder sb = new StringBuilder();
                        // Only blocks of type "text" are joined, and any other block type is
                        // skipped.
                        foreach (JsonElement block in content.EnumerateArray())
                            if (block.TryGetProperty("type", out JsonElement t) && t.GetString() == "text"
                                && block.TryGetProperty("text", out JsonElement v))
                                sb.Append(v.GetString());
                        return sb.ToString();      // Clean() owns trimming
                    }
                    throw new InvalidOperationException(ErrorOf(root) ?? "unexpected answer from Claude");
                }
            }
        }

        // The chat-completions shape, for anything that speaks it. The key is optional
        // because most local servers have none, and an Authorization header with an
        // empty value breaks some of them.
        private static async Task<string> OpenAi(AiAsk a, string url, string key, string model, CancellationToken ct)
        {
            var msgs = new List<object> { new { role = "system", content = a.System } };
            foreach (var (player, text) in Merge(a.Turns))
                msgs.Add(new { role = player ? "user" : "assistant", content = text });
            var body = new { model = model, messages = msgs, max_tokens = 120, temperature = 0.9 };
            using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url))
            {
                if (!string.IsNullOrEmpty(key)) req.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", key);
                req.Content = Json(body);
                using (JsonDocument doc = await Send(req, ct).ConfigureAwait(false))
                {
                    JsonElement root = doc.RootElement;
                    if (root.TryGetProperty("choices", out JsonElement choices) && choices.ValueKind == JsonValueKind.Array)
                        foreach (JsonElement c in choices.EnumerateArray())
                        {
                            if (c.TryGetProperty("message", out JsonElement m)
                                && m.TryGetProperty("content", out JsonElement cc) && cc.ValueKind == JsonValueKind.String)
                                return cc.GetString();
                            // Completions-style servers put the answer in a top-level `text`.
                            if (c.TryGetProperty("text", out JsonElement t) && t.ValueKind == JsonValueKind.String)
                                return t.GetString();
                        }
                    throw new InvalidOperationException(ErrorOf(root) ?? "unexpected answer from the AI");
                }
            }
        }

        // For anyone who points `AIUrl` at Ollama and names it "Ollama": a `/v1` url is
        // the chat-completions endpoint and works through the route above; a bare
        // address gets the native `/api/chat`, which answers in `message.content`.
        private static async Task<string> Ollama(AiAsk a, CancellationToken ct)
        {
            string url = (a.Url ?? "").Trim();
            if (url.Length == 0) url = "http://localhost:11434";
            if (url.IndexOf("/v1", StringComparison.OrdinalIgnoreCase) >= 0)
                return await OpenAi(a, ChatUrl(url), a.Key,
                                    a.Model.Length > 0 ? a.Model : DefaultModel(Provider.Ollama), ct).ConfigureAwait(false);
            if (!url.EndsWith("/api/chat", StringComparison.OrdinalIgnoreCase))
                url = url.TrimEnd('/') + "/api/chat";
            var msgs = new List<object> { new { role = "system", content = a.System } };
            foreach (var (player, text) in Merge(a.Turns))
                msgs.Add(new { role = player ? "user" : "assistant", content = text });
            // With stream = false, Ollama sends one JSON object. Left streaming, it sends one
            // object per line, which the single parse in Send cannot read.
            var body = new { model = a.Model.Length > 0 ? a.Model : DefaultModel(Provider.Ollama),
                             messages = msgs, stream = false,
                             options = new { temperature = 0.9, num_predict = 120 } };
            using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url))
            {
                req.Content = Json(body);
                using (JsonDocument doc = await Send(req, ct).ConfigureAwait(false))
                {
                    JsonElement root = doc.RootElement;
                    if (root.TryGetProperty("message", out JsonElement m)
                        && m.TryGetProperty("content", out JsonElement cc)) return cc.GetString();
                    throw new InvalidOperationException(ErrorOf(root) ?? "unexpected answer from Ollama");
                }
            }
        }

        // Accepts what people actually paste: a bare base address (LM Studio's banner is
        // `http://localhost:1234` without a suffix), one ending in /v1, or a full
        // ".../chat/completions" that must not grow a second suffix.
        public static string ChatUrl(string url)
        {
            url = (url ?? "").Trim().TrimEnd('/');
            if (url.EndsWith("/chat/completions", StringComparison.OrdinalIgnoreCase)) return url;
            if (url.EndsWith("/v1", StringComparison.OrdinalIgnoreCase)) return url + "/chat/completions";
            return url + "/v1/chat/completions";
        }

        private static StringContent Json(object body)
        {
            return new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        }

        private static async Task<JsonDocument> Send(HttpRequestMessage req, CancellationToken ct)
        {
            using (HttpResponseMessage resp = await Http().SendAsync(req, ct).ConfigureAwait(false))
            {
                string text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                JsonDocument doc;
                // An empty body parses as {}, so a bare error status reaches the status-code
                // message below instead of failing here.
                try { doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text); }
                catch { throw new InvalidOperationException($"the AI answered with HTTP {(int)resp.StatusCode} and no readable reply"); }
                if (!resp.IsSuccessStatusCode)
                {
                    string err = ErrorOf(doc.RootElement);
                    // Only the success path hands the document to a caller, who disposes it; this
                    // path must dispose it itself.
                    doc.Dispose();
                    int code = (int)resp.StatusCode;
                    string hint = code == 429 ? " (rate limit or no credit left)"
                                : code == 401 || code == 403 ? " (check your AIKey)"
                                : code == 404 ? " (check AIModel and AIUrl)" : "";
                    throw new InvalidOperationException($"HTTP {code}{hint}" + (err != null ? ": " + Short(err) : ""));
                }
                return doc;
            }
        }

        // Where a failing server keeps its reason: "error" as a string, "error.message"
        // inside an object, or a bare "message".
        private static string ErrorOf(JsonElement root)
        {
            // This never throws. GetString on a non-string "message" inside "error" is caught and
            // treated as no reason.
            try
            {
                if (root.ValueKind != JsonValueKind.Object) return null;
                if (root.TryGetProperty("error", out JsonElement e))
                {
                    if (e.ValueKind == JsonValueKind.String) return e.GetString();
                    if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("message", out JsonElement em))
                        return em.GetString();
                }
                if (root.TryGetProperty("message", out JsonElement m) && m.ValueKind == JsonValueKind.String)
                    return m.GetString();
            }
            catch { }
            return null;
        }

        // Every shape above ends on a player turn and must not hold two of the same
        // role in a row, which a conversation that filled its history does not promise.
        private static List<(bool, string)> Merge(List<(bool, string)> turns)
        {
            List<(bool, string)> o = new List<(bool, string)>();
            foreach (var (player, text) in turns)
            {
                if (string.IsNullOrWhiteSpace(text)) continue;
                // A leading line from the townsperson is dropped, so the list always opens with a
                // player turn.
                if (o.Count == 0 && !player) continue;
                // Two turns of one role in a row are joined with a space, so a player "Hi"
                // followed by a player "there" become one turn, "Hi there".
                if (o.Count > 0 && o[o.Count - 1].Item1 == player)
                    o[o.Count - 1] = (player, o[o.Count - 1].Item2 + " " + text);
                else o.Add((player, text));
            }
            // An empty or all-blank history still sends one player turn.
            if (o.Count == 0) o.Add((true, "Hey."));
            // A history ending on the townsperson gets a placeholder player turn, so the request
            // ends on the player.
            if (!o[o.Count - 1].Item1) o.Add((true, "..."));
            return o;
        }

        private static string Short(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // The result is 160 characters at most, counting the ellipsis: 157 characters plus
            // "...".
            return s.Length > 160 ? s.Substring(0, 157) + "..." : s;
        }

        // Models are asked for plain dialogue but none of them promises it. Remove asterisk
        // stage directions and stray markup, drop the player's own name if it gets echoed
        // back at them, and keep one or two sentences.
        public static string Clean(string raw, string first, string full)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // The block is replaced with a space, not removed, so the words on each side do not
            // run together.
            string t = Think.Replace(raw, " ");
            // An unclosed <think> is a thought that never finished, and nobody wants to read it.
            int open = t.IndexOf("<think>", StringComparison.OrdinalIgnoreCase);
            if (open >= 0) t = t.Substring(0, open);
            // Typographic quotes, dashes and ellipses become ASCII first. Otherwise the character
            // filter below would drop them.
            t = t.Replace('\u2018', '\'').Replace('\u2019', '\'')
                 .Replace('\u201C', '"').Replace('\u201D', '"')
                 .Replace("\u2014", ", ").Replace("\u2013", "-").Replace("\u2026", "...")
                 .Replace('\u00A0', ' ');
            // Whole directions must go before the single * # _ ~ are stripped below, or the words
            // of a direction such as *waves* would be left behind.
            t = Stars.Replace(t, " ");
            t = Brackets.Replace(t, " ");
            // Only parentheses opening with a lowercase letter count as directions, so "(sighs)"
            // goes and "(Harbor Street)" stays.
            t = StageParens.Replace(t, " ");
            // An underscore becomes a space, so words it joined stay apart.
            t = t.Replace("*", "").Replace("#", "").Replace("_", " ").Replace("~", "");
            // Strip emoji and other symbols the game's font has no glyph for.
            StringBuilder plain = new StringBuilder(t.Length);
            foreach (char ch in t)
            {
                if (char.IsSurrogate(ch)) continue;                 // half a codepoint, render nothing
                // Every other character, emoji and symbols included, is dropped, and newlines and
                // tabs become spaces.
                if (char.IsLetterOrDigit(ch) || ch == ' ' || ".,!?'\"-:;$%&()/+=@".IndexOf(ch) >= 0)
                    plain.Append(ch);
                else if (char.IsWhiteSpace(ch)) plain.Append(' ');
            }
            t = Spaces.Replace(plain.ToString(), " ").Trim();
            // This closes gaps left by the removals, so "Hello , friend" becomes "Hello, friend".
            t = SpaceBefore.Replace(t, "$1");
            while (t.Contains(",,")) t = t.Replace(",,", ",");
            // A reply that opens like a script line, "Name:", loses that prefix. The full name is
            // tried first, then the first name.
            foreach (string name in new[] { full, first })
                if (!string.IsNullOrEmpty(name) && t.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                    t = t.Substring(name.Length + 1).Trim();
            // A reply quoted as a whole is unwrapped only when its second quote is the last
            // character, so a quote inside the sentence survives.
            if (t.Length > 2 && t[0] == '"' && t.IndexOf('"', 1) == t.Length - 1) t = t.Substring(1, t.Length - 2).Trim();
            t = t.Trim(new[] { '"', ' ' });
            // At the third sentence end with text after it, the rest is cut, so "A. B. C. D."
            // becomes "A. B. C.".
            int stops = 0;
            for (int i = 0; i < t.Length; i++)
            {
                char ch = t[i];
                if (ch != '.' && ch != '!' && ch != '?') continue;
                if (i + 1 < t.Length && t[i + 1] != ' ') continue;              // 3.14, Mr.Brown
                if (i > 0 && ch == '.' && t[i - 1] == '.') continue;            // "..." is not three sentences
                if (++stops >= 3 && i + 1 < t.Length) { t = t.Substring(0, i + 1); break; }
            }
            // The bubble stretches to its text; a model with a generous limit can hand
            // back a paragraph too long to read on screen.
            if (t.Length > 260)
            {
                // The cut falls after the last sentence end within the first 260 characters. If
                // that end sits at index 40 or before, the text becomes 257 characters plus "...",
                // exactly 260.
                int cut = t.LastIndexOfAny(new[] { '.', '!', '?' }, 259);
                t = cut > 40 ? t.Substring(0, cut + 1)
                             : t.Substring(0, 257).TrimEnd() + "...";
            }
            return t.Length == 0 ? null : t;
        }
    }

    // One question for the AI. Prompt.Build fills who is asked and what was said; Ai.Ask copies
    // the settings in, so a request in flight keeps the ones it started with.
    internal sealed class AiAsk
    {
        public int Ticket;
        public string Name, Full, System;
        public readonly List<(bool player, string text)> Turns = new List<(bool player, string text)>();
        public string Mode, Key, Model, Url;
        public float Timeout;
    }

    // What came back for one ticket: the text, or why there is none.
    internal sealed class AiAnswer
    {
        public int Ticket;
        public string Text, Error;
        public double Seconds;
    }
}
