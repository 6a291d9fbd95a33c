/*
 * Named group chat that holds its messages and its members, the members through UserGroupChat join
 * rows.
 */
using System;
using System.Collections.Generic;

namespace Chat.Domain.Entities;

public class GroupChat
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public List<Message> Messages { get; set; }=new List<Message>();
    public List<UserGroupChat> Users { get; set; } = new List<UserGroupChat>();
}
