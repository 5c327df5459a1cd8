using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DraveNix.Core;

/// <summary>
/// Finds a phone's emulator windows and moves them, and mirrors its screen with scrcpy.
/// </summary>
public class EmulatorService
{
    public enum MirrorMode { FullScreen, Window }

    private readonly Dictionary<string, (Process Process, MirrorMode Mode)> _mirrors = new();

    /// <summary>
    /// The device view is the top-level window titled "Android Emulator - {id}"; the main window is
    /// the one that owns it, or the device view itself. Both are 0 when the phone has no window.
    /// </summary>
    public (nint Main, nint Device) GetWindows(string id)
    {
        nint dev = Native.FindWindow(null, $"Android Emulator - {id}");
        if (dev == 0) return (0, 0);
        nint owner = Native.GetWindow(dev, Native.GW_OWNER);
        return (owner != 0 ? owner : dev, dev);
    }

    public void SetTopmost(string id, bool on)
    {
        // -1 HWND_TOPMOST, -2 HWND_NOTOPMOST; 0x13 no move, no size, no activate
        Native.SetWindowPos(GetWindows(id).Main, on ? -1 : -2, 0, 0, 0, 0, 0x13u);
    }

    /// <summary>
    /// Sizes the device view to factor times the largest size that fits its display's work area at
    /// its own aspect ratio, keeping its top-left corner but inside the work area.
    /// </summary>
    public void ResizeWindow(string id, double factor)
    {
        nint dev = GetWindows(id).Device;
        if (dev == 0) return;
        Native.GetWindowRect(dev, out var r);
        var wa = Native.WorkAreaOf(dev);
        int w = r.Right - r.Left, h = r.Bottom - r.Top, waW = wa.Right - wa.Left, waH = wa.Bottom - wa.Top;
        double fit = System.Math.Min((double)waW / w, (double)waH / h) * factor;
        int nw = (int)(w * fit), nh = (int)(h * fit);
        int x = System.Math.Max(wa.Left, System.Math.Min(r.Left, wa.Right - nw));
        int y = System.Math.Max(wa.Top, System.Math.Min(r.Top, wa.Bottom - nh));
        // 0x14 no z-order change, no activate
        Native.SetWindowPos(dev, 0, x, y, nw, nh, 0x14u);
    }

    public void CenterWindow(string id)
    {
        nint dev = GetWindows(id).Device;
        if (dev == 0) return;
        Native.GetWindowRect(dev, out var r);
        var wa = Native.WorkAreaOf(dev);
        int x = wa.Left + (wa.Right - wa.Left - (r.Right - r.Left)) / 2;
        int y = wa.Top + (wa.Bottom - wa.Top - (r.Bottom - r.Top)) / 2;
        // 0x15 no size, no z-order change, no activate
        Native.SetWindowPos(dev, 0, x, y, 0, 0, 0x15u);
    }

    /// <summary>
    /// Mirrors the phone's screen with scrcpy at the given display bounds, in place of its earlier
    /// mirror; the task ends when the mirror is closed.
    /// </summary>
    public async Task StartMirror(string id, MirrorMode mode, Native.RECT bounds)
    {
        StopMirror(id);
        var psi = new ProcessStartInfo("scrcpy") { UseShellExecute = false, CreateNoWindow = true };
        psi.ArgumentList.Add($"--serial=emulator-{id[(id.LastIndexOf(':') + 1)..]}");
        psi.ArgumentList.Add($"--window-title={id}");
        psi.ArgumentList.Add($"--window-x={bounds.Left}");
        psi.ArgumentList.Add($"--window-y={bounds.Top}");
        if (mode == MirrorMode.FullScreen) psi.ArgumentList.Add("--fullscreen");
        var p = Process.Start(psi)!;
        _mirrors[id] = (p, mode);
        await p.WaitForExitAsync();
    }

    public void StopMirror(string id)
    {
        if (!_mirrors.Remove(id, out var m)) return;
        if (!m.Process.HasExited) m.Process.Kill();
    }

    public bool IsFullScreen(string id)
        => _mirrors.TryGetValue(id, out var m) && m.Mode == MirrorMode.FullScreen && !m.Process.HasExited;
}
