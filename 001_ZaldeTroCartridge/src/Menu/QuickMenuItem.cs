using System.Windows.Input;

namespace ZaldeTro.Cartridge.Menu;

/// <summary>One row of a quick-menu page: key, label and command.</summary>
public record QuickMenuItem(string Key, string Label, ICommand Command);
