/*
 * Access and refresh token pair, and either one may be null.
 */
namespace Chat.Domain.Models.UserModels;

public class TokenModel
{
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
}
