// Stand-in for the Android app that hosts the chat library: it does the app's part from the terminal and no more.
// Usage: ChatHost [hub url, default http://127.0.0.1:5084/] [offline message]
// A typed line goes into the chat's text box and is sent; /close presses the close button, /pick N taps choice N of
// the newest question, /tap taps the minimised banner, /back is the back button, 1 or 2 (or a button's text) answers
// a dialog, /quit ends.
using System;
using ChatHost;

var screen = new HostScreen(args.Length > 0 ? args[0] : "http://127.0.0.1:5084/", args.Length > 1 ? args[1] : null, Console.WriteLine);
string line;
while ((line = Console.ReadLine()) != null && line != "/quit")
    screen.Type(line);
