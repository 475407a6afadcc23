namespace LanreDex.Views
{
    /// <summary>
    /// The constructor no piece has: MainMenuView builds the page with new SettingsView().
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
