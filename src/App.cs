using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DraveNix.Core;

namespace DraveNix.UI;

/// <summary>
/// The start: each argument is a phone id ("Pixel_7_API_34:5554"); the main window lists them and
/// each phone gets its tool strip.
/// </summary>
public class App : Application
{
    [STAThread]
    public static void Main(string[] args)
    {
        var app = new App { ShutdownMode = ShutdownMode.OnMainWindowClose };
        // The strip's buttons look their glyph font up by this name.
        app.Resources["Icons"] = new FontFamily("Segoe MDL2 Assets");
        var emu = new EmulatorService();
        var main = new Window { Title = "Phones", Content = new ListBox { ItemsSource = args } };

        async Task ToggleFullScreen(PhoneVM vm)
        {
            if (vm.IsFullScreen) { emu.StopMirror(vm.Info.Id); return; }
            vm.IsFullScreen = true;
            await emu.StartMirror(vm.Info.Id, EmulatorService.MirrorMode.FullScreen, Native.MonitorOf(emu.GetWindows(vm.Info.Id).Main));
            vm.IsFullScreen = false;
        }
        void ShowApp() { main.WindowState = WindowState.Normal; main.Activate(); }
        bool RequirePro(string feature)
        {
            if (Licensing.IsPro) return true;
            MessageBox.Show($"{feature} is a Pro feature.", "Pro");
            return false;
        }

        foreach (var id in args)
            new EmulatorDock(new PhoneVM(new PhoneInfo(id)), emu, ToggleFullScreen,
                             (vm, mode, bounds) => _ = emu.StartMirror(vm.Info.Id, mode, bounds), ShowApp, RequirePro).Show();
        app.Run(main);
    }
}
