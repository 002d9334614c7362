// Stand-in for HandyControl (not served by any registry reachable here): dialog result contract.
namespace HandyControl.Tools.Extension;

/// <summary>A dialog's view model that hands back a result and can be asked to close its dialog.</summary>
public interface IDialogResultable<T>
{
    T Result { get; set; }

    Action CloseAction { get; set; }
}
