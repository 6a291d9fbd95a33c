/*
 * Registration request with email, a password, its confirmation and a full display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Chat.Domain.Models.UserModels;

public class RegisterModel : BaseUserModel
{
    [DataType(DataType.Password)]
    public required string Password { get; set; }
    /// <summary>
    /// Model validation reports an error when this value does not equal Password.
    /// </summary>
    [Compare("Password", ErrorMessage = "Пароли не совпадают")]
    [DataType(DataType.Password)]
    public required string PasswordConfirm { get; set; }

    public required string FullUserName { get; set; }
}
