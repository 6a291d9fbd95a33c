/*
 * Identity user extended with a display name, connection ids, an optional photo, tokens, group
 * memberships and two message lists. InverseProperty pairs SendMessages with Message.Sender and
 * ReceiveMessages with Message.Receiver, because Message has two User references and EF Core
 * cannot otherwise tell which list maps to which key.
 */
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Chat.Domain.Entities;

public class User : IdentityUser
{
    public required string DisplayUserName { get; set; }
    public string? ConnectionId { get; set; }
    public string? ConnectionChatId { get; set; }

    public UserPhoto? Photo { get; set; }
    public List<RefreshToken> RefreshTokens { get; set; } = new List<RefreshToken>();
    public List<ConfirmationToken> ConfirmationTokens { get; set; }=new List<ConfirmationToken>();
    /// <summary>
    /// Сообщения отправленные 
    /// </summary>
    [InverseProperty("Sender")]
    public virtual List<Message> SendMessages { get; set; } = new List<Message>();
    /// <summary>
    /// Сообщения полученные 
    /// </summary>
    [InverseProperty("Receiver")]
    public virtual List<Message> ReceiveMessages { get; set; } = new List<Message>();
    public List<UserGroupChat> Groups { get; set; } = new List<UserGroupChat>();

}
