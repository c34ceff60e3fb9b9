/*
 * Holds a call's values as four typed jagged arrays. Each setter goes through setRow, which may
 * grow the array and returns it, so the setter must store the result back into its property. The
 * getters go through two getValue overloads that fall back to a default at every missing level, so
 * reading short or null data does not throw.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  /// <summary>
  /// Values passed with a call or returned from it: rows of strings, ints, doubles and bools, plus
  /// any other value. Setting a row beyond the last one grows the rows, the gap filled with empty
  /// rows; reading a missing row or column gives the default.
  /// </summary>
  [Serializable]
  public class ValueWrapper
  {
    public ValueWrapper() : this(0, 0, 0, 0)
    { }

    /// <summary>
    /// Each row starts as an empty array rather than null, e.g. (2,0,0,0) gives StringValues with
    /// two empty rows and zero-length arrays for the other three kinds.
    /// </summary>
    public ValueWrapper(int stringRows, int intRows, int doubleRows, int boolRows)
      : this(emptyRows<string>(stringRows), emptyRows<int>(intRows), emptyRows<double>(doubleRows), emptyRows<bool>(boolRows))
    { }

    /// <summary>
    /// The arrays are stored as passed; null is accepted, because setRow and getValue both treat a
    /// null array as having no rows.
    /// </summary>
    public ValueWrapper(string[][] stringValues, int[][] intValues, double[][] doubleValues, bool[][] boolValues)
    {
      StringValues = stringValues;
      IntValues = intValues;
      DoubleValues = doubleValues;
      BoolValues = boolValues;
    }

    public string[][] StringValues { get; set; }
    public int[][] IntValues { get; set; }
    public double[][] DoubleValues { get; set; }
    public bool[][] BoolValues { get; set; }
    public object AnyValue { get; set; }
    public string ClientLocation { get; set; }
    public string CallerId { get; set; }

    public void SetStringValue(int row, string value) { StringValues = setRow(StringValues, row, new[] { value }); }
    public void SetStringValues(int row, params string[] values) { StringValues = setRow(StringValues, row, values); }
    public void SetIntValue(int row, int value) { IntValues = setRow(IntValues, row, new[] { value }); }
    public void SetIntValues(int row, params int[] values) { IntValues = setRow(IntValues, row, values); }
    public void SetDoubleValue(int row, double value) { DoubleValues = setRow(DoubleValues, row, new[] { value }); }
    public void SetDoubleValues(int row, params double[] values) { DoubleValues = setRow(DoubleValues, row, values); }
    public void SetBoolValue(int identifier, bool value) { BoolValues = setRow(BoolValues, identifier, new[] { value }); }
    public void SetBoolValues(int row, params bool[] values) { BoolValues = setRow(BoolValues, row, values); }

    public string GetStringValue(int row, int column = 0, string defaultValue = null) { return getValue(StringValues, row, column, defaultValue); }
    /// <summary>
    /// A missing row yields a new empty array, not null.
    /// </summary>
    public string[] GetStringValues(int row) { return getValue(StringValues, row, new string[0]); }
    public string[] GetStringValues(int row, string[] defaultValue) { return getValue(StringValues, row, defaultValue); }
    public int GetIntValue(int row, int column = 0, int defaultValue = 0) { return getValue(IntValues, row, column, defaultValue); }
    public bool GetBoolValue(int row, int column = 0, bool defaultValue = false) { return getValue(BoolValues, row, column, defaultValue); }

    private static T[][] emptyRows<T>(int count)
    {
      var rows = new T[count][];
      for (int i = 0; i < count; i++) rows[i] = new T[0];
      return rows;
    }

    /// <summary>
    /// Example: with 1 row, setting row 3 resizes to 4, fills rows 1 and 2 with empty arrays and
    /// puts the values at 3. A row inside the current length is replaced. Resizing yields a new
    /// array, hence the returned value. row must not be negative.
    /// </summary>
    private static T[][] setRow<T>(T[][] rows, int row, T[] values)
    {
      if (rows == null) rows = new T[0][];
      if (row >= rows.Length)
      {
        int count = rows.Length;
        Array.Resize(ref rows, row + 1);
        for (int i = count; i < row; i++) rows[i] = new T[0];
      }
      rows[row] = values;
      return rows;
    }

    /// <summary>
    /// A null element also counts as missing, so a null row or a null string gives the default.
    /// </summary>
    private static T getValue<T>(T[] values, int index, T defaultValue)
    {
      return (values == null || index < 0 || index >= values.Length || values[index] == null) ? defaultValue : values[index];
    }

    private static T getValue<T>(T[][] rows, int row, int column, T defaultValue)
    {
      // Reads the row with a null default, then the column from it, so a missing row yields the
      // column default.
      return getValue(getValue(rows, row, (T[])null), column, defaultValue);
    }
  }
}
