using System;
using System.Reflection;

namespace VPNHost
{
	/// <summary>
	/// Does the desktop caller's part: for each "type method argument" triple on the command line,
	/// calls that public static int M(string) of VPNmanaged.dll by name, all in one process.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0 || args.Length % 3 != 0)
			{
				Console.Error.WriteLine("usage: VPNHost.exe <type> <method> <argument> [<type> <method> <argument> ...]");
				return 2;
			}
			Assembly library = Assembly.Load("VPNmanaged");
			for (int i = 0; i < args.Length; i += 3)
			{
				MethodInfo method = library.GetType(args[i], true).GetMethod(args[i + 1], new Type[] { typeof(string) });
				object result = method.Invoke(null, new object[] { args[i + 2] });
				Console.WriteLine(args[i] + "." + args[i + 1] + " returned " + result);
			}
			return 0;
		}
	}
}
