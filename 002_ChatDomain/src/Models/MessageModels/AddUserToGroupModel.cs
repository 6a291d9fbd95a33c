/*
 * Request carrying a group id and the user ids to add.
 */
namespace Chat.Domain.Models.MessageModels;

public class AddUserToGroupModel
{
    public required Guid GroupId { get; set; }
    public required List<string> AddUserIds{ get; set; }
}
