namespace Chat.Interfaces
{
    /// <summary>
    /// The banner shown while the chat is minimised.
    /// </summary>
    public interface INotificationView
    {
        void Show();
        void Hide();
    }
}
