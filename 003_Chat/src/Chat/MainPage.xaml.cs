/*
 * Start page of the Xamarin.Forms client: each button pushes its page, NewPage or JoinPage, onto
 * the navigation stack and hands it the typed name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        async void btn_new_Clicked(object sender, EventArgs e)
        {
            // A session always carries the user's name, so an empty name opens nothing.
            if (!String.IsNullOrEmpty(txt_name.Text))
            {
                await Navigation.PushAsync(new NewPage(txt_name.Text));
            }
        }

        async void btn_join_Clicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(txt_name.Text))
            {
                // Same empty-name guard as btn_new_Clicked, applied to the other page.
                await Navigation.PushAsync(new JoinPage(txt_name.Text));
            }
        }
    }
}
