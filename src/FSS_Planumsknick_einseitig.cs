/*
 * Builds and wraps a proxy type at runtime from a text template. The static constructor compiles a
 * proxy DLL next to this assembly when that DLL is missing or older than the template beside the
 * application executable. It then loads the DLL by reflection and caches four method handles and
 * one proxy instance. Every instance of this class shares that static state, and each public
 * method forwards a parameterless call to the shared proxy. Any compile or load failure surfaces
 * on first use of the class as a TypeInitializationException wrapping the cause.
 */
using Subassembly;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Subassembly
{
    internal class FSS_Planumsknick_einseitig
    {
        /// <summary>
        /// Holds the single proxy instance that all wrapper instances call into; InitializeMethods
        /// sets it once.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;
        
        static FSS_Planumsknick_einseitig()
        {
            string thisAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFile = Path.Combine(thisAssemblyFolder, "a8d4ccfb97d4406892fbbc23ed8370b1_Proxy.dll");
            
            string exeFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string codeTemplateFile = Path.Combine(exeFolder, "ProxyDllTemplate.tpl");
            
            // A rebuild happens when the DLL is absent, or when both files exist and the
            // template's write time is later. For example, a template saved after the DLL was
            // built triggers recompilation.
            bool update = false;
            if (!File.Exists(dllFile)) update = true;
            else
            {
                // If the DLL exists but the template does not, the existing DLL is used as it is.
                if (File.Exists(codeTemplateFile))
                {
                    DateTime dllLastModified = File.GetLastWriteTime(dllFile);
                    DateTime templateLastModified = File.GetLastWriteTime(codeTemplateFile);
                    if (dllLastModified < templateLastModified) update = true;
                }
            }
            
            if (update)
            {
                string strTemplate = File.ReadAllText(codeTemplateFile);
                
                // Fills the template's placeholder tokens with this subassembly's class name, its
                // XAML file name and its version.
                string output = strTemplate.Replace("%SubassemblyClassName_Proxy%", "FSS_Planumsknick_einseitig");
                output = output.Replace("%XamlFileName_Proxy%", "a8d4ccfb97d4406892fbbc23ed8370b1");
                output = output.Replace("%Version_Proxy%", "10.4.524.0");

                string[] references = { @"System.Windows.Forms.dll", @"Microsoft.CSharp.dll", @"System.dll" };
                
                if (File.Exists(dllFile)) File.Delete(dllFile);
                CompileCodes(output, references, dllFile);
            }
            
            // Initialize methods
            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly assemblyIns = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw inside the try, so the wrapper exception
                // reports it.
                Type type = assemblyIns.GetType("Autodesk.SubassemblyComposer.CivilRuntime.FSS_Planumsknick_einseitig", true);
                // Lookup is by name only, so if a name has public overloads, GetMethod throws
                // AmbiguousMatchException.
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                // Requires a public parameterless constructor on the proxy type.
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                // A failed load aborts the static constructor, with the cause as the inner exception.
                throw new System.ApplicationException("Failed to load the proxy type from " + dllFile + "!", ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks the compiler to include debug information in the output DLL.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, new string[] { sourceCodes });
                
                if (cr.Errors.HasErrors)
                {
                    // Each compiler error's text goes on its own line after the summary.
                    throw new System.ApplicationException("Failed to compile assembly from source!" + System.Environment.NewLine + string.Join(System.Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(cr.Errors)));
                }
            }
        }

        #region Public methods

        public void Draw()
        {
            // Passing null as the arguments means the proxy method must take no parameters. Its
            // return value is discarded, and anything it throws arrives wrapped in
            // TargetInvocationException.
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
        
        #endregion
    }
}
