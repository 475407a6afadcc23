using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class CustomPicker : Picker
    {
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only SelectedIndex changes trigger a re-measure; other properties skip that layout
            // pass.
            if (propertyName == SelectedIndexProperty.PropertyName)
            {
                // after update need update layout otherwise action sheet will take wrong position 
                this.InvalidateMeasure();
            }
        }
    }
}
