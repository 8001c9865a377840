namespace LorviVio.Gui
{
    /// <summary>
    /// The host form that opens a project chosen from the RecentProjectMenu.
    /// </summary>
    public interface IProjectLoader
    {
        void OpenProject(string fileName);
    }
}
