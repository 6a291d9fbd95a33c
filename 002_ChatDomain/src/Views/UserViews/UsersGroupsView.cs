/*
 * Builds one row of a chat list, for a direct-message partner or for a group, as seen by the user
 * userId. The User constructor sums up the direct messages between input and userId: unread count,
 * last text and its time. The group constructor sets the admin flag, unread count and newest
 * message. The navigation collections and their Sender, Receiver, isReads and Group must be loaded
 * beforehand.
 */
using Chat.Domain.Entities;

namespace Chat.Domain.Views.UserViews;

public class UsersGroupsView
{
    public UsersGroupsView(User input,string userId )
    {
        this.UserId= input.Id;
        this.UserTag = input.UserName;
        this.PhotoId = input.Photo?.Id;
        this.Name = input.DisplayUserName;


        // Group == null keeps only direct messages; listSend holds those input sent and listRead
        // holds those input received.
        var listSend=input.SendMessages.Where(x=>x.Group==null);
        var listRead= input.ReceiveMessages.Where(x=>x.Group==null); 
        if (listSend.Any(x => x.Receiver.Id == userId)|| listRead.Any(x => x.Sender.Id == userId))
        {
            // Counts messages input sent to userId that carry an unread flag for userId; the count
            // is null when input never sent to userId.
            this.CountIsNotReadMessages = listSend.Any(x => x.Receiver.Id == userId)
                                ? listSend.Where(x => x.Receiver.Id == userId
                                && x.isReads.Any(x=>x.UserId == userId && !x.IsRead)).Count():null;
            var lastSend = listSend.Where(x => x.Receiver.Id == userId).OrderBy(x => x.DateTime).LastOrDefault();
            var lastRead = listRead.Where(x => x.Sender.Id == userId).OrderBy(x => x.DateTime).LastOrDefault();
            // At least one of the two is non-null here, because the outer check found a message in
            // one direction.
            if (lastSend == null)
            {
                this.LastMessage = lastRead.Text;
                this.DateLastMessage = lastRead.DateTime; 
            }
            else if (lastRead == null)
            {
                this.LastMessage = lastSend.Text;
                this.DateLastMessage = lastSend.DateTime;
            }
            else
            {
                // When the two times are equal, lastRead is chosen.
                var end= lastSend.DateTime > lastRead.DateTime  ? lastSend:lastRead;
                this.LastMessage=end.Text;
                this.DateLastMessage = end.DateTime;
            }
        }
    }

    public UsersGroupsView(GroupChat input, string userId)
    {
        this.GroupId = input.Id;
        this.Name = input.Name;
        // True when userId has a membership row whose IsOwner is true.
        this.IsAdmin = input.Users.Any(x => x.User.Id == userId && x.IsOwner.Value);
        if (input.Messages.Any()) 
        {
            this.CountIsNotReadMessages = input.Messages.Where(x=>x.isReads.Any(x=>x.UserId == userId && !x.IsRead)).Count();
            var end=input.Messages.OrderBy(x=>x.DateTime).Last();
            this.LastMessage = end.Text; 
            this.DateLastMessage= end.DateTime;
        }
    }


    public string? UserId { get; set; }
    public string? UserTag { get; set; }
    public Guid? GroupId { get; set; }
    public Guid? PhotoId { get; set; }
    public string? Name { get; set; }
    public bool? IsAdmin { get; set; }
    public int? CountIsNotReadMessages { get; set; }
    public string? LastMessage { get; set; }
    public DateTimeOffset? DateLastMessage { get; set; }
}
