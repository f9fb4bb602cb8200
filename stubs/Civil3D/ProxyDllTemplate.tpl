//Stand-in for the runtime template of Civil 3D, which runs the subassembly's xaml: each call prints what it was filled with.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		void Print(string method)
		{
			Console.WriteLine("%SubassemblyClassName_Proxy%." + method + " runs %XamlFileName_Proxy%.xaml %Version_Proxy%");
		}

		public void GetLogicalNames()
		{
			Print("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Print("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Print("GetOutputParameters");
		}

		public void Draw()
		{
			Print("Draw");
		}
	}
}
