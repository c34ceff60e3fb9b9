using System;
using VALTABEX.Interface.Project.Configuration.Access;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on Operators; the other one stays null.
	/// </summary>
	public class OperatorsEventArgs : EventArgs
	{
		public readonly IOperator Operator;
		public readonly IOperator[] Operators;

		public OperatorsEventArgs(IOperator Operator)
		{
			this.Operator = Operator;
		}

		public OperatorsEventArgs(IOperator[] Operators)
		{
			this.Operators = Operators;
		}
	}
}
