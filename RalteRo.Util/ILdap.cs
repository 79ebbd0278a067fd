/*
 * Declares yes-or-no checks of a user's admin, operator, engineer or named-group membership.
 */
using System.Net.NetworkInformation;

namespace RalteRo.Util
{
	public interface ILdap
	{
		bool IsUserAdmin(string user);
		bool IsUserOperator(string user);
		bool IsUserEngineer(string user);
		bool IsUserInGroup(string user, string group);
	}
}
