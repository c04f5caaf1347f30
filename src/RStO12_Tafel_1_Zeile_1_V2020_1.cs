/*
 * Wraps a subassembly whose code lives in a separately built proxy DLL beside this assembly,
 * forwarding four parameterless calls to it through reflection. On first use the static
 * constructor decides whether that DLL must be generated: it is built when missing or when a
 * template file beside the host executable is newer than it, and an existing DLL is loaded as is
 * when no template exists. Building fills placeholders in the template text and compiles it with
 * CodeDOM. InitializeMethods then loads the DLL and caches the method handles plus one proxy
 * instance that every wrapper instance shares.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace Subassembly
{
    class RStO12_Tafel_1_Zeile_1_V2020_1
    {
        /// <summary>
        /// Set once by InitializeMethods and shared by all instances of this wrapper.
        /// </summary>
        private static object _subassemblyProxy = null;
        /// <summary>
        /// GetMethod gives null when the proxy type has no public method of that name, so a missing
        /// member only shows up when it is invoked.
        /// </summary>
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// Runs once per AppDomain, before first use; an exception here (read, compile or load failure)
        /// surfaces as TypeInitializationException and the type stays unusable.
        /// </summary>
        static RStO12_Tafel_1_Zeile_1_V2020_1()
        {
            string currentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string subassemblyDLLPath = System.IO.Path.Combine(currentDirectory, "2c55732cf4884d61a278d7a004c73aef_Proxy.dll");

            string expressAppDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            string proxyTemplatePath = System.IO.Path.Combine(expressAppDirectory, "ProxyDllTemplate.tpl");

            bool needBuildProxyDll = false;
            if (!System.IO.File.Exists(subassemblyDLLPath))
            {
                needBuildProxyDll = true;
            }
            else
            {
                if (System.IO.File.Exists(proxyTemplatePath))
                {
                    DateTime subassemblyDLLTime = System.IO.File.GetLastWriteTime(subassemblyDLLPath);
                    DateTime proxyTemplateTime = System.IO.File.GetLastWriteTime(proxyTemplatePath);
                    // Example: a DLL written before the template's last change is rebuilt; equal
                    // timestamps keep the existing DLL.
                    if(subassemblyDLLTime < proxyTemplateTime)
                    {
                        needBuildProxyDll = true;
                    }
                }
                else
                {
                    //Template file no exists, Use the dll directly.
                    InitializeMethods(subassemblyDLLPath);
                    return;
                }
            }

            // If neither DLL nor template exists, reading the template below throws, so type
            // initialization fails.
            if (needBuildProxyDll)
            {
                //Build Proxy Dll
                string proxyCodeTemplate = System.IO.File.ReadAllText(proxyTemplatePath);
                // A placeholder absent from the template leaves the text unchanged rather than
                // failing.
                string proxyCode_Subassembly = proxyCodeTemplate.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_1_Zeile_1_V2020_1");
                proxyCode_Subassembly = proxyCode_Subassembly.Replace("%XamlFileName_Proxy%", "2c55732cf4884d61a278d7a004c73aef");
                proxyCode_Subassembly = proxyCode_Subassembly.Replace("%Version_Proxy%", "13.0.1361.0");

                var assemblyDLLFiles = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // Removing the old DLL first means a failed compile leaves no DLL behind, so the
                // next initialization tries to build again.
                if (System.IO.File.Exists(subassemblyDLLPath))
                {
                    System.IO.File.Delete(subassemblyDLLPath);
                }

                CompileCodes(proxyCode_Subassembly, assemblyDLLFiles, subassemblyDLLPath);
            }

            InitializeMethods(subassemblyDLLPath);
        }

        private static void InitializeMethods(string dllFile)
        {
            // A load failure is rethrown with its cause, so the type fails to initialize.
            try
            {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw instead of returning null, and that
                // exception is wrapped below.
                Type modelItemType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_1_Zeile_1_V2020_1", true);
                _DrawMethod = modelItemType.GetMethod("Draw");
                _GetLogicalNamesMethod = modelItemType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = modelItemType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = modelItemType.GetMethod("GetOutputParameters");
                // Needs a public parameterless constructor on the proxy type.
                _subassemblyProxy = Activator.CreateInstance(modelItemType);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load proxy assembly!", ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; GenerateExecutable false produces a
            // class library at the output path.
            System.CodeDom.Compiler.CompilerParameters compilerParams = 
                new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true)
                { GenerateExecutable = false };

            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromSource(compilerParams, sourceCodes);

                // Only errors fail the build; warnings alone are ignored.
                if (results.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(results.Errors)));
                }
            }
        }
        /// <summary>
        /// Any exception thrown by the proxy method arrives wrapped in TargetInvocationException,
        /// and the proxy's return value is discarded.
        /// </summary>
        public void Draw()
        {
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
