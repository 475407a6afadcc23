/*
 * Value type that bundles a notification's id, title, text, extra lines and top text; it is copied
 * on assignment.
 */
namespace LanreDex.Helpers
{
    public struct NotificationArgs
    {
        public int Id { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }

        public string[] Lines { get; set; }

        public string TopText { get; set; }
    }
}
