// Example for 002_ChatDomain: two users with direct messages, a group with members and messages,
// and the views the library builds from them.
using Chat.Domain.Entities;
using Chat.Domain.Views;
using Chat.Domain.Views.UserViews;

// Builds a small in-memory set of entities by hand, wiring both ends of each link (sender and
// receiver lists, group and membership, per-recipient read flags), then builds the library's view
// objects from them and prints their properties. The views only read these entities, so anything a
// view shows depends on the links set up here.
var ann = new User { Id = "ann", UserName = "ann", DisplayUserName = "Ann" };
var bob = new User { Id = "bob", UserName = "bob", DisplayUserName = "Bob" };
var start = new DateTimeOffset(2026, 12, 1, 9, 0, 0, TimeSpan.Zero);

// Each direct message gets one read flag, for its receiver, and is added to both users' lists, so
// it can be found from either side; the minute offsets (0, 1, 2) keep the three messages in order.
Message Direct(User from, User to, string text, int minute, bool read)
{
    var m = new Message { Text = text, DateTime = start.AddMinutes(minute), Sender = from, Receiver = to };
    m.isReads.Add(new IsReadMessage { UserId = to.Id, IsRead = read, Message = m });
    from.SendMessages.Add(m);
    to.ReceiveMessages.Add(m);
    return m;
}
Direct(bob, ann, "Hi Ann", 0, true);
Direct(ann, bob, "Hi Bob", 1, true);
var last = Direct(bob, ann, "Lunch at noon?", 2, false);

var group = new GroupChat { Id = Guid.NewGuid(), Name = "Team" };
group.Users.Add(new UserGroupChat { User = ann, Group = group, IsOwner = true });
group.Users.Add(new UserGroupChat { User = bob, Group = group, IsOwner = false });
var hello = new Message { Text = "Welcome to the team", DateTime = start.AddMinutes(3), Sender = ann, Group = group };
// Only bob gets a read flag, since ann sent the message.
hello.isReads.Add(new IsReadMessage { UserId = bob.Id, IsRead = false, Message = hello });
group.Messages.Add(hello);

// The file is written before the photo entity points at it; the using at the end disposes the
// view's File, and nothing here deletes the file.
var photoPath = Path.Combine(Path.GetTempPath(), "ann-photo.png");
System.IO.File.WriteAllBytes(photoPath, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
ann.Photo = new UserPhoto { Id = Guid.NewGuid(), Name = "avatar", Path = photoPath, DateTimeCreation = start, User = ann };

var user = new UserView(ann);
Console.WriteLine($"UserView: {user.Id} {user.Name} @{user.Tag} photo {user.PhotoId}");
var groupView = new GroupView(group);
Console.WriteLine($"GroupView: {groupView.Id} {groupView.Name}");
// The same view type is built from a user and from a group, each time with the id of the user
// whose list the row is for, so the group appears once for each member.
foreach (var row in new[] { new UsersGroupsView(bob, ann.Id), new UsersGroupsView(group, ann.Id), new UsersGroupsView(group, bob.Id) })
    Console.WriteLine($"Row for {row.Name}: unread {row.CountIsNotReadMessages}, admin {row.IsAdmin}, last \"{row.LastMessage}\" at {row.DateLastMessage}");
var message = new MessageView(last);
Console.WriteLine($"MessageView: {message.SenderName} (@{message.SenderTag}) {message.DateTime}: {message.Text}");
var photo = new UserPhotoView(ann.Photo);
using (photo.File)
    Console.WriteLine($"UserPhotoView: {photo.FileName} ({photo.FileExt}), {photo.File.Length} bytes");
