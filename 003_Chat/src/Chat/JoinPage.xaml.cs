/*
 * Shows the name passed in whenever the page appears and, on a valid connect click, opens a modal
 * SessionPage with the entered id, name and password.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JoinPage : ContentPage
    {
        private string name { get; set; }
        private string sessionid { get; set; }
        public JoinPage(string str_name)
        {
            InitializeComponent();
            name = str_name;
        }

        public void setNewSession()
        {
            lbl_name.Text = "Name: " + name;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            setNewSession();
        }

        private async void btn_connect_Clicked(object sender, System.EventArgs e)
        {
            int temp;
            // The click is silently ignored unless the password is non-empty and the id is
            // non-empty, under 30 characters and parses as an int, so "12a" does nothing.
            if (!string.IsNullOrEmpty(txt_password.Text) && !string.IsNullOrEmpty(txt_id.Text) && txt_id.Text.Length < 30 && int.TryParse(txt_id.Text, out temp))
            {
                await Navigation.PushModalAsync(new SessionPage(txt_id.Text, name, txt_password.Text));
            }
        }
    }
}
