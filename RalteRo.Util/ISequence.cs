/*
 * Contract for a disposable source that asynchronously yields long values through a cancellable
 * Next.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace RalteRo.Util
{
	public interface ISequence : IDisposable
	{
		Task<long> Next(CancellationToken cancellationToken = default(CancellationToken));
	}
}
