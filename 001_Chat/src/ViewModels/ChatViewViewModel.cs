/*
 * View model for the chat view that adds nothing beyond BaseViewModel.
 */
namespace Chat.ViewModels
{
    public class ChatViewViewModel : BaseViewModel
    {
        public ChatViewViewModel()
        {
        }
    }
}
