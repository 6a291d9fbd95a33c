/*
 * Email check as a string extension, using the pattern in ChatTextConstants.EmailRegexString.
 */
using System.Text.RegularExpressions;

namespace Chat.Helpers
{
	public static class StringHelpers
	{
		public static bool IsValidEmail(this string EmailAddress)
		{
			// A new Regex is built on every call. Success means the pattern matched somewhere in
			// the input.
			Regex regex = new Regex(ChatTextConstants.EmailRegexString);
			Match match = regex.Match(EmailAddress);

			return match.Success;
		}
	}
}
