/*
 * Exposes the user32 MessageBox function to managed code as ShowMessage.
 */
using System.Runtime.InteropServices; 

namespace VPNmanaged
{
public class API {
    [DllImport("user32.dll", EntryPoint = "MessageBox")]
    public static extern int ShowMessage(int hWnd, string text, string caption, uint type);
}
}
