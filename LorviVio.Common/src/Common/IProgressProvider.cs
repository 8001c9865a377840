namespace LorviVio.Common
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// An operation that reports its progress through the Progress event.
    /// </summary>
    public interface IProgressProvider
    {
        event ProgressEventHandler Progress;
    }
}
