/*
 * Message projection with sender name, sender tag, time and text.
 */
using Chat.Domain.Entities;

namespace Chat.Domain.Views;

public class MessageView
{
    public string? SenderName { get; set; }
    public string? SenderTag { get; set; }
    public DateTimeOffset DateTime { get; set; }
    public string? Text { get; set; }

    /// <summary>
    /// Reads input.Sender, so Sender must be loaded on the message or this throws.
    /// </summary>
    public MessageView(Message input )
    {
        SenderName= input.Sender.DisplayUserName;
        SenderTag= input.Sender.UserName;
        DateTime = input.DateTime;
        Text = input.Text;
    }
    /// <summary>
    /// Leaves the sender fields null, for messages built without a User.
    /// </summary>
    public MessageView(string Message,DateTimeOffset dateTime )
    {
        DateTime = dateTime;
        Text = Message;
    }
}
