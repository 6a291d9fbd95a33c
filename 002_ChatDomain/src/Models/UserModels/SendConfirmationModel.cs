/*
 * Email, a confirmation URI and the type of token to issue.
 */
using Chat.Domain.Entities;

namespace Chat.Domain.Models.UserModels;

public class SendConfirmationModel : BaseUserModel
{
    public required string ConfirmUri { get; set; }
    public required TokenType TokenType { get; set; }
}
