/*
 * Contract for types that serialize themselves through an ObjectTable.AccessStream.
 */
namespace Playful.SuperLucky.Records
{
	public interface ISerializeToObjectTable
	{
		void SerializeToObjectTable(ObjectTable.AccessStream stream);
	}
}
