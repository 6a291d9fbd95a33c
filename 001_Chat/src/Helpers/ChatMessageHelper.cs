/*
 * Pure checks on bot messages plus an HTML-tag stripper. Each Is...Message check requires
 * IsMultipleChoiceQuestion and a non-empty list of its own kind. A message can pass more than one
 * check, since none of them excludes the others.
 */
using System;
using System.Text.RegularExpressions;
using Chat.Models;

namespace Chat.Helpers
{
	public static class ChatMessageHelper
	{
		public static bool IsChatReasonsMessage(BotMessage botMessage)
		{
			return botMessage.IsMultipleChoiceQuestion && botMessage?.ChatReasons != null && botMessage?.ChatReasons?.ChatReason.Count > 0;
		}

		public static bool IsNearestStoresMessage(BotMessage botMessage)
		{
			return botMessage.IsMultipleChoiceQuestion && botMessage?.action?.NearestStores != null && botMessage?.action?.NearestStores.Stores.Count > 0;
		}

		public static bool IsOrderListMessage(BotMessage botMessage)
		{
			return botMessage.IsMultipleChoiceQuestion && botMessage?.action?.OrderList != null && botMessage?.action?.OrderList.Count > 0;
		}

		public static bool IsPillsMessage(BotMessage botMessage)
		{
			return botMessage.IsMultipleChoiceQuestion && botMessage?.action?.pillButtons != null && botMessage?.action?.pillButtons.Count > 0;
		}

		public static bool IsOptionMessage(BotMessage botMessage)
		{
			return botMessage.IsMultipleChoiceQuestion && botMessage?.action?.options != null && botMessage?.action?.options.Count > 0;
		}

        /// <summary>
        /// Removes every run from '&lt;' to the next '&gt;', so "&lt;b&gt;Hi&lt;/b&gt; there"
        /// becomes "Hi there". A '&lt;' with no closing '&gt;' is kept, and a null value makes
        /// Regex.Replace throw.
        /// </summary>
        public static string StringHtmlRemoval(string value)
        {
            return Regex.Replace(value, @"<[^>]*>", String.Empty);
        }
    }
}
