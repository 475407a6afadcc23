using Xamarin.Forms;

namespace LanreDex.Controls
{
    /// <summary>
    /// The date picker that RegNextPage, ReportsPage, StatisticAndHistory and PaymentArchivePage
    /// place under their date labels; the app uses only the DatePicker members.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
    }
}
