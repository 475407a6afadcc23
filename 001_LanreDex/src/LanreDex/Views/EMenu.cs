namespace LanreDex.Views
{
    /// <summary>
    /// Main-menu items for MasterCommonPage.SetActiveMenuItem(int): the value is the item's row in
    /// MainMenuView (CellSessions_Tapped uses row 4).
    /// </summary>
    public static class EMenu
    {
        public const int MySessions = 4;
    }
}
