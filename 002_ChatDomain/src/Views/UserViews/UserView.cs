/*
 * Projection of a user to id, display name, user name as tag, and photo id, which is null when the
 * user has no photo.
 */
using Chat.Domain.Entities;

namespace Chat.Domain.Views.UserViews;

public class UserView
{
    public UserView(User input )
    {
        this.Id = input.Id;
        this.Name = input.DisplayUserName;
        this.Tag = input.UserName;
        this.PhotoId = input.Photo?.Id;
    }
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Tag { get; set; }
    public Guid? PhotoId { get; set; }
}
