/*
 * Exercises DataChat's room log over a real ASP.NET HttpContext. Each test uses a fresh DataChat
 * and a random room id, and installs the acting user's session with As. It writes lines through
 * UserCome, UserGo, AddSay or AddPriSay, then reads them back with GetSay as the HTML the page
 * shows. The assertions pin down HTML encoding of names, addresses and text, which whispers each
 * reader can see, and that DeleteSay touches one room only.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using nsChat;
using Xunit;

namespace Chat.Tests.Net48.ChatRoom
{
    public class DataChatTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own DataChat and room.
        /// The Guid in "N" form is 32 hex digits without hyphens, so room names don't collide
        /// across tests.
        /// </summary>
        readonly DataChat chat = new DataChat();
        readonly string room = Guid.NewGuid().ToString("N");

        // The current request comes from this user's session, as ASP.NET sets it for each page.
        static void As(string user)
        {
            // SimpleWorkerRequest gives HttpContext a request for a page at the site root, with
            // the working directory as the physical path and the output discarded into a
            // StringWriter.
            var context = new HttpContext(new SimpleWorkerRequest("/", Directory.GetCurrentDirectory(), "chat.aspx", "", new StringWriter()));
            // The container takes the user string as the session id, a timeout of 20, a
            // new-session flag of true, cookies and in-process mode, and it is not read-only, so
            // the next line can write UserId into it.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(user, new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserId"] = user;
            // Setting HttpContext.Current last makes this session the one DataChat sees on this
            // thread, and a later As call replaces it.
            HttpContext.Current = context;
        }

        [Fact]
        public void ArrivalAndDepartureAreAnnouncedWithEncodedNameAndAddress()
        {
            As("Li");
            chat.UserCome("<Li>", "10.0.0.1&", room);
            chat.UserGo("<Li>", "10.0.0.1&", room);

            // GetSay separates lines with <br>, so splitting on it and dropping empty entries
            // leaves one entry per announcement, and the count of 2 shows nothing else was logged.
            var lines = chat.GetSay("Li", room).Split(new[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(2, lines.Length);
            // EndsWith leaves the start of each line unchecked, while the ampersand and angle
            // brackets of both arguments come back as HTML entities.
            Assert.EndsWith("<font color='red'>来自10.0.0.1&amp;的&lt;Li&gt;大驾光临</font>", lines[0]);
            Assert.EndsWith("<font color='red'>来自10.0.0.1&amp;的&lt;Li&gt;悄悄走了</font>", lines[1]);
        }

        [Fact]
        public void SayingToEveryoneHasNoTargetAndEncodesNameAndText()
        {
            As("Wang");
            // The target 大家 gives a line with no 对...说 part. The text "1 < 2 【x】〗" comes back as
            // "1 &lt; 2 x", so 【, 】 and 〗 are removed and < is encoded.
            chat.AddSay("<W>", "大家", "1 < 2 【x】〗", "black", "blue", "", room);
            chat.AddSay("Wang", "Li", "hi", "black", "blue", "", room);

            var say = chat.GetSay("Wang", room);

            Assert.Contains("<font color='blue'>&lt;W&gt;</font>说：<font color='black'>1 &lt; 2 x</font>", say);
            Assert.Contains("<font color='blue'>Wang</font>对Li说：<font color='black'>hi</font>", say);
        }

        [Fact]
        public void WhisperIsShownOnlyToItsSenderAndRecipient()
        {
            As("Wang");
            chat.AddPriSay("Wang", "Li", "secret", "gray", "blue", "", room);
            // The second whisper's names contain or extend the first pair's names. A reader
            // outside both whispers must see neither of them but still see the public line, and
            // the hyphenated recipient still gets its own whisper.
            chat.AddPriSay("Wang Wei", "li-2", "aside", "gray", "blue", "", room);
            chat.AddSay("Wang", "大家", "public", "black", "blue", "", room);
            const string whisper = "[悄悄]";

            Assert.Contains(whisper, chat.GetSay("Wang", room));
            As("Li");
            Assert.Contains(whisper, chat.GetSay("Li", room));
            Assert.Contains("对Li说：<font color='gray'>secret</font>", chat.GetSay("Li", room));
            As("Zhang");
            var third = chat.GetSay("Zhang", room);
            Assert.DoesNotContain("secret", third);
            Assert.DoesNotContain("aside", third);
            Assert.Contains("public", third);
            As("li-2");
            var hyphened = chat.GetSay("li-2", room);
            Assert.Contains(whisper, hyphened);
            Assert.Contains("对li-2说：<font color='gray'>aside</font>", hyphened);
        }

        [Fact]
        public void DeleteSayClearsTheRoomOnly()
        {
            As("Li");
            var other = room + "-other";
            chat.AddSay("Li", "大家", "stays", "black", "blue", "", other);
            chat.AddSay("Li", "大家", "goes", "black", "blue", "", room);

            // DeleteSay is given only the room id, and the second room, whose name starts with the
            // same id, keeps its line.
            chat.DeleteSay(room);

            Assert.Equal("", chat.GetSay("Li", room));
            Assert.Contains("stays", chat.GetSay("Li", other));
        }
    }
}
