/*
 * Reads and writes log files in the app's private files directory. All file names are resolved
 * against that one directory. SaveTextAsync wraps each entry in a header with its type and local
 * time, and appends it to the file, creating the file when it does not exist yet. The other
 * methods do their work synchronously and return completed tasks.
 */
using System.IO;
using System.Threading.Tasks;
using LanreDex.Helpers;
using System.Linq;
using Android.OS;
using System.Collections.Generic;
using Android.App;
using System;
using static Android.OS.Environment;

namespace LanreDex.Droid.Helpers
{
    public class LogManager : ILogManager
    {
        public Task DeleteAsync(string filename)
        {
            // File.Delete does not throw when the file is missing, so deleting twice is harmless.
            File.Delete(GetFilePath(filename));
            return Task.FromResult(true);
        }

        public Task<bool> ExistsAsync(string filename)
        {
            string filepath = GetFilePath(filename);
            bool exists = File.Exists(filepath);

            return Task.FromResult(exists);
        }

        public Task<IEnumerable<string>> GetFilesAsync()
        {
            // Enumeration is deferred, so the directory is read only when the caller iterates the
            // result.
            IEnumerable<string> files = Directory.EnumerateFiles(GetDocsPath()).Select(filepath => Path.GetFileName(filepath));

            return Task.FromResult(files);
        }

        public async Task<string> LoadTextAsync(string filename)
        {
            string path = GetFilePath(filename);
            // Throws FileNotFoundException when the file is missing. Callers can check ExistsAsync
            // first.
            using (StreamReader reader = File.OpenText(path))
            {
                var text = await reader.ReadToEndAsync();
                return text;
            }
        }

        public async Task SaveTextAsync(string filename, string text, string changes = null, bool isError = false, bool? isRequest = false)
        {
            var date = DateTime.Now.ToString() + "\n";
            // isRequest true gives "Request", false gives "Response" and null gives "Error", and
            // isError then forces "Error" whatever isRequest is.
            string type = isRequest == true ? "Request" : isRequest == false ? "Response" : "Error";
            if (isError)
            {
                type = "Error";
            }
            // Only requests and responses carry the changes text. For example, isRequest true with
            // changes "login" gives the header "Type: Request (login)" followed by the date line
            // and the text.
            if (type != "Error")
            {
                type += $" ({changes})\n";
            }
            else
            {
                type += "\n";
            }
            string formattedText = System.Environment.NewLine + System.Environment.NewLine + $"Type: {type}" + $"Date: {date}" + $"{text}" + System.Environment.NewLine + System.Environment.NewLine;

            string filepath = GetFilePath(filename);

            // Checks for the log file itself, and the result decides whether to append or create.
            bool folderExists = await ExistsAsync(filename);
            if (folderExists)
            {
                using (StreamWriter writer = File.AppendText(filepath))
                {
                    await writer.WriteAsync(formattedText);
                }
            }
            else
            {
                using (StreamWriter writer = File.CreateText(filepath))
                {
                    await writer.WriteAsync(formattedText);
                }
            }
        }

        public string GetFilePath(string filename) => Path.Combine(GetDocsPath(), filename);

        public string GetDocsPath() => Application.Context.FilesDir.AbsolutePath;
    }
}
