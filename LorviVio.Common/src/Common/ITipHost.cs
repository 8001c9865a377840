namespace LorviVio.Common
{
    /// <summary>
    /// A form whose DataGridWithTips asks it for the tool tip of the cell under the mouse.
    /// </summary>
    public interface ITipHost
    {
        string GetTip(int row, int column);
    }
}
