using System.Threading;

namespace LanreDex.Views
{
    public partial class FilterStationsView
    {
        /// <summary>
        /// Held while OnDisappearing writes the settings; the map and the list wait on it. It starts set.
        /// </summary>
        public static ManualResetEvent ConfirmChangesEvent { get; } = new ManualResetEvent(true);
        public static bool IsFilterChanged { get; set; }
    }
}
