/*
 * Refresh token kept in the RefreshTokens table with an int key and an expiry time; each belongs
 * to one user and is deleted with it.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Chat.Domain.Entities;
[Table("RefreshTokens")]
public class RefreshToken
{
    [Key]
    public int Id { get; set; }
    public required string Token { get; set; }
    public DateTime TokenExpiryTime { get; set; }

    public string? UserId { get; set; }
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public required User User { get; set; }
}
