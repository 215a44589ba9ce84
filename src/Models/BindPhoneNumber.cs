using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RMLauncher.Models
{
    /// <summary>
    /// The account (phone number or e-mail) typed on a sign-in page, shared with its CaptchaControl.
    /// </summary>
    public class BindPhoneNumber : INotifyPropertyChanged
    {
        private string _phoneNumber = "";

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (_phoneNumber != value)
                {
                    _phoneNumber = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
