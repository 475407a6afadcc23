namespace LanreDex.Views
{
	public partial class MapPage
	{
		/// <summary>
		/// Main-menu rows for MasterCommonPage.SetActiveMenuItem(int); the map is row 2.
		/// </summary>
		enum MenuItem { Map = 2 }
	}
}
