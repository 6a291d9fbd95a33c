/*
 * Checks how UsersGroupsView turns a user or a group into one chat-list row for a given reader.
 * The row holds the id, tag and name, that reader's count of unread messages, and the newest
 * message's text and time. Direct builds a one-to-one message with a read flag for its receiver
 * and links it into both users' sent and received lists, which are the collections the view reads.
 * The last two tests cover RegisterModel's password-confirm validation and file access through
 * UserPhotoView.
 */
using System.ComponentModel.DataAnnotations;
using Chat.Domain.Entities;
using Chat.Domain.Models.UserModels;
using Chat.Domain.Views.UserViews;
using Xunit;

namespace Chat.Tests.Domain;

public class UsersGroupsViewTests
{
    /// <summary>
    /// Every message time is this instant plus some minutes, so the minute argument alone sets the
    /// order of messages.
    /// </summary>
    static readonly DateTimeOffset T0 = new(2026, 12, 1, 9, 0, 0, TimeSpan.Zero);
    readonly User reader = new() { Id = "reader", UserName = "reader", DisplayUserName = "Reader" };
    readonly User other = new() { Id = "other", UserName = "other", DisplayUserName = "Other" };

    Message Direct(User from, User to, string text, int minute, bool read)
    {
        var m = new Message { Text = text, DateTime = T0.AddMinutes(minute), Sender = from, Receiver = to };
        // Only the receiver gets a read flag, so only the receiver can count the message as
        // unread.
        m.isReads.Add(new IsReadMessage { UserId = to.Id, IsRead = read, Message = m });
        from.SendMessages.Add(m);
        to.ReceiveMessages.Add(m);
        return m;
    }

    [Fact]
    public void UserRowCountsOnlyUnreadMessagesSentToTheReaderAndShowsTheNewest()
    {
        Direct(other, reader, "old", 0, true);
        Direct(other, reader, "unread", 1, false);
        Direct(reader, other, "reply", 2, false);
        var group = new GroupChat { Name = "g" };
        var inGroup = new Message { Text = "group", DateTime = T0.AddMinutes(5), Sender = other, Group = group };
        inGroup.isReads.Add(new IsReadMessage { UserId = reader.Id, IsRead = false, Message = inGroup });
        other.SendMessages.Add(inGroup);

        // The group message is newer and unread by the reader, yet the row neither counts nor
        // shows it, and the reply's unread flag belongs to the other user. That gives a count of 1
        // and the reply at minute 2 as the newest message.
        var row = new UsersGroupsView(other, reader.Id);

        Assert.Equal(("other", "other", "Other"), (row.UserId, row.UserTag, row.Name));
        Assert.Equal(1, row.CountIsNotReadMessages);
        Assert.Equal("reply", row.LastMessage);
        Assert.Equal(T0.AddMinutes(2), row.DateLastMessage);
    }

    [Fact]
    public void UserRowTieGoesToTheMessageTheUserReceived()
    {
        Direct(other, reader, "sent", 3, true);
        Direct(reader, other, "received", 3, true);

        // Both messages share minute 3, and the row shows the one in the other user's received
        // list.
        var row = new UsersGroupsView(other, reader.Id);

        Assert.Equal("received", row.LastMessage);
        Assert.Equal(0, row.CountIsNotReadMessages);
    }

    [Fact]
    public void UserRowWithoutDirectMessagesLeavesCountTextAndDateNull()
    {
        Direct(other, new User { Id = "third", UserName = "third", DisplayUserName = "Third" }, "elsewhere", 0, false);

        // The row's user has no messages with the reader, so all three values are null rather than
        // zero or empty.
        var row = new UsersGroupsView(other, reader.Id);

        Assert.Null(row.CountIsNotReadMessages);
        Assert.Null(row.LastMessage);
        Assert.Null(row.DateLastMessage);
    }

    [Fact]
    public void GroupRowTakesAdminFromOwnerFlagAndCountsUnread()
    {
        var group = new GroupChat { Id = Guid.NewGuid(), Name = "Team" };
        group.Users.Add(new UserGroupChat { User = reader, Group = group, IsOwner = true });
        group.Users.Add(new UserGroupChat { User = other, Group = group, IsOwner = false });
        // Messages are added out of time order, so the row must pick the newest by DateTime, not
        // by position.
        foreach (var (text, minute, read) in new[] { ("later", 4, false), ("first", 1, true), ("second", 2, false) })
        {
            var m = new Message { Text = text, DateTime = T0.AddMinutes(minute), Sender = other, Group = group };
            m.isReads.Add(new IsReadMessage { UserId = reader.Id, IsRead = read, Message = m });
            group.Messages.Add(m);
        }

        // IsAdmin follows the reader's IsOwner flag in the group's membership. The member has no
        // read flags at all, so its count is 0, not null.
        var asOwner = new UsersGroupsView(group, reader.Id);
        var asMember = new UsersGroupsView(group, other.Id);

        Assert.True(asOwner.IsAdmin);
        Assert.False(asMember.IsAdmin);
        Assert.Equal(2, asOwner.CountIsNotReadMessages);
        Assert.Equal(0, asMember.CountIsNotReadMessages);
        Assert.Equal("later", asOwner.LastMessage);
        Assert.Equal(T0.AddMinutes(4), asOwner.DateLastMessage);
    }

    [Fact]
    public void EmptyGroupLeavesCountAndLastMessageNull()
    {
        var group = new GroupChat { Name = "Empty" };
        group.Users.Add(new UserGroupChat { User = reader, Group = group, IsOwner = false });

        // A group with no messages gives null for the count, the text and the date, unlike a group
        // whose messages are all read, which gives 0.
        var row = new UsersGroupsView(group, reader.Id);

        Assert.Equal("Empty", row.Name);
        Assert.Null(row.CountIsNotReadMessages);
        Assert.Null(row.LastMessage);
        Assert.Null(row.DateLastMessage);
    }

    [Fact]
    public void RegisterModelRefusesADifferentPasswordConfirm()
    {
        RegisterModel Model(string confirm) =>
            new() { Email = "a@b.c", Password = "secret1", PasswordConfirm = confirm, FullUserName = "A" };
        bool Valid(RegisterModel m, List<ValidationResult> errors) =>
            Validator.TryValidateObject(m, new ValidationContext(m), errors, true);

        var errors = new List<ValidationResult>();
        Assert.True(Valid(Model("secret1"), errors));
        Assert.False(Valid(Model("secret2"), errors));
        // The same errors list is used for both validations and the matching model adds nothing to
        // it, so Single proves the mismatch produces exactly this one error.
        Assert.Equal("Пароли не совпадают", Assert.Single(errors).ErrorMessage);
    }

    [Fact]
    public void PhotoViewsOfOneFileOpenTogetherForReadingOnly()
    {
        var path = Path.Combine(Path.GetTempPath(), $"photo-{Guid.NewGuid()}.png");
        // The temp file name contains a new Guid so that separate runs don't share a file, and its
        // four bytes give the expected Length.
        System.IO.File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });
        var photo = new UserPhoto { Name = "avatar", Path = path, DateTimeCreation = T0, User = reader };

        // The first stream stays open while the second view opens the same file. Both opens
        // succeed and the first stream cannot write, so File opens for reading in a mode that lets
        // other readers share the file.
        using var first = new UserPhotoView(photo).File;
        var second = new UserPhotoView(photo);
        using var secondFile = second.File;

        // FileName is the photo's Name followed by the extension of its Path.
        Assert.Equal("avatar.png", second.FileName);
        Assert.Equal(4, secondFile.Length);
        Assert.False(first.CanWrite);
    }
}
