/*
 * A data contract with no members, so serialized it carries no values.
 */
using System.Runtime.Serialization;

namespace Norrivio.Chargers.BackendCommon
{
	[DataContract]
	public class CategoryData
	{
	}
}
