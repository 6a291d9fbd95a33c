using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Chat.Helpers;
using Chat.Models;
using Microsoft.AspNet.SignalR.Client;

namespace Chat
{
    /// <summary>
    /// The chat itself, shared by every chat screen of the process: the connection to the hub, the steps before an
    /// advisor joins (name, email, reason) and the messages the screen lists. Messages outlives the screens, so a
    /// minimised chat comes back as it was; only CloseViewAsync ends the session and clears it.
    /// </summary>
    public static class ChatDataContext
    {
        enum ChatStep { None, Name, Email, Reason, Live }

        static HubConnection hubConnection;
        static IHubProxy chatsonHub;
        static ChatStep step;
        static string userName;
        static string chatInteractionId;
        static BotMessage typingMessage;

        public static string MobileAppDeviceType;
        public static string offlineMessage;
        public static string hubConnectionUrl;
        public static bool IsMinimised;
        public static Action<StateChange> ChatStatusUpdate;

        public static ObservableCollection<BotMessage> Messages { get; } = new ObservableCollection<BotMessage>();

        /// <summary>
        /// Runs on every start of a chat screen. The first connects to the hub and asks whether the chat is open;
        /// later ones keep the session and only tell the new screen the connection's state.
        /// </summary>
        public static async Task InitializeAsync(string mobileAppDevice)
        {
            IsMinimised = false;
            ChatService.NotificationviewContainer?.Hide();

            if (hubConnection != null)
            {
                // After the screen has resumed, so its spinner goes away again.
                await Task.Yield();
                ChatStatusUpdate?.Invoke(new StateChange(hubConnection.State, hubConnection.State));
                return;
            }

            hubConnection = new HubConnection(hubConnectionUrl);
            chatsonHub = hubConnection.CreateHubProxy(ChatTextConstants.ChatsonHubTitle);
            hubConnection.StateChanged += OnStateChanged;
            chatsonHub.On<ChatLongestWaitTimeResponse>(ChatTextConstants.OnIsChatAvailable, OnChatAvailable);
            chatsonHub.On<string>(ChatTextConstants.OnChatUserInfoSave, OnChatUserInfoSave);
            chatsonHub.On<ChatReasonsResponse>(ChatTextConstants.OnChatReasons, reasons => Messages.Add(new BotMessage(reasons)));
            chatsonHub.On<AdvisorChatGetMessagesResponse>(ChatTextConstants.OnChatInitiate, OnAdvisorResponse);
            chatsonHub.On<AdvisorChatGetMessagesResponse>(ChatTextConstants.ChatsonResponse, OnAdvisorResponse);
            chatsonHub.On<AdvisorChatGetMessagesResponse>(ChatTextConstants.TypingStatusChange, OnTypingStatusChange);

            await hubConnection.Start();
            await chatsonHub.Invoke(ChatTextConstants.ChatAvailable, new ChatAvailableParam { Department = ChatTextConstants.EnquiresDepartment, MobileAppDevice = mobileAppDevice });
        }

        /// <summary>
        /// Shows the user's text and answers the step the chat is at: the name, the email (a bad one is asked
        /// again), a typed reason (the question's choices are asked for) or a message to the advisor.
        /// </summary>
        public static async Task SubmitTextMessageAsync(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || step == ChatStep.None)
                return;

            var message = new BotMessage { Text = text, isUserMessage = true, createdAt = DateTime.Now, ChatInteractionId = chatInteractionId };
            Messages.Add(message);

            switch (step)
            {
                case ChatStep.Name:
                    userName = text;
                    step = ChatStep.Email;
                    AddBotMessage(ChatTextConstants.ChatGetEmailText);
                    break;

                case ChatStep.Email:
                    if (!text.IsValidEmail())
                    {
                        AddBotMessage(ChatTextConstants.InvalidEmailAddress);
                        break;
                    }
                    step = ChatStep.Reason;
                    if (!await InvokeAsync(ChatTextConstants.SendChatUserInformation, userName, text))
                        step = ChatStep.Email;
                    break;

                case ChatStep.Reason:
                    AddBotMessage(ChatTextConstants.MultipleChoiceQuestions);
                    break;

                case ChatStep.Live:
                    await InvokeAsync(ChatTextConstants.SendMessageMethod, message);
                    break;
            }
        }

        /// <summary>
        /// Answers a question with one of its choices, once. A chat reason starts the live chat with the advisor.
        /// </summary>
        public static async Task SelectOptionAsync(BotMessage question, string option)
        {
            if (question.SelectionConfirmed)
                return;
            question.SelectionConfirmed = true;

            var reason = question.ChatReasons?.ChatReason?.FirstOrDefault(r => r.Reason == option);
            if (reason != null)
            {
                reason.Selected = true;
                step = ChatStep.Live;
            }

            await SubmitTextMessageAsync(option);
        }

        public static void ReadAllMessages()
        {
            foreach (var message in Messages.ToList())
                message.ReadMessage();
        }

        /// <summary>
        /// The screen goes, the session stays and the banner shows.
        /// </summary>
        public static void MinimizeView()
        {
            ChatStatusUpdate = null;
            ChatService.NotificationviewContainer?.Show();
        }

        /// <summary>
        /// Ends the session: the connection is stopped without reporting it and the chat starts afresh next time.
        /// </summary>
        public static async Task CloseViewAsync()
        {
            var connection = hubConnection;
            hubConnection = null;
            chatsonHub = null;
            ChatStatusUpdate = null;
            step = ChatStep.None;
            userName = null;
            chatInteractionId = null;
            typingMessage = null;
            Messages.Clear();

            if (connection != null)
            {
                connection.StateChanged -= OnStateChanged;
                await Task.Run(() => connection.Stop());
                connection.Dispose();
            }
        }

        static void OnStateChanged(StateChange change)
        {
            ChatStatusUpdate?.Invoke(change);

            if (change.NewState == ConnectionState.Disconnected)
            {
                RemoveTypingMessage();
                step = ChatStep.None;
                AddBotMessage(ChatTextConstants.ChatUnavailableText);
            }
        }

        static void OnChatAvailable(ChatLongestWaitTimeResponse response)
        {
            if (response.IsChatAvailable)
            {
                step = ChatStep.Name;
                AddBotMessage(ChatTextConstants.ChatGetNameText);
            }
            else
            {
                Messages.Add(new BotMessage(new ChatAvailable { MessageText = offlineMessage }));
            }
        }

        static void OnChatUserInfoSave(string interactionId)
        {
            chatInteractionId = interactionId;
            _ = InvokeAsync(ChatTextConstants.ChatReasonsMethod);
        }

        /// <summary>
        /// Shows each advisor message and acknowledges it; a member leaving ends the chat.
        /// </summary>
        static void OnAdvisorResponse(AdvisorChatGetMessagesResponse response)
        {
            foreach (var advisorMessage in response.ChatContentsMessage.SelectMany(c => c.MessagesAdded))
            {
                RemoveTypingMessage();
                Messages.Add(new BotMessage { Text = advisorMessage.Text, MemberType = advisorMessage.ChatMember.ChatMemberType, ChatInteractionId = chatInteractionId, createdAt = advisorMessage.Timestamp });
                _ = chatsonHub?.Invoke(ChatTextConstants.AcknowledgeAgentMessage, chatInteractionId);
            }

            foreach (var member in response.ChatMembersMessage.SelectMany(m => m.ChatMembersRemoved))
            {
                RemoveTypingMessage();
                step = ChatStep.None;
                AddBotMessage(member.DisplayName + " " + ChatTextConstants.LeftConversationMessages);
                AddBotMessage(ChatTextConstants.ChatCloseMessage);
            }
        }

        /// <summary>
        /// One typing message stands in the list while anyone types.
        /// </summary>
        static void OnTypingStatusChange(AdvisorChatGetMessagesResponse response)
        {
            if (response.StartedTyping())
            {
                if (typingMessage == null)
                {
                    typingMessage = new BotMessage { Text = ChatTextConstants.TypingText, IsTypingIdentifier = true };
                    Messages.Add(typingMessage);
                }
            }
            else if (response.StoppedTyping())
            {
                RemoveTypingMessage();
            }
        }

        static void RemoveTypingMessage()
        {
            if (typingMessage != null)
                Messages.Remove(typingMessage);
            typingMessage = null;
        }

        static void AddBotMessage(string text)
        {
            Messages.Add(new BotMessage { Text = text, createdAt = DateTime.Now });
        }

        /// <summary>
        /// Calls the hub; a call that fails is reported to the user as not sent.
        /// </summary>
        static async Task<bool> InvokeAsync(string method, params object[] args)
        {
            try
            {
                await chatsonHub.Invoke(method, args);
                return true;
            }
            catch (Exception)
            {
                AddBotMessage(ChatTextConstants.ChatMessageNotSentText);
                return false;
            }
        }
    }
}
