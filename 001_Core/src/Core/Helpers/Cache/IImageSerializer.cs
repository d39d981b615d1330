/*
 * Writes images by key, one at a time or many at once, and reads them back singly by key or all
 * together.
 */
using System.Collections.Generic;

namespace Core.Helpers.Cache {
  public interface IImageSerializer<TKey, TElement> {
    void Serialize(TKey key, TElement image);
    void Serialize(IDictionary<TKey, TElement> images);

    TElement Deserialize(TKey key);
    IDictionary<TKey, TElement> DeserializeAll();
  }
}
