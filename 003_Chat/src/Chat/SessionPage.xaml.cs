/*
 * Runs one encrypted chat session over a websocket relay and shows its messages in a list. The
 * constructor encrypts the user name with the session password and opens the socket. Each open
 * sends a join record; after that, outgoing text is encrypted before sending and incoming records
 * are decrypted before display. All changes to the message list and button are posted to the main
 * thread, and the close button's text is the page's only record of whether it is connected.
 */
using CustomRenderer.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using WebSocket4Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionPage : ContentPage
    {

        /// <summary>
        /// Address of the websocket relay; whoever starts the app points it at the relay it should use.
        /// </summary>
        public static string Server { get; set; } = "ws://websocket.example:8080";

        /// <summary>
        /// Bound as the list's ItemsSource, so every Add is posted to the main thread instead of
        /// run on the socket's event thread.
        /// </summary>
        public ObservableCollection<Message> Messages { get; set; } = new ObservableCollection<Message>();

        /// <summary>
        /// Created once in the constructor and reused by every reconnect from btn_close_Clicked.
        /// </summary>
        WebSocket ws;

        /// <summary>
        /// Holds the output of crypto.Encrypt, not the plain name, and is sent unchanged in every
        /// join and message.
        /// </summary>
        string username;
        string session_id;
        string password_f;

        public SessionPage(string sessionID, string pusername, string ppassword)
        {
            InitializeComponent();

            lbl_name.Text = "Name: " + pusername;
            lbl_id.Text = "Session ID: " + sessionID;

            session_id = sessionID;
            password_f = ppassword;
            username = crypto.Encrypt(pusername, password_f);

            lst_messages.ItemsSource = Messages;
            // Each row is a bold User header above a rounded frame holding Text, both bound by
            // property name on Message.
            lst_messages.ItemTemplate = new DataTemplate(() =>
            {

                Label l =  new Label
                {
                    Padding = 5,
                    Margin = new Thickness(0, 0, 0, 0),
                    FontSize = 25,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.LightGreen
                };
                l.SetBinding(Label.TextProperty, "User");
                l.HorizontalOptions = LayoutOptions.Start;

                Label l2 =  new Label
                {
                    FontSize = 23
                };
                l2.SetBinding(Label.TextProperty, "Text");
                l2.TextColor = Color.LightBlue;

                Frame frame = new Frame
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = 15,
                    BackgroundColor = Color.DarkBlue,
                    BorderColor = Color.Black,
                    Content = l2
                };


                Grid g = new Grid();

                g.Children.Add(new StackLayout
                    {
                        Children =
                        {
                            l,
                            frame
                        }
                    }
                );

                return g;
            });

            // A failure here is shown as a Server row rather than thrown out of the constructor.
            try
            {
                ws = new WebSocket(Server);

                ws.Opened += wsopened;
                ws.MessageReceived += wsmessage;
                ws.Error += wserror;
                ws.Closed += wsclosed;

                ws.Open();
            }
            catch (Exception e)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Messages.Add(new Message()
                    {
                        User = "Server",
                        Text = e.Message
                    });
                });
            }

        }

        void wsopened(object sender, EventArgs e)
        {
            // The join record has username and key but no message field, and it is sent again on
            // every reopen.
            ws.Send(JsonConvert.SerializeObject(new { username = username, key = session_id }));
        }

        void wsmessage(object sender, MessageReceivedEventArgs e)
        {

            // Expects a JSON record whose username and message fields were both encrypted with
            // this session's password.
            jsonmessage jm = JsonConvert.DeserializeObject<jsonmessage>(e.Message);
            string muser = crypto.Decrypt(jm.username, password_f);
            string mmessage = crypto.Decrypt(jm.message, password_f);

            // The time is taken locally on receipt, so a row's header reads like "At <local time>
            // <name> says:", in the format of the current culture.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Messages.Add(new Message()
                {
                    User = "At " + DateTime.Now.ToLongTimeString() + " " + muser + " says:",
                    Text = mmessage
                });
            });
        }

        private void btn_send_Clicked(object sender, EventArgs e)
        {
            string text = txt_input.Text;
            // Null or empty input sends nothing and leaves the box as it is.
            if (!string.IsNullOrEmpty(text))
            {

                // The name is already encrypted; only the text is encrypted here, and every send
                // repeats the session key.
                string s = JsonConvert.SerializeObject(new { username = username, message = crypto.Encrypt(text, password_f), key = session_id });

                // The box is cleared before Send, so the typed text is gone even if sending
                // throws.
                txt_input.Text = "";
                ws.Send(s);
            }
        }

        void wserror(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Errors on a live connection leave the button at DISCONNECT; it flips only when
                // the socket is already closing or closed.
                if (btn_close.Text == "DISCONNECT")
                {
                    if (ws.State == WebSocketState.Closed || ws.State == WebSocketState.Closing)
                    {
                        btn_close.Text = "CONNECT";
                    }

                }

                Messages.Add(new Message()
                {
                    User = "Server",
                    Text = e.Exception.Message
                });
            });
        }

        void wsclosed(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Messages.Add(new Message()
                {
                    User = "Server",
                    Text = "Connection closed"
                });

                // Also runs after a user disconnect, when btn_close_Clicked has already set
                // CONNECT, so the check then does nothing.
                if (btn_close.Text == "DISCONNECT")
                {
                    if (ws.State == WebSocketState.Closed || ws.State == WebSocketState.Closing)
                    {
                        btn_close.Text = "CONNECT";
                    }

                }
            });
        }

        private void btn_close_Clicked(object sender, EventArgs e)
        {
            // DISCONNECT means the socket was opened or is opening; CONNECT means it was closed.
            if (btn_close.Text == "DISCONNECT")
            {
                ws.Close();
                btn_close.Text = "CONNECT";
            }
            else
            {
                // The socket keeps the local port of its last connection and would bind it again.
                ws.LocalEndPoint = null;
                // Open returns before the connection is made, so the button shows DISCONNECT at
                // once; if the connection then fails, the error or closed handler sets it back.
                ws.Open();
                btn_close.Text = "DISCONNECT";
            }
        }
    }
}
