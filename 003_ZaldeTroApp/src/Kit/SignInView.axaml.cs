using Avalonia.Controls;

namespace ZaldeTro.Kit;

/// <summary>The Sign in page: the server's address, then the form it asks for, in a narrow column.</summary>
public sealed partial class SignInView : UserControl
{
    public SignInView() => InitializeComponent();
}
