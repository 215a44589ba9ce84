// Stand-in for the HandyControl library: the contract between a dialog and its view model.
using System;

namespace HandyControl.Tools.Extension;

/// <summary>
/// Implemented by a dialog's view model (the DataContext of the dialog content). When the user
/// presses OK the view model calls <c>Close?.Invoke(result)</c>; on Cancel it calls
/// <c>Close?.Invoke(default)</c>. The dialog sets <see cref="Close"/> while it waits for a result.
/// </summary>
public interface IDialogResult<TResult>
{
    Action<TResult?>? Close { get; set; }
}
