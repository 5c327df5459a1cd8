using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DraveNix.Core;

/// <summary>
/// The few user32 calls the tool strip and the emulator service need, and the bounds of the
/// displays they work on.
/// </summary>
public static class Native
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    /// <summary>One display: its whole bounds, and whether it is the main one.</summary>
    public record Display(RECT Bounds, bool Primary);

    public const int GWL_EXSTYLE = -20;
    public const int GWL_HWNDPARENT = -8;
    public const int SW_HIDE = 0;
    public const uint GW_HWNDPREV = 3;
    public const uint GW_OWNER = 4;

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    public static extern nint GetWindowLongPtr(nint hWnd, int nIndex);
    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    public static extern nint SetWindowLongPtr(nint hWnd, int nIndex, nint dwNewLong);
    [DllImport("user32.dll")]
    public static extern bool IsIconic(nint hWnd);
    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(nint hWnd);
    [DllImport("user32.dll")]
    public static extern bool ShowWindow(nint hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    public static extern bool GetWindowRect(nint hWnd, out RECT lpRect);
    [DllImport("user32.dll")]
    public static extern nint GetWindow(nint hWnd, uint uCmd);
    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(nint hWnd);
    [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
    public static extern nint FindWindow(string? lpClassName, string lpWindowName);

    [StructLayout(LayoutKind.Sequential)]
    struct MONITORINFO { public int cbSize; public RECT rcMonitor, rcWork; public uint dwFlags; }
    delegate bool MonitorEnumProc(nint hMonitor, nint hdc, ref RECT rect, nint data);

    [DllImport("user32.dll")]
    static extern nint MonitorFromWindow(nint hWnd, uint dwFlags);
    [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW")]
    static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);
    [DllImport("user32.dll")]
    static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, MonitorEnumProc lpfnEnum, nint dwData);

    static MONITORINFO InfoOf(nint hMonitor)
    {
        var mi = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
        GetMonitorInfo(hMonitor, ref mi);
        return mi;
    }

    // 2 = MONITOR_DEFAULTTONEAREST
    /// <summary>The work area (without the task bar) of the display the window is on.</summary>
    public static RECT WorkAreaOf(nint hwnd) => InfoOf(MonitorFromWindow(hwnd, 2)).rcWork;

    /// <summary>The whole bounds of the display the window is on.</summary>
    public static RECT MonitorOf(nint hwnd) => InfoOf(MonitorFromWindow(hwnd, 2)).rcMonitor;

    /// <summary>Every display, in the order Windows lists them.</summary>
    public static List<Display> Monitors()
    {
        var list = new List<Display>();
        // 1 = MONITORINFOF_PRIMARY
        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (nint h, nint _, ref RECT _, nint _) =>
        {
            var mi = InfoOf(h);
            list.Add(new Display(mi.rcMonitor, (mi.dwFlags & 1) != 0));
            return true;
        }, IntPtr.Zero);
        return list;
    }
}
