/*
 * Shows a frameless tool strip that rides along with one phone's emulator window and offers
 * full-screen, screen-option and keep-on-top controls. A 110 ms timer calls Track, which asks the
 * emulator service for the main and device window handles. Track hides the strip while the phone
 * is missing, minimised, hidden or full screen. Otherwise it owns the strip to the main window,
 * matches the device window's width and places the strip under or beside it. Buttons act only on a
 * release over the pressed button, deferred to idle priority, and the options menu is rebuilt on
 * every open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DraveNix.Core;

namespace DraveNix.UI;

/// <summary>
/// A slim tool strip that hugs a phone's emulator window — per-screen easy controls
/// (full screen / keep on top / open the app) instead of a control centre up in
/// PhoneForge. It follows its phone over on the SAME screen, and it's just a window
/// with no frame: no title bar, nothing to drag, nothing to click by accident.
/// </summary>
public class EmulatorDock : Window
{
    private readonly PhoneVM _vm;
    private readonly EmulatorService _emu;
    /// <summary>
    /// Callbacks from the creator. The dock only invokes them; _requirePro receives a feature name
    /// and returns whether the action may go ahead.
    /// </summary>
    private readonly Func<PhoneVM, System.Threading.Tasks.Task> _toggleFullScreen;
    private readonly Action<PhoneVM, EmulatorService.MirrorMode, Native.RECT> _startMirror;
    private readonly Action _showApp;
    private readonly Func<string, bool> _requirePro;
    /// <summary>
    /// Started on Loaded and stopped on Closed, so Track runs only while the window exists.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(110) };

    /// <summary>
    /// Frozen, shared by every dock instance.
    /// </summary>
    private static readonly Brush PanelBg = PhoneVM.Freeze(new SolidColorBrush(Color.FromRgb(35, 39, 48)));
    private static readonly Brush HoverBg = PhoneVM.Freeze(new SolidColorBrush(Color.FromRgb(52, 59, 72)));
    private static readonly Brush IconFg = PhoneVM.Freeze(new SolidColorBrush(Color.FromRgb(228, 232, 240)));
    private static readonly Brush Cyan = PhoneVM.Freeze(new SolidColorBrush(Color.FromRgb(0, 229, 255)));

    private readonly Button _fsBtn;
    private readonly Button _pinBtn;
    /// <summary>
    /// _hwnd is filled in SourceInitialized. _owner remembers the last owner set, so the owner is
    /// changed only when the emulator's main handle differs.
    /// </summary>
    private nint _hwnd;
    private nint _owner;
    private bool _topmost;
    /// <summary>
    /// True while Track last showed the strip, so SW_HIDE is sent once per transition rather than
    /// every tick.
    /// </summary>
    private bool _visibleState;
    /// <summary>
    /// The button that took the last left press; a release on any other button is ignored.
    /// </summary>
    private Button? _pressed;

    public string PhoneId => _vm.Info.Id;

    public EmulatorDock(PhoneVM vm, EmulatorService emu, Func<PhoneVM, System.Threading.Tasks.Task> toggleFullScreen,
                        Action<PhoneVM, EmulatorService.MirrorMode, Native.RECT> startMirror,
                        Action showApp, Func<string, bool> requirePro)
    {
        _vm = vm; _emu = emu; _toggleFullScreen = toggleFullScreen; _startMirror = startMirror;
        _showApp = showApp; _requirePro = requirePro;
        WindowStyle = WindowStyle.None; AllowsTransparency = true; Background = Brushes.Transparent;
        ShowInTaskbar = false; ShowActivated = false; ResizeMode = ResizeMode.NoResize; Topmost = false;
        // Starts off screen; the first live Track tick sets the real size and position.
        Width = 48; Height = 150; Left = -32000; Top = -32000;
        FontFamily = new FontFamily("Segoe UI"); Title = "PhoneForge controls";

        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = "CALLAREL", FontWeight = FontWeights.Black, FontSize = 9, Foreground = Cyan,
                                            HorizontalAlignment = HorizontalAlignment.Center, Margin = new(0, 6, 0, 2),
                                            ToolTip = "CALLAREL PhoneForge controls" });
        // _fsBtn and _pinBtn are kept so Track and TogglePin can later change their glyph, colour
        // or tooltip.
        _fsBtn = MakeButton("\uE740", "Full screen on this display  (Alt+F4 to exit)", async (_, _) => await _toggleFullScreen(_vm));
        panel.Children.Add(_fsBtn);
        panel.Children.Add(MakeButton("\uE713", "Screen options: full screen, resizable window, sizes…", (s, _) => ShowMenu((Button)s)));
        // A false result from the pro check leaves the pin state unchanged.
        _pinBtn = MakeButton("\uE718", "Keep this phone on top of other windows", (_, _) => { if (_requirePro("Always on top")) TogglePin(); });
        panel.Children.Add(_pinBtn);

        var card = new Border { Background = PanelBg, CornerRadius = new(0, 0, 4, 4), Child = panel, Padding = new(0, 0, 0, 4) };
        Content = card;

        SourceInitialized += (_, _) =>
        {
            // The handle exists only from SourceInitialized on; the OR keeps the existing extended
            // style bits.
            _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Tool-window style (0x80): keeps the strip out of Alt+Tab.
            var ex = Native.GetWindowLongPtr(_hwnd, Native.GWL_EXSTYLE).ToInt64();
            Native.SetWindowLongPtr(_hwnd, Native.GWL_EXSTYLE, new(ex | 0x80L));
        };
        _timer.Tick += (_, _) => Track();
        Loaded += (_, _) => _timer.Start();
        Closed += (_, _) => _timer.Stop();
    }

    /// <summary>
    /// The template is a bare ContentPresenter, so only the rounded border and glyph are drawn, and
    /// hover is done by swapping the border's background.
    /// </summary>
    Button MakeButton(string glyph, string tip, RoutedEventHandler click)
    {
        var glyphText = new TextBlock { Text = glyph, FontFamily = (FontFamily)Application.Current.FindResource("Icons"),
                                        FontSize = 16, Foreground = IconFg, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        var border = new Border { Background = Brushes.Transparent, Height = 38, Child = glyphText, CornerRadius = new(4), Margin = new(4, 1, 4, 1) };
        var btn = new Button { Content = border, ToolTip = tip, Cursor = Cursors.Hand, FocusVisualStyle = null,
                               Template = new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) } };
        btn.MouseEnter += (_, _) => border.Background = HoverBg;
        btn.MouseLeave += (_, _) => border.Background = Brushes.Transparent;
        // Fire on button-up, deferred so the handler never tears down the
        // window mid-handling. The button captures the mouse so that it sees the release wherever
        // it happens, and the press ends there.
        btn.PreviewMouseLeftButtonDown += (s, e) => { e.Handled = true; _pressed = btn; btn.CaptureMouse(); };
        btn.PreviewMouseLeftButtonUp += (s, e) =>
        {
            e.Handled = true;
            btn.ReleaseMouseCapture();
            // Covers a release that did not start with a press on this same button.
            if (!ReferenceEquals(_pressed, btn)) return;
            _pressed = null;
            // A release outside the button's bounds hit-tests to null and cancels the click.
            if (btn.InputHitTest(e.GetPosition(btn)) == null) return;
            // Idle priority lets the input handling finish before the action runs.
            Dispatcher.BeginInvoke(new Action(() => click(btn, new RoutedEventArgs())),
                                   DispatcherPriority.ApplicationIdle);
        };
        return btn;
    }

    /// <summary>
    /// Runs on every timer tick and is the only code that shows, hides, sizes and places the strip.
    /// </summary>
    void Track()
    {
        var (main, dev) = _emu.GetWindows(_vm.Info.Id);
        // The strip shows only when both handles exist, the main window isn't minimised, the
        // device window is visible and the service doesn't report full screen.
        bool live = main != IntPtr.Zero && dev != IntPtr.Zero && !Native.IsIconic(main) && Native.IsWindowVisible(dev) && !_emu.IsFullScreen(_vm.Info.Id);
        if (!live) { if (_visibleState) { Native.ShowWindow(_hwnd, Native.SW_HIDE); _visibleState = false; } return; }

        // Attach to the emulator's window so it travels on the same screen.
        if (_owner != main) { Native.SetWindowLongPtr(_hwnd, Native.GWL_HWNDPARENT, main); _owner = main; }

        Native.GetWindowRect(dev, out var dr);
        int devW = dr.Right - dr.Left;
        // The device rectangle is in physical pixels, while Width is in DIPs. For example, 720 px
        // at a 1.5 scale gives 480. The measured height goes back to pixels rounded up, so 150
        // DIPs becomes 225 px.
        double dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
        double dw = devW / dpi;
        // The half-DIP tolerance avoids a layout pass on every tick.
        if (Math.Abs(Width - dw) > 0.5) Width = dw;
        ((FrameworkElement)Content!).Measure(new Size(dw, double.PositiveInfinity));
        int dh = (int)Math.Ceiling(((FrameworkElement)Content).DesiredSize.Height * dpi);

        // Just under the phone; move up and to the side if there's no room.
        var wa = Native.WorkAreaOf(dev);
        int X = dr.Left; int Y = dr.Bottom + 4;
        // If the strip overflows the work area below, its bottom is aligned to the lower of the
        // phone's bottom and the work-area bottom, but never above the work-area top. It then
        // moves 3 px to the phone's right, or to its left if that overflows. Example: bottom 1000,
        // work area 1040, dh 225 gives 1004+225>1040, so Y becomes 775.
        if (Y + dh > wa.Bottom) { Y = Math.Max(wa.Top, Math.Min(dr.Bottom, wa.Bottom) - dh); X = dr.Right + 3; if (X + devW > wa.Right) X = dr.Left - devW - 3; }

        // Passing the window just above the device window as the insert-after target puts the
        // strip directly above the device window. If the strip is already there, only position and
        // size are updated.
        nint above = Native.GetWindow(dev, Native.GW_HWNDPREV);
        // 0x40 show window, 0x10 no activate, 0x04 no z-order change
        if (above == _hwnd) Native.SetWindowPos(_hwnd, IntPtr.Zero, X, Y, devW, dh, 0x54u);
        else Native.SetWindowPos(_hwnd, above, X, Y, devW, dh, 0x50u);
        _visibleState = true;

        ((TextBlock)((Border)_fsBtn.Content).Child).Text = _vm.IsFullScreen ? "\uE73F" : "\uE740";
    }

    /// <summary>
    /// Flips the local flag, pushes it to the service, then recolours the button and changes its
    /// tooltip to match the flag.
    /// </summary>
    void TogglePin()
    {
        _topmost = !_topmost;
        _emu.SetTopmost(_vm.Info.Id, _topmost);
        ((TextBlock)((Border)_pinBtn.Content).Child).Foreground = _topmost ? Cyan : IconFg;
        _pinBtn.ToolTip = _topmost ? "On top of other windows — click to release" : "Keep this phone on top of other windows";
    }

    /// <summary>
    /// Builds a fresh menu every time, so the labels reflect the current pin state, licence and
    /// monitor list.
    /// </summary>
    void ShowMenu(Button anchor)
    {
        // Make sure a menu popup can actually take focus.
        Activate(); Native.SetForegroundWindow(_hwnd);
        var menu = new ContextMenu { PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Right };
        // The main window handle picks the monitor for the resizable-window mirror.
        var (mainHwnd, _) = _emu.GetWindows(_vm.Info.Id);

        void Item(string glyph, string text, Action act, bool enabled = true)
        {
            var mi = new MenuItem { Header = text, Tag = glyph, IsEnabled = enabled };
            mi.Click += (_, _) => act();
            menu.Items.Add(mi);
        }
        // Unlicensed users see a suffix on the label, but the pro check itself runs at click time.
        void ProItem(string glyph, string text, string feature, Action act)
            => Item(glyph, Licensing.IsPro ? text : text + "   · Pro", () => { if (_requirePro(feature)) act(); });
        // A disabled item serves as a section heading; the empty Tag gives it no glyph.
        void Sep(string text)
        {
            menu.Items.Add(new MenuItem { Header = new TextBlock { Text = text, FontSize = 10.5, FontWeight = FontWeights.Bold,
                                                                   Foreground = PhoneVM.Freeze(new SolidColorBrush(Color.FromRgb(111, 127, 166))) },
                                          IsEnabled = false, Tag = "" });
        }

        Sep("FULL SCREEN");
        Item("\uE740", "Full screen on this display", async () => await _toggleFullScreen(_vm));
        var monitors = Native.Monitors();
        // Per-display entries appear only with two or more monitors. They are numbered from 1 and
        // labelled with pixel size, e.g. 1920×1080, main. m is declared inside the loop, so each
        // lambda keeps its own bounds.
        if (monitors.Count > 1)
            for (int i = 0; i < monitors.Count; i++)
            {
                var m = monitors[i];
                ProItem("\uE7F4", $"Full screen on display {i + 1}  ({m.Bounds.Right - m.Bounds.Left}×{m.Bounds.Bottom - m.Bounds.Top}{(m.Primary ? ", main" : "")})",
                        "Full screen on any display", () => _startMirror(_vm, EmulatorService.MirrorMode.FullScreen, m.Bounds));
            }
        ProItem("\uE7C4", "Resizable window (drag to any size, or maximize)", "Resizable window", () => _startMirror(_vm, EmulatorService.MirrorMode.Window, Native.MonitorOf(mainHwnd)));

        Sep("WINDOW SIZE");
        // The factor goes to the service's ResizeWindow; 1.0 is labelled as the largest size the
        // emulator allows.
        ProItem("\uE73F", "Small", "Window size presets", () => _emu.ResizeWindow(_vm.Info.Id, 0.45));
        ProItem("\uE73F", "Medium", "Window size presets", () => _emu.ResizeWindow(_vm.Info.Id, 0.65));
        ProItem("\uE740", "Large (biggest the emulator allows)", "Window size presets", () => _emu.ResizeWindow(_vm.Info.Id, 1.0));
        ProItem("\uE8A3", "Center on this display", "Window size presets", () => _emu.CenterWindow(_vm.Info.Id));

        ProItem("\uE718", _topmost ? "Stop keeping on top" : "Always on top", "Always on top", TogglePin);
        Sep("PHONEFORGE");
        Item("\uE8EA", "Open CALLAREL PhoneForge", _showApp);
        // StaysOpen false closes the menu when the user clicks elsewhere.
        menu.StaysOpen = false; menu.IsOpen = true; menu.Focus();
    }
}
