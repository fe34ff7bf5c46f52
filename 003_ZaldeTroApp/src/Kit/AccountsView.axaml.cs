using Avalonia.Controls;

namespace ZaldeTro.Kit;

/// <summary>The Accounts page: the accounts on this PC, then the one in use, block by block.</summary>
public sealed partial class AccountsView : UserControl
{
    public AccountsView() => InitializeComponent();
}
