using System;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// Interface giving callback functionality for notifying a standardized operation event.
	/// </summary>
	public interface IOperationUpdate
	{
		/// <summary>
		/// Raised to report progress of the operation named by GetOperationName.
		/// </summary>
		event OperationTracker.OperationUpdateEventHandler Update;

		/// <summary>
		/// DoUpdate called by operation tracker.
		/// </summary>
		/// <param name="args">Generic update args.</param>
		void DoUpdate(OperationUpdateEventArgs args);

		/// <summary>
		/// GetOperationName called by operation tracker to determine if it should track this operation.
		/// </summary>
		/// <returns>String name of operation to track.</returns>
		string GetOperationName();
	}
}
