namespace VALTABEX.Interface.Project.Data
{
	#region VALTABEXError

	/// <summary>
	/// Standard sender and arguments signature for error events.
	/// </summary>
	public delegate void VALTABEXError(object sender, VALTABEXErrorArgs e);
	
	#endregion
}
