// Stand-in for HandyControl (not served by any registry reachable here): settings contract.
namespace HandyControl.Tools.Interfaces;

/// <summary>Application-wide settings for HandyControl windows, as implemented by <see cref="ConfigHelper"/>.</summary>
public interface IConfigHelper
{
    bool SetWindowDefaultStyle(object? resourceKey);
}
