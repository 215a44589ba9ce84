// Stand-in for the HandyControl library: extension methods that configure a dialog and await its result.
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension;

public static class DialogExtension
{
    /// <summary>Calls <paramref name="configure"/> with the content's DataContext if it is a <typeparamref name="TContext"/>.</summary>
    public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
    {
        if (dialog.Content is FrameworkElement { DataContext: TContext context })
            configure(context);
        return dialog;
    }

    /// <summary>
    /// Completes with the value the content's DataContext (an <see cref="IDialogResult{TResult}"/>) passes to
    /// <c>Close</c>, then closes the dialog; completes with default if the dialog closes any other way.
    /// </summary>
    public static Task<TResult?> GetResultAsync<TResult>(this Dialog dialog)
    {
        var completion = new TaskCompletionSource<TResult?>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (dialog.IsClosed)
        {
            completion.SetResult(default);
            return completion.Task;
        }

        var source = (dialog.Content as FrameworkElement)?.DataContext as IDialogResult<TResult>;
        if (source != null)
        {
            source.Close = result =>
            {
                completion.TrySetResult(result);
                if (dialog.Dispatcher.CheckAccess())
                    CloseDialog(dialog);
                else
                    dialog.Dispatcher.InvokeAsync(() => CloseDialog(dialog));
            };
        }

        dialog.Closed += (_, _) =>
        {
            if (source != null)
                source.Close = null;
            completion.TrySetResult(default);
        };
        return completion.Task;
    }

    private static void CloseDialog(Dialog dialog)
    {
        if (!dialog.IsClosed)
            dialog.Close();
    }
}
