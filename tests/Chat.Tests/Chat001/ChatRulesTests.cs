/*
 * Unit tests for the chat library's pure rules: ChatMessageHelper's message-kind checks and HTML
 * stripping, the IsValidEmail extension, the typing checks on an advisor messages response, and
 * the property watchers and set-up tasks of ChatViewViewModel. Question builds a multiple-choice
 * bot message with an optional action and reasons. Kinds maps each helper check to one letter, so
 * a single string shows every kind that matched.
 */
using Chat;
using Chat.Helpers;
using Chat.Models;
using Chat.ViewModels;
using Xunit;

namespace Chat.Tests.Chat001;

public class ChatRulesTests
{
    static BotMessage Question(BotAction? action = null, ChatReasonsResponse? reasons = null) =>
        new() { IsMultipleChoiceQuestion = true, action = action, ChatReasons = reasons };

    /// <summary>
    /// Letters come in the fixed order R, S, O, P, T. For example, a question with the options Yes
    /// and No gives "T", and a message that matches nothing gives "".
    /// </summary>
    static string Kinds(BotMessage m) => string.Concat(
        ChatMessageHelper.IsChatReasonsMessage(m) ? "R" : "", ChatMessageHelper.IsNearestStoresMessage(m) ? "S" : "",
        ChatMessageHelper.IsOrderListMessage(m) ? "O" : "", ChatMessageHelper.IsPillsMessage(m) ? "P" : "",
        ChatMessageHelper.IsOptionMessage(m) ? "T" : "");

    [Fact]
    public void MessageHelperTellsEachKindApartAndNeedsAQuestionWithChoices()
    {
        Assert.Equal("R", Kinds(Question(reasons: new() { ChatReason = new() { new ChatReason { Reason = "Orders" } } })));
        Assert.Equal("S", Kinds(Question(new() { NearestStores = new() { Stores = new() { "High Street" } } })));
        Assert.Equal("O", Kinds(Question(new() { OrderList = new() { new OrderList { OrderNumber = "1" } } })));
        Assert.Equal("P", Kinds(Question(new() { pillButtons = new() { new PillButton { text = "Yes" } } })));
        Assert.Equal("T", Kinds(Question(new() { options = new() { "Yes", "No" } })));
        // An empty options list does not count as an option message. A message that is not flagged
        // as a multiple-choice question matches no kind, even when it has options.
        Assert.Equal("", Kinds(Question(new() { options = new() })));
        Assert.Equal("", Kinds(new BotMessage { action = new() { options = new() { "Yes" } } }));
        // Tags are removed while entities are left as they are, so "<b>a</b> &amp; <br/>b" becomes
        // "a &amp; b".
        Assert.Equal("a &amp; b", ChatMessageHelper.StringHtmlRemoval("<b>a</b> &amp; <br/>b"));
    }

    [Theory]
    [InlineData("jo.smith@example.co.uk", true)]
    [InlineData("jo-smith@example.com", true)]
    [InlineData("jo smith@example.com", false)]
    [InlineData("jo@example", false)]
    [InlineData("jo@example.company", true)]
    [InlineData("@example.com", false)]
    public void IsValidEmail(string email, bool valid)
    {
        Assert.Equal(valid, email.IsValidEmail());
    }

    /// <summary>
    /// Builds a response with one members message whose changed members carry the given typing
    /// flags. No flags gives an empty member list, which satisfies neither check.
    /// </summary>
    static AdvisorChatGetMessagesResponse Typing(params bool[] typing)
    {
        var members = new AdvisorChatMembersMessage();
        foreach (var t in typing)
            members.ChatMembersChanged.Add(new AdvisorChatMember { IsTyping = t });
        var response = new AdvisorChatGetMessagesResponse();
        response.ChatMembersMessage.Add(members);
        return response;
    }

    [Fact]
    public void TypingChecksLookAtEveryChangedMember()
    {
        Assert.True(Typing(true).StartedTyping());
        Assert.False(Typing(true).StoppedTyping());
        Assert.True(Typing(false).StoppedTyping());
        // With one member stopping and one starting, both checks are true, so each looks at every
        // changed member, not just the first.
        Assert.True(Typing(false, true).StartedTyping() && Typing(false, true).StoppedTyping());
        Assert.False(Typing().StartedTyping() || Typing().StoppedTyping());
    }

    [Fact]
    public void WatchersRunInOrderPerNameUntilUnwatchedOrCleared()
    {
        var model = new ChatViewViewModel();
        var calls = new List<string>();
        Action first = () => calls.Add("first"), second = () => calls.Add("second");
        model.WatchProperty("IsBusy", first);
        model.WatchProperty("IsBusy", second);
        // The same action registered twice runs twice, in registration order. Setting IsBusy also
        // fires the watchers of IsNotBusy.
        model.WatchProperty("IsBusy", first);
        model.WatchProperty("IsNotBusy", () => calls.Add("not busy"));
        model.IsBusy = true;
        Assert.Equal(new[] { "first", "second", "first", "not busy" }, calls);

        calls.Clear();
        // Unwatching removes every registration of that action, both entries for first, and
        // unwatching an unknown name does nothing.
        model.UnwatchProperty("IsBusy", first);
        model.UnwatchProperty("Unknown", second);
        model.IsBusy = false;
        Assert.Equal(new[] { "second", "not busy" }, calls);

        calls.Clear();
        // ClearWatchers drops the watchers of every property name at once.
        model.ClearWatchers();
        model.IsBusy = true;
        Assert.Empty(calls);
    }

    [Fact]
    public void BaseSetUpTasksAreAlreadyDone()
    {
        var model = new ChatViewViewModel();
        // The base set-up methods return tasks that have already completed.
        Assert.True(model.InitAsync().IsCompleted && model.PrepareForRecycle().IsCompleted && model.PrepareForReUse().IsCompleted);
    }
}
