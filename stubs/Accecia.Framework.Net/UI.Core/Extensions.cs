// Stand-in for the in-house Accecia framework: extension methods of the UI layer (Accecia.Framework.Net.UI.Core.Extensions).
using System.Collections.ObjectModel;

namespace Accecia.Framework.Net.UI.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>Reorders the collection in place by the key (stable), moving items rather than replacing the collection.</summary>
        public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector)
        {
            var sorted = collection.OrderBy(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int current = collection.IndexOf(sorted[i]);
                if (current != i)
                    collection.Move(current, i);
            }
        }
    }
}
