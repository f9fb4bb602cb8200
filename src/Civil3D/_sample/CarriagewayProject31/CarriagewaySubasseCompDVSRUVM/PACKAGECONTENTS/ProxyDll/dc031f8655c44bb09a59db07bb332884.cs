/*
 * Builds a proxy assembly next to this one and forwards calls to it by reflection. On first use,
 * the static constructor decides whether to regenerate the proxy DLL from a text template beside
 * the host executable. If so, it fills the template's placeholders and compiles the result, then
 * loads the DLL and caches four method handles and one proxy instance in static fields. The public
 * methods all share that one proxy object.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;

namespace Subassembly
{
    internal class Carriageway
    {
        /// <summary>
        /// Set once by InitializeMethods and used as the target of every forwarded call, whichever
        /// Carriageway instance makes it.
        /// </summary>
        static private object _subassemblyProxy;
        static private MethodInfo _DrawMethod;
        static private MethodInfo _GetLogicalNamesMethod;
        static private MethodInfo _GetInputParametersMethod;
        static private MethodInfo _GetOutputParametersMethod;

        static Carriageway()
        {
			_subassemblyProxy = null;
			_DrawMethod = null;
			_GetLogicalNamesMethod = null;
			_GetInputParametersMethod = null;
			_GetOutputParametersMethod = null;

			string strExecutingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string dllFile = Path.Combine(strExecutingPath, "dc031f8655c44bb09a59db07bb332884_Proxy.dll");

			string strTemplatePath = Path.GetDirectoryName(Application.ExecutablePath);
			string tplFile = Path.Combine(strTemplatePath, "ProxyDllTemplate.tpl");

			//Check if proxy dll is existing and up-to-date.
			bool isCompileRequired = false;
			// The proxy is recompiled when the DLL is absent, or when the template was written
			// after the DLL, for example when the template has been saved since the DLL was built.
			if (!File.Exists(dllFile))
			{
				isCompileRequired = true;
			}
			else
			{
				if(File.Exists(tplFile))
				{
					DateTime dllDateTime = File.GetLastWriteTime(dllFile);
					DateTime tplDateTime = File.GetLastWriteTime(tplFile);
					if (dllDateTime < tplDateTime)
					{
						isCompileRequired = true;
					}
				}
				else
				{
					//No template: keep the existing proxy dll.
				}
			}

			if (isCompileRequired)
			{
				//Fill the codes.
				//"Carriageway" is the sub-assembly name.
				//"dc031f8655c44bb09a59db07bb332884" is the xaml file name.
				//"13.3.854.0" is the data version of this xaml file.
				string sourceCodes = File.ReadAllText(tplFile);
				// Replace swaps every occurrence of a placeholder, so the template may use each
				// one several times.
				sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "Carriageway");
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "dc031f8655c44bb09a59db07bb332884");
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.3.854.0");

				//Fill the referenced assemblies.
				string sysWinForm = "System.Windows.Forms.dll";
				string csharp = "Microsoft.CSharp.dll";
				string system = "System.dll";
				string[] assembliesReferenced = new string[] { sysWinForm, csharp, system };

				// The old file is removed first so the compiler writes a fresh output at the same
				// path.
				if (File.Exists(dllFile))
					File.Delete(dllFile);

				CompileCodes(sourceCodes, assembliesReferenced, dllFile);
			}

			InitializeMethods(dllFile);
        }

        static void InitializeMethods(string dllFile)
        {
			try
			{
				Assembly assemblyToLoad = Assembly.LoadFrom(dllFile);

				// Passing true makes GetType throw when the type is not found, so control goes to
				// the catch below.
				Type type = assemblyToLoad.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Carriageway", true);

				_DrawMethod = type.GetMethod("Draw");
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch (Exception)
			{
			}
        }

		static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			//Set compile parameters. 
			CompilerParameters compilerParameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			compilerParameters.GenerateExecutable = false;

			//Start to compile.
			using (CSharpCodeProvider cSharpCodeProvider = new CSharpCodeProvider())
			{
				CompilerResults compileResult = cSharpCodeProvider.CompileAssemblyFromSource(compilerParameters, new string[] { sourceCodes });
				if (compileResult.Errors.HasErrors)
				{
					// Because this is reached from the static constructor, the error makes the
					// type fail to initialise.
					throw new ApplicationException("Failed to compile assembly from source!" + compileResult.Errors.ToString());
				}
			}
		}

		public void Draw()
		{
            // Passing null supplies no arguments, which matches the parameterless methods looked
            // up by name.
            _DrawMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetLogicalNames()
		{
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetInputParameters()
		{
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
    }
}
