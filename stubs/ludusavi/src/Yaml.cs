// Stands in for the YAML reading Ludusavi does: only nested mappings, which is all the shipped manifest and
// the mapping.yaml files written here use. List items (`- …`) and what is under them are skipped.
namespace ZaldeTro.Ludusavi;

/// <summary>A mapping key's value: a scalar, or further keys.</summary>
public sealed class YamlNode
{
    public string? Value { get; init; }
    public Dictionary<string, YamlNode> Children { get; } = new(StringComparer.Ordinal);

    /// <summary>The keys under the given key, in file order.</summary>
    public List<string> KeysOf(string key) => Children.TryGetValue(key, out var node) ? [.. node.Children.Keys] : [];

    public string? ValueOf(string key) => Children.TryGetValue(key, out var node) ? node.Value : null;
}

public static class Yaml
{
    public static YamlNode Read(IEnumerable<string> lines)
    {
        var root = new YamlNode();
        var open = new Stack<(int Indent, YamlNode Node)>();
        open.Push((-1, root));
        foreach (string line in lines)
        {
            string text = line.TrimEnd();
            string content = text.TrimStart();
            if (content.Length == 0 || content.StartsWith('#') || content == "---")
            {
                continue;
            }
            int indent = text.Length - content.Length;
            while (open.Peek().Indent >= indent)
            {
                open.Pop();
            }
            // A list item is opened but not kept, so the lines under it land nowhere.
            var node = new YamlNode();
            if (!content.StartsWith('-'))
            {
                node = Entry(content, out string key);
                open.Peek().Node.Children[key] = node;
            }
            open.Push((indent, node));
        }
        return root;
    }

    /// <summary>A double-quoted YAML string.</summary>
    public static string Quote(string text) => $"\"{text.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";

    private static YamlNode Entry(string content, out string key)
    {
        int colon;
        if (content[0] is '"' or '\'')
        {
            int end = ClosingQuote(content);
            key = Unquote(content[..(end + 1)]);
            colon = content.IndexOf(':', end + 1);
        }
        else
        {
            colon = content.IndexOf(": ", StringComparison.Ordinal);
            colon = colon < 0 && content.EndsWith(':') ? content.Length - 1 : colon;
            key = colon < 0 ? content : content[..colon].TrimEnd();
        }
        string value = colon < 0 ? string.Empty : content[(colon + 1)..].Trim();
        return new YamlNode { Value = value is "" or "{}" or "~" or "null" ? null : Unquote(value) };
    }

    /// <summary>Where the quoted text that opens the line ends: \ escapes in "…", '' in '…'.</summary>
    private static int ClosingQuote(string text)
    {
        char quote = text[0];
        for (int i = 1; i < text.Length; i++)
        {
            bool escaped = quote == '"' ? text[i] == '\\' : text[i] == '\'' && i + 1 < text.Length && text[i + 1] == '\'';
            if (escaped)
            {
                i++;
            }
            else if (text[i] == quote)
            {
                return i;
            }
        }
        return text.Length - 1;
    }

    private static string Unquote(string text)
    {
        if (text.Length < 2 || text[0] != text[^1] || text[0] is not ('"' or '\''))
        {
            return text;
        }
        string inner = text[1..^1];
        if (text[0] == '\'')
        {
            return inner.Replace("''", "'");
        }
        var result = new System.Text.StringBuilder();
        for (int i = 0; i < inner.Length; i++)
        {
            result.Append(inner[i] == '\\' && i + 1 < inner.Length ? inner[++i] : inner[i]);
        }
        return result.ToString();
    }
}
