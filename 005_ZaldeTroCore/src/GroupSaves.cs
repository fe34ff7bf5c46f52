/*
 * Describes a group save owner and its members; the fields ignored in JSON derive a title from the
 * names and a list of user ids.
 */
using System.Linq;
using System.Text.Json.Serialization;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public record GroupMemberRef(string ProfileId, Guid UserId, string Name);

public record GroupOwner(string Id, string ServerUrl, IReadOnlyList<GroupMemberRef> Members)
{
    [JsonIgnore]
    public string Title => string.Join(" + ", Members.Select(m => m.Name));

    [JsonIgnore]
    public IReadOnlyList<Guid> UserIds
    {
        get
        {
            // Sorting gives the same list whatever order the members are in.
            return Members.Select(m => m.UserId).Order().ToList();
        }
    }
}
