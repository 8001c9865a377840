namespace LorviVio.Common
{
    /// <summary>
    /// Receives the reports of a ProgressTracker.
    /// </summary>
    public interface IProgress
    {
        void UpdateProgress(int percentComplete);
        void UpdateProgress(int percentComplete, string message);
    }
}
