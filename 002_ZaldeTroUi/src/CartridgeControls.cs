using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace ZaldeTro.Ui;

/// <summary>Cartridge text; its look comes from classes (<c>heading</c>, <c>hero</c>, <c>caption</c>, <c>soft</c>…).</summary>
public class CartridgeText : TextBlock
{
}

/// <summary>One full cartridge screen: the page background under its content.</summary>
public class CartridgePage : ContentControl
{
    protected override Type StyleKeyOverride => typeof(CartridgePage);
}

/// <summary>A picture filling the whole area (cropped, not stretched); nothing without one.</summary>
public class ArtworkBackdrop : Control
{
    public static readonly StyledProperty<IImage?> ImageProperty =
        AvaloniaProperty.Register<ArtworkBackdrop, IImage?>(nameof(Image));

    static ArtworkBackdrop() => AffectsRender<ArtworkBackdrop>(ImageProperty);

    public IImage? Image
    {
        get => GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        if (Image is not { Size: { Width: > 0, Height: > 0 } size } image || Bounds.Width <= 0 || Bounds.Height <= 0)
            return;
        var scale = Math.Max(Bounds.Width / size.Width, Bounds.Height / size.Height);
        var source = new Size(Bounds.Width / scale, Bounds.Height / scale);
        var origin = new Point((size.Width - source.Width) / 2, (size.Height - source.Height) / 2);
        context.DrawImage(image, new Rect(origin, source), new Rect(Bounds.Size));
    }
}

/// <summary>A centred prompt: title, text, a body (a field, a button…) and a note (an alert when <see cref="IsAlert"/>).</summary>
public class PromptPage : TemplatedControl
{
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<PromptPage, string?>(nameof(Title));

    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<PromptPage, string?>(nameof(Text));

    public static readonly StyledProperty<string?> NoteProperty =
        AvaloniaProperty.Register<PromptPage, string?>(nameof(Note));

    public static readonly StyledProperty<bool> IsAlertProperty =
        AvaloniaProperty.Register<PromptPage, bool>(nameof(IsAlert));

    public static readonly StyledProperty<Control?> BodyProperty =
        AvaloniaProperty.Register<PromptPage, Control?>(nameof(Body));

    static PromptPage()
    {
        IsAlertProperty.Changed.AddClassHandler<PromptPage>(
            (page, _) => page.PseudoClasses.Set(":alert", page.IsAlert));
    }

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string? Note
    {
        get => GetValue(NoteProperty);
        set => SetValue(NoteProperty, value);
    }

    public bool IsAlert
    {
        get => GetValue(IsAlertProperty);
        set => SetValue(IsAlertProperty, value);
    }

    public Control? Body
    {
        get => GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }
}

/// <summary>The screen corner: the current profile's initial (changes profile) and the menu/power button.</summary>
public class ProfileCorner : TemplatedControl
{
    public static readonly StyledProperty<string?> InitialProperty =
        AvaloniaProperty.Register<ProfileCorner, string?>(nameof(Initial));

    public static readonly StyledProperty<ICommand?> ChangeCommandProperty =
        AvaloniaProperty.Register<ProfileCorner, ICommand?>(nameof(ChangeCommand));

    public static readonly StyledProperty<bool> PowerOnlyProperty =
        AvaloniaProperty.Register<ProfileCorner, bool>(nameof(PowerOnly));

    public static readonly StyledProperty<ICommand?> MenuCommandProperty =
        AvaloniaProperty.Register<ProfileCorner, ICommand?>(nameof(MenuCommand));

    public string? Initial
    {
        get => GetValue(InitialProperty);
        set => SetValue(InitialProperty, value);
    }

    public ICommand? ChangeCommand
    {
        get => GetValue(ChangeCommandProperty);
        set => SetValue(ChangeCommandProperty, value);
    }

    public bool PowerOnly
    {
        get => GetValue(PowerOnlyProperty);
        set => SetValue(PowerOnlyProperty, value);
    }

    public ICommand? MenuCommand
    {
        get => GetValue(MenuCommandProperty);
        set => SetValue(MenuCommandProperty, value);
    }
}

/// <summary>A profile to pick: a round initial over the name.</summary>
public class ProfileTile : Button
{
    public static readonly StyledProperty<string?> InitialProperty =
        AvaloniaProperty.Register<ProfileTile, string?>(nameof(Initial));

    public static readonly StyledProperty<string?> LabelProperty =
        AvaloniaProperty.Register<ProfileTile, string?>(nameof(Label));

    public string? Initial
    {
        get => GetValue(InitialProperty);
        set => SetValue(InitialProperty, value);
    }

    public string? Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(ProfileTile);
}

/// <summary>Shows its content, under a title, over the page while open.</summary>
public class ModalDialog : ContentControl
{
    public static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<ModalDialog, bool>(nameof(IsOpen));

    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<ModalDialog, string?>(nameof(Title));

    static ModalDialog()
    {
        IsVisibleProperty.OverrideDefaultValue<ModalDialog>(false);
        IsOpenProperty.Changed.AddClassHandler<ModalDialog>((dialog, _) => dialog.IsVisible = dialog.IsOpen);
    }

    public bool IsOpen
    {
        get => GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(ModalDialog);
}
