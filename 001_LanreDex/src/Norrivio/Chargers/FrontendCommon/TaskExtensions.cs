/*
 * Gives tasks a Forget extension whose empty body does nothing with the task.
 */
using System.Threading.Tasks;

namespace Norrivio.Chargers.FrontendCommon
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
        }
    }
}
