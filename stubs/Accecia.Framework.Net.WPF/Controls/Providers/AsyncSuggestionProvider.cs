// Stand-in for the in-house Accecia framework: suggestions for search boxes (Accecia.Framework.Net.UI.WPF.Controls.Providers).
using System.Collections;

namespace Accecia.Framework.Net.UI.WPF.Controls.Providers
{
    /// <summary>Gives the suggestions for the text typed in a search box.</summary>
    public interface IAsyncSuggestionProvider
    {
        Task<IEnumerable> GetSuggestionsAsync(string filter);
    }

    /// <summary>Suggestions computed by a function of the typed text.</summary>
    public class AsyncSuggestionProvider(Func<string, Task<IEnumerable>> getSuggestions) : IAsyncSuggestionProvider
    {
        public Task<IEnumerable> GetSuggestionsAsync(string filter) => getSuggestions(filter ?? string.Empty);
    }
}
