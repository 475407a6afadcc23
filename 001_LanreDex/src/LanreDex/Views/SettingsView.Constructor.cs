namespace LanreDex.Views
{
    /// <summary>
    /// MainMenuView builds the page with new SettingsView().
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
