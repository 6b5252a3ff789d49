/*
 * Logging contract for plain messages and for crash reports that pair an exception with a message.
 */
using System;

namespace Lannetra.Core.DependencyServices
{
	public interface ILogging
	{
		void Log(string msg);
		void LogCrash(Exception ex, string msg);
	}
}
