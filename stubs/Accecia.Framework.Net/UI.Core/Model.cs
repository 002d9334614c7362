// Stand-in for the in-house Accecia framework: UI-side results, models, messages, mapping and helpers (Accecia.Framework.Net.UI.Core.*).
using System.Collections;
using System.Security.Principal;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Accecia.Framework.Net.UI.Core.Model
{
    /// <summary>The outcome of a server call: the data on success, else the message and HTTP status.</summary>
    public class ApiResult<T>
    {
        public bool IsSuccess { get; init; }
        public T? Data { get; init; }
        public string? ErrorMessage { get; init; }
        public int StatusCode { get; init; }

        public static ApiResult<T> Ok(T? data) => new() { IsSuccess = true, Data = data, StatusCode = 200 };
        public static ApiResult<T> Failure(string message, int statusCode) => new() { IsSuccess = false, ErrorMessage = message, StatusCode = statusCode };
    }

    /// <summary>Base of the editable screen models; a null Id is a record not saved yet.</summary>
    public partial class BObjectWithId : ObservableObject
    {
        [ObservableProperty]
        private int? id;
    }
}

namespace Accecia.Framework.Net.UI.Core.Messages
{
    /// <summary>Sent through the messenger when a record of type T was saved or deleted.</summary>
    public class EntityChangedMessage<T>
    {
        public EntityChangedMessage() { }
        public EntityChangedMessage(T entity) { Entity = entity; }
        public T? Entity { get; }
    }
}

namespace Accecia.Framework.Net.UI.Core.Mapping
{
    public class BaseMappingProfile : AutoMapper.Profile
    {
    }
}

namespace Accecia.Framework.Net.UI.Core.Helpers
{
    public static class EnumHelper
    {
        /// <summary>Each value of the enum as a Tuple of the value and its description.</summary>
        public static IEnumerable GetEnumFromEnum(Type enumType)
        {
            var tupleType = typeof(Tuple<,>).MakeGenericType(enumType, typeof(string));
            foreach (Enum value in Enum.GetValues(enumType))
                yield return Activator.CreateInstance(tupleType, value, Accecia.Framework.Net.Core.Extensions.CoreExtensions.GetDescription(value))!;
        }
    }

    public static class WindowsIdentityHelper
    {
        public static string? GetCurrentWindowsSid()
            => OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().User?.Value : null;
    }
}
