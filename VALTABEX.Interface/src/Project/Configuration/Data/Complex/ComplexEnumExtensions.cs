/*
 * Maps aggregation and offset operations to the operator text placed between operands. Arithmetic
 * operators come back bare, while logical and comparison ones are padded with spaces (" AND ", "
 * <> "). Any value without a case returns an empty string.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	public static class ComplexEnumExtensions
	{
		public static string GetStringLiteral(this AggregationOperation instance)
		{
			switch (instance)
			{
				case AggregationOperation.Add:
					return "+";
				case AggregationOperation.Subtract:
					return "-";
				case AggregationOperation.Multiply:
					return "*";
				case AggregationOperation.Divide:
					return "/";
				case AggregationOperation.And:
					return " AND ";
				case AggregationOperation.Or:
					return " OR ";
				case AggregationOperation.Equal:
					return " = ";
				case AggregationOperation.Unequal:
					return " <> ";
			}
			return string.Empty;
		}

		/// <summary>
		/// Only the four arithmetic operations are mapped here, so any other value yields an empty
		/// string.
		/// </summary>
		public static string GetStringLiteral(this OffsetOperation instance)
		{
			switch (instance)
			{
				case OffsetOperation.Add:
					return "+";
				case OffsetOperation.Subtract:
					return "-";
				case OffsetOperation.Multiply:
					return "*";
				case OffsetOperation.Divide:
					return "/";
			}
			return string.Empty;
		}
	}
}
