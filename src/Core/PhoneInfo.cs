namespace DraveNix.Core;

/// <summary>
/// A phone: its Id is its emulator's AVD name and console port, as the emulator's window title
/// ends, e.g. "Pixel_7_API_34:5554".
/// </summary>
public record PhoneInfo(string Id);
