/*
 * Projection of a group chat to its id and name only.
 */
using Chat.Domain.Entities;

namespace Chat.Domain.Views.UserViews;

public class GroupView
{
    public GroupView(GroupChat input )
    {
        this.Id = input.Id;
        this.Name = input.Name;
    }
    public Guid Id { get; set; }
    public string? Name { get; set; }
}
