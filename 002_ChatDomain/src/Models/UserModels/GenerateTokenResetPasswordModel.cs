/*
 * Email plus the new password for a password-reset request.
 */
namespace Chat.Domain.Models.UserModels;

public class GenerateTokenResetPasswordModel : BaseUserModel
{
    public required string NewPassword { get; set; }
}
