/*
 * Event data carrying an error message, an optional exception and the UTC creation time. All
 * fields are readonly, and NETException stays null unless the third constructor is used.
 */
using System;
using System.Runtime.Versioning;


namespace VALTABEX.Interface
{
	public class VALTABEXErrorArgs : EventArgs
	{
		public readonly Exception NETException;
		public readonly string Message = string.Empty;
		public readonly DateTime EventTime = DateTime.UtcNow;

		public VALTABEXErrorArgs() : base()
		{
		}
		public VALTABEXErrorArgs(string Message) : base()
		{
			this.Message = Message;
		}
		public VALTABEXErrorArgs(string Message, Exception NETException)
		{
			this.Message = Message;
			this.NETException = NETException;
		}
	}
}
