/*
 * Filter contract: set it up or refresh it from items, add one item, reset it, test a match,
 * report whether it is active and give its text.
 */
using System.Collections.Generic;

namespace Core.Helpers.GUI {
  /// <summary>
  /// TEntity is contravariant, so a filter for a base type can be used where a filter for a derived
  /// type is expected.
  /// </summary>
  internal interface IFilter<in TEntity> {
    bool IsMatch(TEntity entity);
    void Initialize(IEnumerable<TEntity> items);
    void ActualizeFilter(IEnumerable<TEntity> items);
    void AddNewItemToFilter(TEntity entity);
    void ResetFilter();
    bool IsFilterActive();
    string GetFilterText();
  }
}
