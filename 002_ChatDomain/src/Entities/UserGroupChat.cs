/*
 * Membership row that links a user to a group and has a nullable owner flag; deleting either side
 * cascades to the row.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace Chat.Domain.Entities;

public  class UserGroupChat
{
    public Guid Id { get; set; }

    public bool? IsOwner {  get; set; }

    public string? UserId { get; set; }

    [DeleteBehavior(DeleteBehavior.Cascade)]
    public required User User { get; set; }

    public Guid? GroupId { get; set; }
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public required GroupChat Group { get; set; }
}
