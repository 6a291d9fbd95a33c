/*
 * Each time the page appears, it draws a new five-digit session id from a cryptographic generator
 * and shows it with the name. Connecting passes the id, name and password to a modal session page.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPage : ContentPage
    {
        string name { get; set; }
        string sessionid { get; set; }

        public NewPage(String str_name)
        {
            InitializeComponent();
            this.name = str_name;
        }

        public void setNewSession()
        {
            StringBuilder sb = new StringBuilder(5);
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < 5; i++)
                {
                    sb.Append(NextDigit(rng));
                }
            }
            this.sessionid = sb.ToString();

            lbl_id.Text = "Id: " + this.sessionid;
            lbl_name.Text = "Name: " + this.name;
        }

        private static int NextDigit(RandomNumberGenerator rng)
        {
            byte[] b = new byte[1];
            // Bytes 250–255 are drawn again, so each digit 0–9 comes from exactly 25 byte values
            // and all digits are equally likely.
            do
            {
                rng.GetBytes(b);
            } while (b[0] >= 250);
            return b[0] % 10;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so returning from the session page replaces the id.
            setNewSession();
        }

        async void btn_connect_Clicked(System.Object sender, System.EventArgs e)
        {
            // With no password entered, the click does nothing.
            if (!String.IsNullOrEmpty(txt_password.Text))
            {
                await this.Navigation.PushModalAsync(new SessionPage(sessionid, name, txt_password.Text));
            }
        }
    }
}
