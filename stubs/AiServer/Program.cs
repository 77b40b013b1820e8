// Stands in for a local AI chat server, such as Ollama or an OpenAI-compatible server, so the
// mod's AI replies (Ai.cs, with the prompt from Prompt.cs) can be run on this machine.
// It speaks Ollama's native POST /api/chat and the chat-completions POST .../chat/completions.
// There is no model behind it: each answer is built from the request itself, from the speaker
// the system message names ("You are <Full name>, ...") and from the player's last line.
using System.Net;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 11434;
HttpListener listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
// Ai.cs falls back to http://localhost:11434 when AIUrl is empty, and the Host header then says
// "localhost", which the 127.0.0.1 prefix alone would not accept.
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"AI stand-in listening on http://127.0.0.1:{port}/");

while (true)
{
    HttpListenerContext ctx = listener.GetContext();
    string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
    int code; object reply;
    try { (code, reply) = Handle(ctx.Request, path); }
    catch (Exception e) { (code, reply) = (500, new { error = e.Message }); }
    Console.WriteLine($"{ctx.Request.HttpMethod} {path} -> {code}");
    // Relaxed escaping keeps apostrophes readable in the output instead of \u0027.
    byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(reply,
        new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    try
    {
        ctx.Response.StatusCode = code;
        ctx.Response.ContentType = "application/json";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }
    catch (Exception e) { Console.WriteLine("  the client went away: " + e.Message); }
}

static (int, object) Handle(HttpListenerRequest req, string path)
{
    bool ollama = path.Equals("/api/chat", StringComparison.OrdinalIgnoreCase);
    bool openAi = path.EndsWith("/chat/completions", StringComparison.OrdinalIgnoreCase);
    if (req.HttpMethod != "POST" || !(ollama || openAi))
        return (404, new { error = $"no such endpoint: {req.HttpMethod} {path}" });

    string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
    string system = "", said = "", model = "stand-in";
    try
    {
        using JsonDocument doc = JsonDocument.Parse(body);
        JsonElement root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("messages", out JsonElement msgs)
            || msgs.ValueKind != JsonValueKind.Array)
            return (400, new { error = "the request has no messages array" });
        if (root.TryGetProperty("model", out JsonElement m) && m.ValueKind == JsonValueKind.String) model = m.GetString();
        foreach (JsonElement msg in msgs.EnumerateArray())
        {
            string role = msg.TryGetProperty("role", out JsonElement r) ? r.ToString() : "";
            string text = msg.TryGetProperty("content", out JsonElement c) && c.ValueKind == JsonValueKind.String ? c.GetString() : "";
            if (role == "system") system = text;
            else if (role == "user") said = text;     // the last user turn wins
        }
    }
    catch (JsonException) { return (400, new { error = "the request body is not JSON" }); }

    string answer = Answer(FirstName(system), said);
    var message = new { role = "assistant", content = answer };
    if (ollama) return (200, new { model, message, done = true });
    return (200, new { choices = new[] { new { index = 0, message, finish_reason = "stop" } }, model });
}

// Prompt.Persona opens with "You are <Full name>, ..."; the first word of the name is enough.
static string FirstName(string system)
{
    const string lead = "You are ";
    int i = system.IndexOf(lead, StringComparison.Ordinal);
    if (i < 0) return "";
    string rest = system.Substring(i + lead.Length);
    int end = rest.IndexOfAny(new[] { ' ', ',', '.' });
    string name = end < 0 ? rest : rest.Substring(0, end);
    // "You are a woman" and the like are not names.
    return name.Length > 0 && char.IsUpper(name[0]) ? name : "";
}

// One or two short plain sentences: part of what the player said, answered as a question or a
// remark. Only letters, digits, spaces and apostrophes are echoed, so no markup gets through.
static string Answer(string name, string said)
{
    string clause = said.Split(',', ';').Select(s => s.Trim()).LastOrDefault(s => s.Any(char.IsLetter)) ?? "";
    string piece = string.Join(" ", new string(clause.Select(ch => char.IsLetterOrDigit(ch) || ch == '\'' ? ch : ' ').ToArray())
                                   .Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(6));
    string me = name.Length > 0 ? name : "me";
    if (piece.Length == 0)
        return $"Hey there, it's {me}. What's on your mind?";
    piece = char.ToUpperInvariant(piece[0]) + piece.Substring(1);
    bool question = said.TrimEnd().EndsWith('?')
        || new[] { "who", "what", "when", "where", "why", "how", "do", "are", "is", "can" }
               .Any(w => piece.StartsWith(w + " ", StringComparison.OrdinalIgnoreCase) || piece.StartsWith(w + "'", StringComparison.OrdinalIgnoreCase));
    return question
        ? $"{piece}? Honestly, ask {me} again tomorrow and you'll get a better answer."
        : $"{piece}, huh? Good to know, {me} will keep that in mind.";
}
