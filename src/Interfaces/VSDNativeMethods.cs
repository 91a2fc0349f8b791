/*
 * Win32 user32 imports used to place and focus native windows; ResizeWindow wraps SetWindowPos to
 * move and size a window in one call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  [Guid("161BAC52-9BB6-463C-93BF-F36278F74256")]
  public class VSDNativeMethods
  {

    [DllImport("user32", EntryPoint = "SetWindowPos")]
    public static extern bool SetWindowPos(System.IntPtr hWnd,
      System.IntPtr hWndInsertAfter, int x, int y,
      int cx, int cy, int flags);

    [DllImport("user32", EntryPoint = "SetFocus")]
    public static extern System.IntPtr SetFocus(System.IntPtr hWnd);

    public static void ResizeWindow(IntPtr hWnd, Rectangle iSize)
    {
      // Keeps the current Z order, so the IntPtr.Zero insert-after handle is ignored.
      const int SWP_NOZORDER = 0x4;
      SetWindowPos(hWnd, IntPtr.Zero, iSize.X, iSize.Y, iSize.Width, iSize.Height, SWP_NOZORDER);
    }
  }
}
