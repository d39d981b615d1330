/*
 * Key-value cache contract with single and bulk puts, get by key, remove, clear all, and a
 * snapshot of the whole content.
 */
using System.Collections.Generic;

namespace Core.Helpers.Cache {
  public interface ICache<TKey, TElement> {
    void Put(TKey key, TElement obj);
    void Put(IDictionary<TKey, TElement> objects);

    TElement Get(TKey key);
    void Remove(TKey key);
    void RemoveAll();

    IDictionary<TKey, TElement> GetAll();
  }
}
