/*
 * Chat message with optional text and a time, sent by one user and addressed to a receiver user or
 * to a group, with per-user read flags and attached files.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Chat.Domain.Entities;

public class Message
{
    public Guid Id { get; set; }
    public string? Text { get; set; }

    public required DateTimeOffset DateTime { get; set; }
    public string? SenderId { get; set; }
    [ForeignKey("SenderId")]
    public User Sender { get; set; }
    
    public string? ReceiverId { get; set; }
    [ForeignKey("ReceiverId")]
    public User Receiver { get; set; }
    
    /// <summary>
    /// Direct messages leave this null; deleting the group cascades to its messages.
    /// </summary>
    public Guid? GroupId { get; set; }
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public GroupChat Group { get; set; }

    public List<IsReadMessage> isReads { get; set; } = new List<IsReadMessage>();
    public List<MessageFile> Files { get; set; } = new List<MessageFile>();
}
