/*
 * Shows a native three-button alert over the main activity and turns the user's choice into an
 * awaitable result. The method returns at once with an unfinished task, and that task completes
 * only when one of the buttons is tapped or the dialog is cancelled.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using LanreDex.Helpers;

namespace LanreDex.Droid.Helpers
{
    public class AndroidAlert : IAlert
    {
        public Task<string> Display(string title, string message, string firstButton, string secondButton, string cancel)
        {
            var taskCompletionSource = new TaskCompletionSource<string>();

            var alert = new AlertDialog.Builder(MainActivity.Instance);
            alert.SetTitle(title);
            alert.SetMessage(message);

            alert.SetPositiveButton(firstButton, (senderAlert, args) =>
            {
                // Each button completes the task with its own label, so callers can tell the
                // choices apart only if the three labels differ.
                taskCompletionSource.SetResult(firstButton);
            });

            alert.SetNegativeButton(secondButton, (senderAlert, args) =>
            {
                taskCompletionSource.SetResult(secondButton);
            });

            alert.SetNeutralButton(cancel, (senderAlery, args) =>
            {
                taskCompletionSource.SetResult(cancel);
            });

            Dialog dialog = alert.Create();
            dialog.CancelEvent += (senderDialog, args) =>
            {
                // TrySetResult rather than SetResult, so a cancel that comes after a result is
                // already set does not throw.
                taskCompletionSource.TrySetResult(cancel);
            };
            dialog.Show();

            return taskCompletionSource.Task;
        }
    }
}
