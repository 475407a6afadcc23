namespace LanreDex.Helpers
{
    public interface ILogger
    {
        void Log(string message, string stackTrace, string source);
    }
}
