using System.Linq;

namespace RMLauncher.Pages.Login
{
    public enum LoginType
    {
        Phone,
        Email
    }

    public static class LoginTypeExtensions
    {
        /// <summary>
        /// The Lang key of what is wrong with the account for this type, or null when its form is right.
        /// </summary>
        public static string? CheckAccount(this LoginType type, string account)
        {
            if (type == LoginType.Phone)
                return account.Length != 11 || !account.All(char.IsDigit) ? "Lang.PleaseEnterValidPhoneNumber" : null;

            return account.Length == 0 || !account.Contains('@') ? "Lang.PleaseEnterValidEmail" : null;
        }
    }
}
