namespace LorviVio.ContentLoader
{
	/// <summary>
	/// OutpuType enum lists the types of output content modules can specify.
	/// </summary>
	public enum OutputType : int { Snapshot, Module}
}
