/*
 * Checks how EmulatorService tracks scrcpy mirrors per phone id: a full-screen mirror is reported
 * until it is stopped, and a second mirror for the same id ends the first. StartMirror registers
 * its process before its first await, so the tasks are left unawaited while the tests check that
 * state.
 */
using System;
using System.Threading.Tasks;
using DraveNix.Core;
using Xunit;

namespace DraveNix.Tests;

// Runs the scrcpy stand-in from stubs/, which has to be first on PATH.
public class MirrorTests
{
    const string Phone = "Pixel_7_API_34:5554", Other = "Pixel_8_API_35:5556";
    static readonly Native.RECT Display = new() { Left = 1920, Top = 0, Right = 3840, Bottom = 1080 };

    [Fact]
    public async Task FullScreenMirrorLastsUntilStopped()
    {
        var emu = new EmulatorService();
        var mirror = emu.StartMirror(Phone, EmulatorService.MirrorMode.FullScreen, Display);
        Assert.True(emu.IsFullScreen(Phone));
        Assert.False(emu.IsFullScreen(Other));
        Assert.False(mirror.IsCompleted);

        emu.StopMirror(Phone);
        // Stopping kills the process, so the task completes; otherwise WaitAsync throws
        // TimeoutException after ten seconds.
        await mirror.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(emu.IsFullScreen(Phone));
    }

    [Fact]
    public async Task WindowMirrorReplacesFullScreenOne()
    {
        var emu = new EmulatorService();
        var fullScreen = emu.StartMirror(Phone, EmulatorService.MirrorMode.FullScreen, Display);
        var window = emu.StartMirror(Phone, EmulatorService.MirrorMode.Window, Display);
        await fullScreen.WaitAsync(TimeSpan.FromSeconds(10));
        // This is false because the entry now holds Window mode.
        Assert.False(emu.IsFullScreen(Phone));
        Assert.False(window.IsCompleted);
        emu.StopMirror(Phone);
        await window.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
