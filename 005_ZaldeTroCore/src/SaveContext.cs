using ZaldeTro.Core;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>What an adapter gets for one save: who, for what game, and the source to use.</summary>
public record SaveContext(Account Account, Game Game, SaveSource Source)
{
    public string ProfileId => Account.ProfileId;
}
