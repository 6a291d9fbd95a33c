/*
 * Request carrying a group id and the user ids to remove.
 */
namespace Chat.Domain.Models.MessageModels;

public class RemoveUserFromGroupModel
{
    public required Guid GroupId { get; set; }

    public required List<string> RemoveUserIds { get; set; }
}
