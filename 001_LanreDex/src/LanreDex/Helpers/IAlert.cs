/*
 * Declares a platform dialog with three buttons that returns a string result.
 */
using System.Threading.Tasks;

namespace LanreDex.Helpers
{
    public interface IAlert
    {
        Task<string> Display(string title, string message, string firstButton, string secondButton, string cancel);
    }
}
