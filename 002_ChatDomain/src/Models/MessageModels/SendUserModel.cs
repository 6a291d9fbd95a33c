/*
 * Request that sends optional message text to one receiver user id.
 */
namespace Chat.Domain.Models.MessageModels;

public class SendUserModel
{
    public string? Message { get; set; }
    public required string ReceiverId { get; set; }
}
