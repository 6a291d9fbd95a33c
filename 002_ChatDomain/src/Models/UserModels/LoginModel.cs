/*
 * Login credentials: the inherited email plus a required password.
 */
namespace Chat.Domain.Models.UserModels;

public class LoginModel: BaseUserModel
{
    public required string Password { get; set; }
}
