/*
 * Declares one call that turns a maximum duration into a progress log builder.
 */
using System.Runtime.CompilerServices;

namespace RalteRo.Util
{
	public interface IProgressFailLog
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		IProgressLogBuilder Lapse(System.TimeSpan maxDuration);
	}
}
