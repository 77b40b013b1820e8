// Stand-in for MelonLoader 0.7, the loader that starts the mod: the mod base class and its
// attribute, the logger, and the preferences file. Only what the mod calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using MelonLoader.Utils;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        { SystemType = type; Name = name; }
        public Type SystemType { get; }
        public string Name { get; }
    }

    // The loader creates the mod, gives it its logger and calls these.
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnDeinitializeMelon() { }
    }

    public static class MelonLogger
    {
        // Prints to standard output under the mod's name.
        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string s) => Console.WriteLine($"[{_name}] {s}");
            public void Warning(string s) => Console.WriteLine($"[{_name}] [Warning] {s}");
            public void Error(string s) => Console.WriteLine($"[{_name}] [Error] {s}");
        }
    }

    // Kept as the loader keeps them: <UserData>/MelonPreferences.cfg, TOML, one table a category.
    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();
        internal static string FilePath => Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");

        public static MelonPreferences_Category GetCategory(string id) => Categories.Find(c => c.Identifier == id);

        public static MelonPreferences_Category CreateCategory(string id, string displayName)
        {
            var c = GetCategory(id);
            if (c == null) Categories.Add(c = new MelonPreferences_Category(id, displayName));
            return c;
        }

        // What the loader does when the game quits.
        public static void Save() { foreach (var c in Categories) c.SaveToFile(false); }

        internal static TomlDocument Read() =>
            File.Exists(FilePath) ? new TomlParser().Parse(File.ReadAllText(FilePath)) : TomlDocument.CreateEmpty();
    }

    public sealed class MelonPreferences_Category
    {
        private readonly List<MelonPreferences_Entry> _entries = new();
        // The file's table for this category, read once when the category is made.
        private readonly TomlTable _saved;
        internal MelonPreferences_Category(string id, string displayName)
        {
            Identifier = id;
            var doc = MelonPreferences.Read();
            if (doc.ContainsKey(id)) _saved = doc.GetSubTable(id);
        }
        public string Identifier { get; }

        // An entry already in the file takes the file's value.
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null,
            string description = null, bool is_hidden = false)
        {
            var e = (MelonPreferences_Entry<T>)_entries.Find(x => x.Identifier == identifier);
            if (e != null) return e;
            e = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
            if (_saved != null && _saved.TryGetValue(identifier, out TomlValue v))
                try { e.Value = TomletMain.To<T>(v); } catch { }
            _entries.Add(e);
            return e;
        }

        public void SaveToFile(bool printmsg = true)
        {
            var doc = MelonPreferences.Read();
            var t = doc.ContainsKey(Identifier) ? doc.GetSubTable(Identifier) : new TomlTable();
            t.ForceNoInline = true;
            foreach (var e in _entries) t.PutValue(e.Identifier, e.Toml(), true);
            doc.PutValue(Identifier, t, true);
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllText(MelonPreferences.FilePath, doc.SerializedValue);
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        internal abstract TomlValue Toml();
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        internal override TomlValue Toml() => TomletMain.ValueFrom(Value);
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        // The game's UserData folder; the host may point it elsewhere.
        public static string UserDataDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
