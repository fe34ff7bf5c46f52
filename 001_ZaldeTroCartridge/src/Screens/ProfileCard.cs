using System;
using System.Windows.Input;
using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// One card in the profile tile grid. <see cref="Choice"/> holds the profile shown;
/// <see cref="Select"/> picks it. <see cref="ShowServer"/> controls whether the footer shows the
/// <see cref="Server"/> line. <see cref="IsTaken"/> marks a profile that is already playing; its
/// footer then says "Already playing" instead of the server line.
/// </summary>
public record ProfileCard(ProfileChoice Choice, ICommand Select, bool ShowServer, bool IsTaken = false)
{
    /// <summary>Id of the profile.</summary>
    public string Id => Choice.ProfileId;

    /// <summary>Card headline - the profile's Name.</summary>
    public string Name => DisplayName;

    /// <summary>One-letter avatar glyph.</summary>
    public string Initial => AvatarInitial.Of(DisplayName);

    /// <summary>Server footer - just the authority, no scheme or path.</summary>
    public string Server
    {
        get => Uri.TryCreate(Choice.ServerUrl, UriKind.Absolute, out Uri? uri) ? uri.Authority : Choice.ServerUrl;
    }

    /// <summary>
    /// The footer line the grid row shows: "Already playing" for a taken profile (regardless of
    /// <see cref="ShowServer"/>), the <see cref="Server"/> authority when the grid shows it, and
    /// empty otherwise.
    /// </summary>
    public string Caption => IsTaken ? "Already playing" : ShowServer ? Server : string.Empty;

    /// <summary>Whether the row shows a footer line at all.</summary>
    public bool HasCaption => Caption.Length > 0;

    /// <summary>Headline text with the <c>?</c> fallback applied.</summary>
    private string DisplayName => string.IsNullOrWhiteSpace(Choice.Name) ? "?" : Choice.Name;
}
