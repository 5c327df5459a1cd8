using System.Windows;
using DraveNix.Core;

namespace DraveNix.UI;

/// <summary>
/// One phone as the UI sees it.
/// </summary>
public class PhoneVM
{
    public PhoneVM(PhoneInfo info) => Info = info;

    public PhoneInfo Info { get; }

    /// <summary>True while the phone's full-screen mirror started from its strip is up.</summary>
    public bool IsFullScreen { get; set; }

    /// <summary>Freezes a brush (or any freezable) so it can be shared, and returns it.</summary>
    public static T Freeze<T>(T f) where T : Freezable { f.Freeze(); return f; }
}
