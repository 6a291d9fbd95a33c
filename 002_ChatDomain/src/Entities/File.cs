/*
 * Stored file record with path, byte length, extension and creation time, linked to messages
 * through MessageFile join rows.
 */
using System;
using System.Collections.Generic;

namespace Chat.Domain.Entities;

public class File
{
    public Guid Id { get; set; }

    public required string Path { get; set; }

    public required long Length { get; set; }
    public required string Extension { get; set; }

    public required DateTimeOffset DateTimeCreation { get; set; }

    public List<MessageFile> Messages { get; set; }=new List<MessageFile>();
}
