/*
 * Exposes the Win32 MessageBox function from user32.dll to managed code as ShowMessage.
 */
using System.Runtime.InteropServices;

namespace VPNPolicyTool.Policy
{
	/// <summary>
	/// Native API calls.
	/// </summary>
	public class DLLAPI
	{
		[DllImport("user32.dll", EntryPoint="MessageBox")]
		public static extern int ShowMessage(int hWnd, string text, string caption, uint type);
	}
}
