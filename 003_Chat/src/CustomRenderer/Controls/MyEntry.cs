/*
 * Declares empty subclasses of the Xamarin.Forms entry and button controls that add no behaviour
 * and serve only as distinct types.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomRenderer.Controls
{
    public class MyEntry : Entry
    {
        public MyEntry() { }
    }
    public class MyButton : Button
    {
        public MyButton() { }
    }

    public class SendButton : Button
    {
        public SendButton() { }
    }

    public class DisconnectButton : Button
    {
        public DisconnectButton() { }
    }
}
