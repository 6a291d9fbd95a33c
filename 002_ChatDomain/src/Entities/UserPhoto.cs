/*
 * Profile photo record with a display name, file path and creation time, owned by one user and
 * deleted with it.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace Chat.Domain.Entities;

public class UserPhoto
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public required string Path { get; set; }

    public required DateTimeOffset DateTimeCreation { get; set; }

    public string? UserId { get; set; }

    [DeleteBehavior(DeleteBehavior.Cascade)]
    public required User User { get; set; }
}
