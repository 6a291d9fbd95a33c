/*
 * Optional new user name and tag for editing a profile.
 */
namespace Chat.Domain.Models.UserModels;

public class EditUserModel
{
    public string? UserName { get; set; }
    public string? UserTag { get; set; }
}
