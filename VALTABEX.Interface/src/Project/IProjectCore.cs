namespace VALTABEX.Interface.Project
{
	/// <summary>
	/// Core of everything that belongs to a project: configuration, data, events and extensions.
	/// </summary>
	public interface IProjectCore : IBCONObject
	{
	}

	/// <summary>
	/// Marks objects whose changes are kept in revisions.
	/// </summary>
	public interface IRevisionable
	{
	}
}
