/*
 * Message returns the builder so calls can chain; for Write's omitted arguments the compiler fills
 * in the caller's member name, file path and line.
 */
using System.Runtime.CompilerServices;

namespace RalteRo.Util
{
	public interface IProgressLogBuilder
	{
		IProgressLogBuilder Message(string format, params object[] args);

		void Write(
			[CallerMemberName] string callerMemberName = null,
			[CallerFilePath] string callerFilePath = null,
			[CallerLineNumber] int callerLine = 0);
	}
}
