/*
 * Contract for typed values stored by string key, with defaulted reads, prefix listing and
 * removal.
 */
using System.Collections.Generic;

namespace ZenviRio.Interfaces
{
    public interface IKeyValueStore<E> where E : ISettingEntry
    {
        bool Set<T>(string key, T value);
        T Get<T>(string key, T defaultValue);
        List<E> GetEntriesThatStartWith(string prefix);
        bool RemoveEntry(string key);
    }
}
