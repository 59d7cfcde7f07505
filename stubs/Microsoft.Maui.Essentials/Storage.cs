// Stand-in for MAUI Essentials' FileSystem and Preferences: an app-data folder chosen by RENMENEX_APPDATA_DIR and a JSON preferences file in it.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    const string AppDataDirectoryVariable = "RENMENEX_APPDATA_DIR";

    public static string AppDataDirectory
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable(AppDataDirectoryVariable);
            if (string.IsNullOrWhiteSpace(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RenmeNex");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

public interface IPreferences
{
    T Get<T>(string key, T defaultValue);
    void Set<T>(string key, T value);
}

public static class Preferences
{
    public static IPreferences Default { get; } = new FilePreferences();

    sealed class FilePreferences : IPreferences
    {
        static readonly object Gate = new();
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static Dictionary<string, JsonElement> Load(string path) =>
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new() : new();

        /// <summary>
        /// This stub stores and reads any JSON-serializable T. MAUI's Preferences accepts only a
        /// fixed set of simple types and throws NotSupportedException for any other.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                if (!Load(FilePath).TryGetValue(key, out var v) || v.ValueKind == JsonValueKind.Null) return defaultValue;
                try { return v.Deserialize<T>(); } catch (JsonException) { return defaultValue; }
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (Gate)
            {
                var path = FilePath;
                var all = Load(path);
                all[key] = JsonSerializer.SerializeToElement(value);
                File.WriteAllText(path, JsonSerializer.Serialize(all));
            }
        }
    }
}
