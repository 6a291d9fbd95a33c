/*
 * Read flag for one message and one user; UserId is a plain string, while deleting the message
 * cascades here.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace Chat.Domain.Entities;

public class IsReadMessage
{
    public Guid Id { get; set; }
    public required bool IsRead { get; set; }


    public required string UserId { get; set; }

    public Guid? MessageId { get; set; }
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public required Message Message { get; set; }
}
