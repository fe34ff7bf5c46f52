using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ZaldeTro.Core;

/// <summary>
/// Reads what Ludusavi reports in its API output. Kept free of process handling so it can be tested on its own.
/// </summary>
public static class LudusaviOutput
{
    /// <summary>
    /// The game Ludusavi recognised, if it recognised one: the match with the highest score.
    /// </summary>
    public static string? FoundGame(string text)
    {
        if (Parse(text) is not { } root || HasErrors(root) || Games(root) is not { } games)
        {
            return null;
        }
        return games.EnumerateObject().OrderByDescending(g => Score(g.Value)).Select(g => g.Name).FirstOrDefault();
    }

    /// <summary>
    /// Every file and registry key Ludusavi lists for a game, or null when the output cannot be read or
    /// reports errors.
    /// </summary>
    public static IReadOnlyList<string>? Files(string text, string game)
    {
        if (Parse(text) is not { } root || HasErrors(root))
        {
            return null;
        }
        if (Games(root) is not { } games || !games.TryGetProperty(game, out JsonElement entry))
        {
            return [];
        }
        return Names(entry, "files").Concat(Names(entry, "registry")).ToList();
    }

    /// <summary>Whether Ludusavi reports the game as processed.</summary>
    public static bool Processed(string text, string game)
    {
        if (Parse(text) is not { } root || HasErrors(root) ||
            Games(root) is not { } games || !games.TryGetProperty(game, out JsonElement entry))
        {
            return false;
        }
        return entry.TryGetProperty("decision", out JsonElement decision) && decision.GetString() == "Processed";
    }

    private static JsonElement? Parse(string text)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            return document.RootElement.Clone();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static JsonElement? Games(JsonElement root) =>
        root.TryGetProperty("games", out JsonElement games) && games.ValueKind == JsonValueKind.Object ? games : null;

    /// <summary>Ludusavi reports its trouble in the output.</summary>
    private static bool HasErrors(JsonElement root) =>
        root.TryGetProperty("errors", out JsonElement errors) && errors.ValueKind == JsonValueKind.Object && errors.EnumerateObject().Any();

    private static double Score(JsonElement game) =>
        game.TryGetProperty("score", out JsonElement score) && score.TryGetDouble(out double value) ? value : 0;

    private static IEnumerable<string> Names(JsonElement entry, string property) =>
        entry.TryGetProperty(property, out JsonElement names) && names.ValueKind == JsonValueKind.Object
            ? names.EnumerateObject().Select(p => p.Name)
            : [];
}
