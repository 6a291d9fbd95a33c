/*
 * Stores a user's typed token with its creation time and an optional password; deleting the user
 * cascades to delete its tokens.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;

namespace Chat.Domain.Entities;

public class ConfirmationToken
{
    [Key]
    public Guid Id { get; set; }
    public required DateTimeOffset DateCreation { get; set; }
    public required string Token { get; set; }
    public required TokenType Type { get; set; }
    public string? Password { get; set; }

    public string? UserId { get; set; }
    [DeleteBehavior( DeleteBehavior.Cascade)]
    public required User User { get; set; }
}
public enum TokenType
{
    /// <summary>
    /// Password is 1 and Email is 2.
    /// </summary>
    Password=1,
    Email,
}
