/*
 * Request for a new named group with optional initial member ids.
 */
namespace Chat.Domain.Models.MessageModels;

public class CreateGroupModel
{
    public required string GroupName { get; set; }
    public List<string>? AddUserIds { get; set; }
}
