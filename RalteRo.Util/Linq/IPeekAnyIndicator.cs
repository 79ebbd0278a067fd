/*
 * Covariant sequence whose own Any method wins over LINQ's Any extension when called.
 */
using System.Collections;
using System.Collections.Generic;

namespace RalteRo.Util.Linq
{
	public interface IPeekAnyIndicator<out T> : IEnumerable<T>
	{
		bool Any();
	}
}
