/*
 * ReplaceAll clears the collection and then appends through AddRange, which adds items one at a
 * time, so each addition raises its own CollectionChanged notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void ReplaceAll<T>(this ObservableCollection<T> list, IEnumerable<T> newValues)
        {
            list.Clear();
            list.AddRange(newValues);
        }

        public static void AddRange<T>(this ObservableCollection<T> list, IEnumerable<T> newValues)
        {
            newValues.ToList().ForEach(x => list.Add(x));
        }
    }
}
