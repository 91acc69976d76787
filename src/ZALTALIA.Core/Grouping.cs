/*
 * Observable collection tagged with a key; the constructor stores the key and copies each supplied
 * item in, in order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZALTALIA.Core
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
        public K Key { get; private set; }
    }
}
