/*
 * Request that sends optional message text to a group by id.
 */
namespace Chat.Domain.Models.MessageModels;

public class SendGroupModel
{
    public string? Message { get; set; }
    public required Guid GroupId { get; set; }
}
