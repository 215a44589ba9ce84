using System.Linq;
using System.Windows;
using HandyControl.Controls;
using RMLauncher.Langs;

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

        /// <summary>
        /// Gives the account box the title and placeholder of this type.
        /// </summary>
        public static void SetAccountHints(this LoginType type, DependencyObject accountBox)
        {
            var phone = type == LoginType.Phone;
            TitleElement.SetTitle(accountBox, Lang.Text(phone ? "Lang.PhoneNumber" : "Lang.Email"));
            InfoElement.SetPlaceholder(accountBox, Lang.Text(phone ? "Lang.EnterPhoneNumber" : "Lang.EnterEmailAddress"));
        }
    }
}
