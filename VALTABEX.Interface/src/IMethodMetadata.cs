using System;

namespace VALTABEX.Interface
{
	/// <summary>
	/// What a service method reports besides its return value: its result code, errors and
	/// information. It travels with the call to a server and back.
	/// </summary>
	public interface IMethodMetadata
	{
		int MethodResult { get; set; }
		IMethodError[] MethodErrors { get; }
		IMethodInformation[] MethodInformation { get; }

		void AddMethodError(string Message, string Source, MethodErrorType ErrorType, object[] Parameters);
		void AddMethodException(Exception Ex);
		void AddMethodInformation(IMethodInformation Information);
		void AddMethodInformation(string Message, string Source, MethodInformationType InformationType);
		void AddMethodInformation(string Message, string Source, MethodInformationType InformationType, int MaximumValue, int ActualValue);
	}

	public interface IMethodError
	{
		string Message { get; set; }
		string Source { get; set; }
		MethodErrorType ErrorType { get; set; }
		object[] Parameters { get; set; }
	}

	public interface IMethodInformation
	{
		string Message { get; set; }
		/// <summary>
		/// Lets a caller tag its request, e.g. "requestId", to find its own answer among others.
		/// </summary>
		string MethodContext { get; set; }
		string Source { get; set; }
		MethodInformationType InformationType { get; set; }
		int MaximumValue { get; set; }
		int ActualValue { get; set; }
	}

	public enum MethodErrorType
	{
		Exception,
		InvalidArgument,
		InvalidIDParam,
		InvalidParameters,
		InvalidParameterUsage
	}

	public enum MethodInformationType
	{
		OK,
		ServerFallbackDenied,
		MaximumClientCountExceeded
	}

	public enum ServiceMethodResult
	{
		SuccessfulResult = 1
	}
}
