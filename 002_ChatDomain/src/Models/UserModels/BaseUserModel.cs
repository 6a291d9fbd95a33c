/*
 * Base for user requests, carrying the required email address.
 */
namespace Chat.Domain.Models.UserModels;

public class BaseUserModel
{
    public required string Email { get; set; }
}
