using System.Collections.Generic;
using System.Linq;
using VALTABEX.Repository.ReflectionHelper;

namespace VALTABEX.Interface.Static.Filters
{
  /// <summary>
  /// Filtering of sequences; a null filter keeps every item.
  /// </summary>
  public static class FilterExtensions
  {
    public static IEnumerable<T> FilterBy<T>(this IEnumerable<T> instance, AbstractFilter filter)
    {
      if (filter == null) return instance;
      var typePropertyCache = new TypePropertyCache();
      return instance.Where(item => filter.Eval(item, typePropertyCache));
    }
  }
}
