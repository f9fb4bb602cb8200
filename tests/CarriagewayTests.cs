/*
 * Runs Civil3D.exe under mono against the subassembly dll in a fresh temp folder, then checks its
 * exit code and combined output to see when the proxy dll is built from ProxyDllTemplate.tpl. The
 * constructor copies the three files in, Run starts the process, and the tests edit or delete the
 * template between runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
	public class CarriagewayTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own folder and its
		/// first run starts with no proxy dll.
		/// </summary>
		string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		string _template;

		public CarriagewayTests()
		{
			Directory.CreateDirectory(_folder);
			_template = Path.Combine(_folder, "ProxyDllTemplate.tpl");
			foreach (string file in new string[] { "Civil3D.exe", "ProxyDllTemplate.tpl", "dc031f8655c44bb09a59db07bb332884.dll" })
			{
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
			}
		}

		//Runs the Civil 3D stand-in on the subassembly dll, as the host loads it.
		int Run(out string output)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "Civil3D.exe dc031f8655c44bb09a59db07bb332884.dll Subassembly.Carriageway");
			start.WorkingDirectory = _folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				// Reading stderr asynchronously while stdout is read to the end keeps either pipe
				// from filling up and stalling the child process.
				Task<string> error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd() + error.Result;
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		[Fact]
		public void FourCallsReachCompiledProxy()
		{
			string output;
			Assert.Equal(0, Run(out output));
			foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			{
				Assert.Contains("Carriageway." + method + " runs dc031f8655c44bb09a59db07bb332884.xaml 13.3.854.0", output);
			}
			Assert.True(File.Exists(Path.Combine(_folder, "dc031f8655c44bb09a59db07bb332884_Proxy.dll")));
		}

		[Theory]
		[InlineData(1, "Carriageway.Draw redrawn")]
		[InlineData(-1, "Carriageway.Draw runs")]
		public void ProxyRebuiltOnlyWhenTemplateIsNewer(int hours, string expected)
		{
			string output;
			// This first run builds the proxy, whose write time the template is then set against.
			Run(out output);
			File.WriteAllText(_template, File.ReadAllText(_template).Replace(" runs ", " redrawn "));
			DateTime proxyTime = File.GetLastWriteTime(Path.Combine(_folder, "dc031f8655c44bb09a59db07bb332884_Proxy.dll"));
			// With 1 the template is an hour newer, so the proxy is rebuilt from the " redrawn "
			// text; with -1 it is older and the " runs " proxy is kept.
			File.SetLastWriteTime(_template, proxyTime.AddHours(hours));
			Assert.Equal(0, Run(out output));
			Assert.Contains(expected, output);
		}

		[Fact]
		public void ProxyKeptWhenTemplateIsMissing()
		{
			string output;
			Run(out output);
			File.Delete(_template);
			Assert.Equal(0, Run(out output));
			Assert.Contains("Carriageway.Draw runs", output);
		}

		[Fact]
		public void TemplateThatDoesNotCompileIsReported()
		{
			// The unclosed brace keeps this template from compiling, and no earlier run has built
			// a proxy.
			File.WriteAllText(_template, "public class %SubassemblyClassName_Proxy% {");
			string output;
			Assert.NotEqual(0, Run(out output));
			Assert.Contains("Failed to compile assembly from source!", output);
		}
	}
}
