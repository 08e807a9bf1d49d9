// Stand-in for Alnedex.Windows.Win32.API.USER32, the maker's imports from user32.dll, which Linux
// lacks: setForegroundWindow brings the window to the front through WinForms.
using System;
using System.Windows.Forms;

namespace Alnedex.Windows.Win32.API
{
    public class USER32
    {
        public static bool setForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null) return false;
            form.Activate();
            return true;
        }
    }
}
