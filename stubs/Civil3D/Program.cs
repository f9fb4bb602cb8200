//Stand-in for Civil 3D: loads a subassembly dll, creates its class and makes the four calls that the host makes.
using System;
using System.Reflection;

namespace Civil3D
{
	static class Program
	{
		static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			object subassembly = Activator.CreateInstance(type, true);
			foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			{
				type.GetMethod(method).Invoke(subassembly, null);
			}
		}
	}
}
