using System;
using System.Windows.Input;
using HandyControl.Tools.Extension;

namespace RMLauncher.ViewModel
{
    /// <summary>
    /// Name and folder of a new project made from a demo scene; the result is null on cancel.
    /// </summary>
    public class DemoDialogViewModel : ViewModelBase, IDialogResult<DemoDialogViewModel.ResultInfo>
    {
        public class ResultInfo
        {
            public string Name { get; set; } = "";
            public string Folder { get; set; } = "";
        }

        private string _name = "";
        private string _folder = "";

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public string Folder
        {
            get => _folder;
            set => Set(ref _folder, value);
        }

        public Action<ResultInfo?>? Close { get; set; }

        public ICommand OkCommand => new RelayCommand(() => Close?.Invoke(new ResultInfo { Name = Name, Folder = Folder }));

        public ICommand CancelCommand => new RelayCommand(() => Close?.Invoke(null));
    }
}
