using System;
using System.Windows.Input;
using HandyControl.Tools.Extension;

namespace RMLauncher.ViewModel
{
    /// <summary>
    /// The text to edit; the dialog's result is the edited text, null on cancel.
    /// </summary>
    public class EditDialogViewModel : ViewModelBase, IDialogResult<string>
    {
        private string _message = "";

        public string Message
        {
            get => _message;
            set => Set(ref _message, value);
        }

        public Action<string?>? Close { get; set; }

        public ICommand OkCommand => new RelayCommand(() => Close?.Invoke(Message));

        public ICommand CancelCommand => new RelayCommand(() => Close?.Invoke(null));
    }
}
