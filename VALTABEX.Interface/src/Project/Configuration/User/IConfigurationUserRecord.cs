/*
 * A user record whose data can be held as an object, a string or a byte array, tagged by a
 * string-array descriptor.
 */
namespace VALTABEX.Interface.Project.Configuration.User
{
	#region IConfigurationUserRecord

	public interface IConfigurationUserRecord : IConfigurationBase
	{
		object DataObject {get; set;}
		string DataString {get; set;}
		byte[] DataArray {get; set;}
		string[] RecordDescriptor {get; set;}
	}

	#endregion
}
