/*
 * Implements IMethodMetadata as a serializable record a service method fills while it runs: errors
 * and information go into two private lists, and MethodResult starts at -1. The array properties
 * return fresh copies, so callers cannot add to the lists through them. Every Add overload funnels
 * into a single list Add.
 */
using System;
using System.Collections.Generic;

namespace VALTABEX.Interface
{
	[Serializable]
	public class MethodMetadata : IMethodMetadata
	{
		private readonly List<IMethodError> _MethodErrors = new List<IMethodError>();
		private readonly List<IMethodInformation> _MethodInformation = new List<IMethodInformation>();

		/// <summary>
		/// -1 until the method sets a result.
		/// </summary>
		public int MethodResult { get; set; } = -1;

		public IMethodError[] MethodErrors
		{
			// A new array per read; it holds the same error objects, so editing one changes the
			// stored one.
			get { return _MethodErrors.ToArray(); }
		}

		public IMethodInformation[] MethodInformation
		{
			get { return _MethodInformation.ToArray(); }
		}

		public void AddMethodError(string Message, string Source, MethodErrorType ErrorType, object[] Parameters)
		{
			_MethodErrors.Add(new MethodError { Message = Message, Source = Source, ErrorType = ErrorType, Parameters = Parameters });
		}

		public void AddMethodException(Exception Ex)
		{
			// Keeps only the exception's message and source, dropping stack trace and inner
			// exceptions; a null Ex throws.
			AddMethodError(Ex.Message, Ex.Source, MethodErrorType.Exception, null);
		}

		public void AddMethodInformation(IMethodInformation Information)
		{
			_MethodInformation.Add(Information);
		}

		public void AddMethodInformation(string Message, string Source, MethodInformationType InformationType)
		{
			AddMethodInformation(new MethodInformation { Message = Message, Source = Source, InformationType = InformationType });
		}

		public void AddMethodInformation(string Message, string Source, MethodInformationType InformationType, int MaximumValue, int ActualValue)
		{
			AddMethodInformation(new MethodInformation { Message = Message, Source = Source, InformationType = InformationType, MaximumValue = MaximumValue, ActualValue = ActualValue });
		}
	}

	[Serializable]
	public class MethodError : IMethodError
	{
		public string Message { get; set; }
		public string Source { get; set; }
		public MethodErrorType ErrorType { get; set; }
		public object[] Parameters { get; set; }
	}

	[Serializable]
	public class MethodInformation : IMethodInformation
	{
		public string Message { get; set; }
		/// <summary>
		/// Both string overloads of AddMethodInformation leave this null; only a caller passing a
		/// whole MethodInformation can set it.
		/// </summary>
		public string MethodContext { get; set; }
		public string Source { get; set; }
		public MethodInformationType InformationType { get; set; }
		public int MaximumValue { get; set; }
		public int ActualValue { get; set; }
	}
}
