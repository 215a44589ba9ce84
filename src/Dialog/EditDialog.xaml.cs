using System.Windows.Controls;

namespace RMLauncher.Dialog
{
    /// <summary>
    /// The view of EditDialogViewModel.
    /// </summary>
    public partial class EditDialog : UserControl
    {
        public EditDialog()
        {
            InitializeComponent();
        }
    }
}
