/*
 * Declares asynchronous text-file storage for logs by file name: listing, checking, loading,
 * deleting, and saving with optional change, error and request details.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanreDex.Helpers
{
    public interface ILogManager
    {
        Task DeleteAsync(string filename);
        Task<bool> ExistsAsync(string filename);
        Task<IEnumerable<string>> GetFilesAsync();
        Task<string> LoadTextAsync(string filename);
        Task SaveTextAsync(string filename, string text, string changes = null, bool isError = false, bool? isRequest = false);
    }
}
