/*
 * Join row that attaches a stored File to a Message under a name and an add time; deleting the
 * message cascades here.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace Chat.Domain.Entities;

public class MessageFile
{
    public Guid Id { get; set; }
    public required string Name { get; set; }

    public required DateTimeOffset DateTimeAdd { get; set; }

    public Guid? MessageId { get; set; }
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public required Message Message { get; set; }
    public Guid? FileId { get; set; }
    public required File File { get; set; }
}
