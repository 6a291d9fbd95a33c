using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ChatCliente;
using Xunit;
using static ChatClienteTests.Ui;

namespace ChatClienteTests
{
    // One test a job of the agent client, through MainForm against the stand-in server.
    [Collection("agent")]
    public class JobTests
    {
        readonly AgentServerFixture srv;
        public JobTests(AgentServerFixture srv) { this.srv = srv; }

        static LoginForm LoginAs(MainForm f, string email, string password)
        {
            var lf = new LoginForm(Get<Config>(f, "cfg"));
            lf.TServer.Text = AgentServerFixture.Url; lf.TEmail.Text = email; lf.TPass.Text = password;
            Call(f, "OnLoginClick", lf);
            Until(() => lf.BOk.Enabled);
            return lf;
        }

        [Fact]
        public void SignInShowsWrongPasswordAsksTheCodeAndIsRememberedAtTheNextStart()
        {
            var f = Open("luis@example.com", "luis123");
            try
            {
                Assert.Equal("Correo o contraseña incorrectos.", LoginAs(f, "ana@example.com", "mal").LErr.Text);
                OnDialog(d => d.Text == "Código de verificación" && srv.Output.Contains("Para: ana@example.com"),
                    d => { Find<TextBox>(d).First().Text = Regex.Matches(srv.Output, @"Tu código es (\d+)").Cast<Match>().Last().Groups[1].Value; d.DialogResult = DialogResult.OK; });
                var lf = LoginAs(f, "ana@example.com", "ana123");
                Assert.Equal(DialogResult.OK, lf.DialogResult);
                Assert.Equal("Ana", U.S(Get<Dictionary<string, object>>(f, "me"), "name"));
            }
            finally { Quit(f); }
            var again = new MainForm(false);
            again.Show();
            try { Until(() => Get<Dictionary<string, object>>(again, "me") != null); Assert.Equal("Ana", U.S(Get<Dictionary<string, object>>(again, "me"), "name")); }
            finally { Quit(again); }
        }

        [Fact]
        public void NewChatRingsLaterSilencesItAndAnswerTakesIt()
        {
            var f = Open("luis@example.com", "luis123");
            try
            {
                long id = AgentServerFixture.Customer("Ringo", "¿Hay alguien?");
                var ring = Get<RingForm>(f, "ringForm");
                Until(() => Get<HashSet<long>>(f, "ringing").Contains(id) && ring.Visible);
                Assert.True(Get<Timer>(f, "trayBlink").Enabled);
                Call(ring.LLater, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(ring.LLater.Links[0]));
                Assert.False(ring.Visible);
                Assert.True(Get<DateTime>(f, "snoozeUntil") > DateTime.Now.AddMinutes(1));
                Set(f, "snoozeUntil", DateTime.MinValue);
                Call(f, "UpdateRinging");
                ring.BAnswer.PerformClick();
                Until(() => Get<long>(f, "activeId") != 0 && !Get<HashSet<long>>(f, "ringing").Any());
                Assert.Equal("mine", Call(f, "GroupOf", Convs(f)[Get<long>(f, "activeId")]));
            }
            finally { Quit(f); }
        }
    }
}
