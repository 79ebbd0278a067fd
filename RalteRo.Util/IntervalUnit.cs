/*
 * Interval units stored as ushort; Unknown is zero, so default values read Unknown.
 */
namespace RalteRo.Util
{
	public enum IntervalUnit : ushort
	{
		Unknown ,
		Milliseconds ,
	}
}
