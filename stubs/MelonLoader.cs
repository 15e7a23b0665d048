// Stand-in for MelonLoader: loads a mod's assembly as MelonLoader does (finds the mod by its MelonInfo, creates it,
// applies its Harmony patches with the real Lib.Harmony, calls its lifecycle methods), and keeps preferences as
// TOML files with the real Tomlet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public class MelonInfoAttribute : Attribute
{
    /// <summary>
    /// The stub drops version and author here, while MelonLoader's MelonInfoAttribute keeps them as
    /// Version and Author properties.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author) => (SystemType, Name) = (type, name);

    public Type SystemType { get; }
    public string Name { get; }
}

public abstract class MelonMod
{
    public MelonLogger.Instance LoggerInstance { get; internal set; }

    public virtual void OnInitializeMelon() { }

    [Obsolete]
    public virtual void OnApplicationStart() { }

    public virtual void OnApplicationQuit() { }
}

public static class MelonHandler
{
    public static MelonMod LoadMod(string assemblyPath)
    {
        Directory.CreateDirectory(MelonUtils.UserDataDirectory);
        var assembly = Assembly.LoadFrom(assemblyPath);
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        new HarmonyLib.Harmony(info.Name).PatchAll(assembly);
        mod.OnInitializeMelon();
        mod.OnApplicationStart();
        return mod;
    }
}

public static class MelonLogger
{
    public class Instance
    {
        private readonly string _name;

        public Instance(string name) => _name = name;

        public void Msg(string txt) => Console.WriteLine($"[{_name}] {txt}");
        public void Error(string txt) => Console.WriteLine($"[{_name}] [ERROR] {txt}");
    }
}

public static class MelonUtils
{
    // The game's folder plus UserData; the host may point it elsewhere before it loads a mod.
    public static string UserDataDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
}

public static class MelonPreferences
{
    public static MelonPreferences_Category CreateCategory(string identifier) => new(identifier);
}

public class MelonPreferences_Category
{
    private readonly List<MelonPreferences_Entry> _entries = new();
    private readonly string _identifier;
    private string _filePath;

    internal MelonPreferences_Category(string identifier) => _identifier = identifier;

    public void SetFilePath(string filePath) => _filePath = filePath;

    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue)
    {
        var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = defaultValue };
        _entries.Add(entry);
        return entry;
    }

    // Entries missing from the file keep their values.
    public void LoadFromFile()
    {
        var document = TomlParser.ParseFile(_filePath);
        if (!document.ContainsKey(_identifier)) return;
        var table = document.GetSubTable(_identifier);
        foreach (var entry in _entries)
            if (table.ContainsKey(entry.Identifier))
                entry.Load(table.GetValue(entry.Identifier));
    }

    public void SaveToFile()
    {
        var table = new TomlTable();
        foreach (var entry in _entries)
            table.PutValue(entry.Identifier, entry.Save());
        var document = TomlDocument.CreateEmpty();
        document.PutValue(_identifier, table);
        // The file gets only this category, replacing all it held, while MelonLoader keeps the
        // other categories that share the file.
        File.WriteAllText(_filePath, document.SerializedValue);
    }
}

public abstract class MelonPreferences_Entry
{
    public string Identifier { get; internal set; }
    internal abstract TomlValue Save();
    internal abstract void Load(TomlValue value);
}

public class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    public T Value { get; set; }
    internal override TomlValue Save() => TomletMain.ValueFrom(Value);
    internal override void Load(TomlValue value) => Value = TomletMain.To<T>(value);
}
