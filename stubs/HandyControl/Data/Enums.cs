// Stand-in for HandyControl (not served by any registry reachable here): shared enumerations.
namespace HandyControl.Data;

/// <summary>Kind of a notification shown by <see cref="Controls.Growl"/>; it sets the colour and how long it stays.</summary>
public enum InfoType
{
    Success,
    Info,
    Warning,
    Error,
}
