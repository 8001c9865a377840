/*
 * Declares what a Browser needs from its host: form, panel, status text, cursor state and error
 * reporting.
 */
using System;
using System.Windows.Forms;

namespace LorviVio.Browser
{
    public delegate void Callback();

    public enum Cursor
    {
        Wait,
        Ready
    }

	public interface IHostGUI
	{
		Form TopForm { get; }
		string Status { set; }
		Cursor CursorState { set; }
		Panel Panel { get; }
		void ShowError(string message, Exception exception);
	}
}
