/*
 * Returns whether a trimmed email string is valid: null input and a trailing dot fail, and so does
 * any exception from parsing.
 */
namespace Ticketing.Core.ApplicationServices
{
	public static class SimpleEmailAddressValidator
	{
		public static bool TestIfEmailIsValid(string? email)
		{
			string? emailToTest = email?.Trim();

			if (emailToTest == null || emailToTest.EndsWith('.'))
			{
				return false;
			}

			try
			{
				System.Net.Mail.MailAddress mailAddress = new(emailToTest);

				// Parsing may succeed yet yield a different Address, as with a display-name form,
				// which still fails.
				return (mailAddress.Address == emailToTest);
			}
			catch
			{
				return false;
			}
		}
	}
}
