/*
 * Uploaded file given as a name plus its content stream.
 */
namespace Chat.Domain.Models.MessageModels;

public class FileModel
{
    public required string FileName { get; set; }
    public required Stream FileStream {  get; set; }
}
