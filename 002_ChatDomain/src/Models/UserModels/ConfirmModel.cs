/*
 * Email plus the confirmation token string to check.
 */
namespace Chat.Domain.Models.UserModels;

public class ConfirmModel : BaseUserModel
{
    public required string Token { get; set; }
}
