/*
 * Start window that, once loaded, shows the Debug instance, a UZRechnerWindow and a
 * BÜClientWindow(1), then closes itself. Before it is shown, it asks DWM not to round its corners.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ESTW.DevTools;
using ESTW.Tool;
using ESTW.UZ;

namespace ESTW;

public partial class BootWindow : Window
{
    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(
        IntPtr hwnd,
        int attr,
        ref int attrValue,
        int attrSize);

    public BootWindow()
    {
        InitializeComponent();
        Loaded += OnLoad;
    }

    private void OnLoad(object? sender, EventArgs e)
    {
        Debug.GetInstance().Show();
        new UZRechnerWindow().Show();
        new BÜClientWindow(1).Show();
        Close();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Done in OnSourceInitialized because the native window handle exists only from this point
        // on.
        DisableRoundedCorners();
    }
    private void DisableRoundedCorners()
    {
        var hwnd = new WindowInteropHelper(this).Handle;

        const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        var pref = 1; // 1 = DWMWCP_DONOTROUND

        DwmSetWindowAttribute(hwnd, DWMWA_WINDOW_CORNER_PREFERENCE,
            ref pref, sizeof(int));
    }
}
