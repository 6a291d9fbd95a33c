/*
 * Checks that crypto.Encrypt and crypto.Decrypt match the salted format of openssl enc with
 * AES-256-CBC and an MD5 key derivation. Each direction is tested by running the openssl command
 * line tool, which must be on the PATH. The text and the password contain non-ASCII letters, so
 * the UTF-8 encoding is tested too.
 */
using Xunit;
using System.Diagnostics;
using chat;

namespace Chat.Tests.Forms;

[Collection("Forms")]
public class CryptoTests
{
    static string OpenSsl(string input, params string[] args)
    {
        var info = new ProcessStartInfo("openssl") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // -a -A sets single-line base64 with no wrapping. Callers add their own options, such as
        // -d for decryption.
        foreach (var a in new[] { "enc", "-aes-256-cbc", "-md", "md5", "-a", "-A", "-pass", "pass:pässword" }.Concat(args))
            info.ArgumentList.Add(a);
        using var p = Process.Start(info)!;
        p.StandardInput.Write(input);
        // Closing stdin ends openssl's input so that it can finish.
        p.StandardInput.Close();
        // Reading stdout to the end before WaitForExit stops openssl from blocking on a full pipe.
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output;
    }

    [Fact]
    public void Encrypt_GivesOpenSslsSaltedFormat()
    {
        var text = crypto.Encrypt("Grüße, Bob", "pässword");
        Assert.StartsWith("Salted__", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(text), 0, 8));
        // A fresh random salt makes two encryptions of the same text differ.
        Assert.NotEqual(text, crypto.Encrypt("Grüße, Bob", "pässword"));
        // The newline ends the single base64 line passed to openssl for decoding.
        Assert.Equal("Grüße, Bob", OpenSsl(text + "\n", "-d"));
    }

    [Fact]
    public void Decrypt_ReadsOpenSslsSaltedFormat()
    {
        // Trim drops the line break that openssl may add after its output.
        Assert.Equal("Grüße, Alice", crypto.Decrypt(OpenSsl("Grüße, Alice", "-salt").Trim(), "pässword"));
    }

    [Fact]
    public void Decrypt_ReadsASaltThatBeginsWithACombiningMark()
    {
        // The salt's first two bytes are U+0301 in UTF-8, which a comparison by culture joins to the '_' before it.
        // With -S, openssl writes no header, so the test puts it in front.
        var salt = Convert.FromHexString("CC81000000000000");
        // -S uses the salt given in hex instead of a random one.
        var body = Convert.FromBase64String(OpenSsl("Grüße, Alice", "-S", Convert.ToHexString(salt)));
        var text = Convert.ToBase64String("Salted__"u8.ToArray().Concat(salt).Concat(body).ToArray());
        Assert.Equal("Grüße, Alice", crypto.Decrypt(text, "pässword"));
    }
}
