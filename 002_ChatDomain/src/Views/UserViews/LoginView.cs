/*
 * Login response: access token, refresh token and expiration time.
 */
namespace Chat.Domain.Views.UserViews;

public class LoginView
{
    public string Token { get; set; }
    public string RefreshToken { get; set; }
    public DateTimeOffset Expiration { get; set; }
}
