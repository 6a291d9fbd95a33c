/*
 * Opens the photo file at its stored path for reading and names it with the stored name plus the
 * extension of the path. The caller owns the opened stream.
 */
using Chat.Domain.Entities;
using System.IO;

namespace Chat.Domain.Views.UserViews;

public class UserPhotoView
{
    public UserPhotoView(UserPhoto input )
    {
        string fileExt = Path.GetExtension(input.Path);
        this.File =new  FileStream(input.Path, FileMode.Open, FileAccess.Read);
        // A name of "me" with a path of "p/a.png" gives "me.png".
        this.FileName = input.Name+fileExt;
        this.FileExt = fileExt;
    }

    public Stream File { get; set; }
    public string FileName { get; set; }
    public string FileExt { get; set; }
}
