/*
 * Evaluates one property test on an object. The property is looked up and read through the shared
 * TypePropertyCache and turned into invariant-culture text. That text is matched against Value by
 * the operator with its Not bit masked off, and Not is applied last.
 */
using System;
using System.Globalization;
using VALTABEX.Repository.ReflectionHelper;

namespace VALTABEX.Interface.Static.Filters
{
  /// <summary>
  /// Compares one property of an object, read as text, with Value. Operators.Not inverts the
  /// comparison; LessThan and GreaterThan compare numbers when both sides are numbers, otherwise
  /// text. An object without the property does not match.
  /// </summary>
  public class FilterExpression : AbstractFilter
  {
    public string Property { get; set; }
    public Operators Operator { get; set; }
    public string Value { get; set; }

    public override string Model { get { return "FilterExpression"; } }

    public override bool Eval(object instance, TypePropertyCache typePropertyCache)
    {
      if (instance == null) return false;
      var type = instance.GetType();
      // Add must run first, because ContainsPropertyInfo only looks in types that are already
      // cached.
      if (!typePropertyCache.ContainsType(type)) typePropertyCache.Add(type);
      // A null Property also ends here, since ContainsPropertyInfo returns false for it.
      if (!typePropertyCache.ContainsPropertyInfo(type, Property)) return false;

      // A null property value reads as empty text, so, for example, EqualsTo with an empty Value
      // matches it.
      var text = Convert.ToString(typePropertyCache.InvokeGetterDelegate(instance, Property), CultureInfo.InvariantCulture) ?? string.Empty;
      var value = Value ?? string.Empty;
      bool result;
      // Operators is used as a flag set: masking Not leaves the base comparison, so Not combined
      // with EqualsTo runs EqualsTo and inverts the result at the end.
      switch (Operator & ~Operators.Not)
      {
        case Operators.Contains: result = text.Contains(value); break;
        case Operators.ContainsIgnoreCase: result = text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0; break;
        case Operators.EqualsTo: result = text == value; break;
        case Operators.BeginsWith: result = text.StartsWith(value, StringComparison.Ordinal); break;
        case Operators.EndsWidth: result = text.EndsWith(value, StringComparison.Ordinal); break;
        case Operators.LessThan: result = compare(text, value) < 0; break;
        case Operators.GreaterThan: result = compare(text, value) > 0; break;
        // Any operator not listed here counts as a match before Not is applied.
        default: result = true; break;
      }
      return ((Operator & Operators.Not) == Operators.Not) ? !result : result;
    }

    private static int compare(string text, string value)
    {
      double textNumber, valueNumber;
      // Both sides must parse as invariant-culture numbers, so "9" is less than "10". If either
      // fails, ordinal text order is used, where "9" is greater than "10".
      if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out textNumber)
        && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueNumber))
        return textNumber.CompareTo(valueNumber);
      return string.CompareOrdinal(text, value);
    }
  }
}
