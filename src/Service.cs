/*
 * Declares an empty class with no members, so nothing here runs.
 */
using System.ServiceProcess;

namespace jalroTix
{
	class Service
	{
	}
}
