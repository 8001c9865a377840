/*
 * An immutable progress snapshot: a percentage, meant to be 0 to 100 but not checked, and a
 * message that the one-argument constructor leaves empty.
 */
namespace LorviVio.Common
{
    public class ProgressEventArgs
    {
        /// <summary>
        /// 0 - 100
        /// </summary>
        public readonly int PercentComplete;
        public readonly string Message;

        public ProgressEventArgs(int percentComplete, string message)
        {
            this.PercentComplete = percentComplete;
            this.Message = message;
        }

        public ProgressEventArgs(int percentComplete) : this(percentComplete, "") { }
    }
}
