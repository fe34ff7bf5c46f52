using System.Text;

namespace ZaldeTro.Core;

/// <summary>Splits a launch command the way Windows arguments are parsed.</summary>
public static class CommandLine
{
    public static IReadOnlyList<string> Split(string text)
    {
        List<string> arguments = [];
        StringBuilder current = new();
        bool started = false;
        bool quoted = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\\')
            {
                started = true;
                i = Backslashes(text, i, current, ref quoted);
            }
            else if (c == '"')
            {
                quoted = !quoted;
                started = true;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                Flush(arguments, current, ref started);
            }
            else
            {
                started = true;
                current.Append(c);
            }
        }
        Flush(arguments, current, ref started);
        return arguments;
    }

    /// <summary>
    /// Consumes a run of backslashes: they stay literal unless a quote follows; then they are
    /// halved, and an odd run escapes the quote while an even one toggles the quoting.
    /// Returns the last index consumed.
    /// </summary>
    private static int Backslashes(string text, int index, StringBuilder current, ref bool quoted)
    {
        int count = 0;
        while (index + count < text.Length && text[index + count] == '\\')
        {
            count++;
        }
        if (index + count >= text.Length || text[index + count] != '"')
        {
            current.Append('\\', count);
            return index + count - 1;
        }

        current.Append('\\', count / 2);
        if (count % 2 == 1)
        {
            current.Append('"');
        }
        else
        {
            quoted = !quoted;
        }
        return index + count;
    }

    private static void Flush(List<string> arguments, StringBuilder current, ref bool started)
    {
        if (!started)
        {
            return;
        }
        arguments.Add(current.ToString());
        current.Clear();
        started = false;
    }
}
