/*
 * Covariant pull iterator pairing Next, which yields an item, with a HasNext flag.
 */
namespace RalteRo.Util.Linq
{
	public interface IIterator<out T>
	{
		T Next();
		bool HasNext { get; }
	}
}
