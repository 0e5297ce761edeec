using Newtonsoft.Json;
using Brarovo.Front.Api;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// Maps measure unit names to fiscal register codes. Built-in defaults load first and
/// measureUnits.json entries override them. Lookups ignore case and surrounding spaces, and unknown
/// names give 255.
/// </summary>
public static class Measure
{
    // Код по умолчанию, если единица не найдена в JSON
    private const int UnknownUnitCode = 255;

    // Ленивый кеш, чтобы загрузка JSON произошла только один раз
    private static readonly Lazy<ConcurrentDictionary<string, int>> _lazyCache =
        new Lazy<ConcurrentDictionary<string, int>>(LoadCache, true);

    /// <summary>
    /// LoadCache reads _configPath and _defaultUnits, which are declared after _lazyCache. This
    /// works only because the Lazy defers the call until first access. The thread-safe flag makes
    /// concurrent first callers share a single load.
    /// </summary>
    private static ConcurrentDictionary<string, int> Cache => _lazyCache.Value;

    // Путь берём рядом со сборкой
    private static readonly string _configPath = GetConfigPath();

    // Запасной словарь — если файл отсутствует или повреждён
    private static readonly Dictionary<string, int> _defaultUnits =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "порц", 0 },
            { "шт", 0 },
            { "л", 41 },
            { "кг", 11 }
        };

    // ================== Загрузка кеша ==================
    private static ConcurrentDictionary<string, int> LoadCache()
    {
        // With the case-insensitive comparer, JSON keys that differ only in case land on one
        // entry, and the later one wins.
        var cache = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // 1. Загружаем дефолтные значения
        foreach (var kvp in _defaultUnits)
            cache[kvp.Key] = kvp.Value;

        // 2. Загружаем из JSON (если есть) — перезаписываем дефолты
        try
        {
            if (File.Exists(_configPath))
            {
                var json = File.ReadAllText(_configPath);
                // A file holding just "null" deserializes to null and leaves only the defaults. A
                // parse error throws before any JSON entry is added.
                var units = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
                if (units != null)
                {
                    foreach (var kvp in units)
                    {
                        // Keys are trimmed to match the trimmed lookup key, and blank keys are
                        // dropped.
                        var key = kvp.Key?.Trim();
                        if (!string.IsNullOrEmpty(key))
                            cache[key] = kvp.Value;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Логируем ошибку, но не падаем — остаёмся на дефолтах
            PluginContext.Log.Warn($"Cannot load measure units from {_configPath}: {ex.Message}");
        }

        return cache;
    }

    private static string GetConfigPath()
    {
        try
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            // GetDirectoryName returns null for a root path, so the base directory is used
            // instead.
            var dir = Path.GetDirectoryName(assemblyLocation)
                      ?? AppContext.BaseDirectory;
            return Path.Combine(dir, "measureUnits.json");
        }
        catch
        {
            // A bare file name resolves against the process current directory.
            return "measureUnits.json";
        }
    }

    // ================== Публичный API ==================

    /// <summary>
    /// Получить код единицы измерения по имени.
    /// Регистронезависимый поиск. Если не найдено — 255.
    /// </summary>
    public static int GetCodeByMeasureUnitName(string unit)
    {
        if (string.IsNullOrWhiteSpace(unit))
            return UnknownUnitCode;

        var key = unit.Trim();
        // With the defaults, " КГ " becomes "КГ" and matches "кг", giving 11. "м" gives 255.
        return Cache.TryGetValue(key, out int code) ? code : UnknownUnitCode;
    }

    /// <summary>
    /// Получить весь словарь единиц.
    /// </summary>
    public static IReadOnlyDictionary<string, int> GetAllUnits()
    {
        // Sorts by code, then copies into a new dictionary. The result is a snapshot that a later
        // Reload does not change.
        return Cache.OrderBy(x => x.Value).ToDictionary(x => x.Key, y => y.Value);
    }

    /// <summary>
    /// Проверить, существует ли единица измерения.
    /// </summary>
    public static bool ContainsUnit(string unit)
    {
        return !string.IsNullOrWhiteSpace(unit) && Cache.ContainsKey(unit.Trim());
    }

    /// <summary>
    /// Принудительная перезагрузка из JSON (например, из UI настройки).
    /// </summary>
    public static void Reload()
    {
        // The full set is built apart from the cache, so a failed read still resets the cache to
        // defaults rather than leaving it half-filled.
        var merged = new Dictionary<string, int>(_defaultUnits, StringComparer.OrdinalIgnoreCase);

        try
        {
            if (File.Exists(_configPath))
            {
                var json = File.ReadAllText(_configPath);
                var units = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
                if (units != null)
                {
                    foreach (var kvp in units)
                    {
                        var key = kvp.Key?.Trim();
                        if (!string.IsNullOrEmpty(key))
                            merged[key] = kvp.Value;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            PluginContext.Log.Warn($"Cannot reload measure units: {ex.Message}");
        }

        // Refills the existing dictionary in place instead of replacing the Lazy instance: the new
        // values are set first and only then the units the new set lacks are removed, so a lookup
        // meanwhile never misses a unit both sets hold.
        // Touching Cache here runs LoadCache first if it has not run yet.
        foreach (var kvp in merged)
            Cache[kvp.Key] = kvp.Value;
        foreach (var key in Cache.Keys.Where(k => !merged.ContainsKey(k)))
            Cache.TryRemove(key, out _);
    }
}
