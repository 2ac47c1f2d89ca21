/*
 * Wraps a window handle as an IWin32Window, so a form can be shown with that window as its owner.
 * Without an argument, FormWrapper uses the main window of the current process.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Utilities
{
public class FormWrapper : IWin32Window
{
    private IntPtr _hwnd;
    public FormWrapper(IntPtr RevitWindowHandle)
    { _hwnd = RevitWindowHandle; }
    /// <summary>
    /// The handle is read once, when the object is made. Handle then returns that stored value even
    /// if the main window changes later.
    /// </summary>
    public FormWrapper() { _hwnd = GetRevitHandle(); }
    public IntPtr GetRevitHandle()
    {
        Process p = Process.GetCurrentProcess();
        return p.MainWindowHandle;
    }
    public IntPtr Handle
    { get { return _hwnd; } }
}


    public class FormWindowHandler : IWin32Window
{
    private IntPtr _hwnd;
    public FormWindowHandler(IntPtr hwnd)
    { _hwnd = hwnd; }
    public IntPtr Handle
    { get { return _hwnd; } }
}
}
