/*
 * Pairs a Task with a first-seen time; as a struct, assignments copy both fields.
 */
using System.Threading.Tasks;

namespace RalteRo.Util.Monitor
{
	public struct TaskData
	{
		public Task Task;
		public System.DateTime FirstSeen;
	} // struct
}
