// Stand-in for the host's code template ProxyDllTemplate.tpl; the host's real template and its
// runtime are not rebuilt here. Each method writes its own name and the three values put in.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Write(string methodName)
        {
            System.Console.WriteLine(methodName + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw() { Write("Draw"); }

        public void GetLogicalNames() { Write("GetLogicalNames"); }

        public void GetInputParameters() { Write("GetInputParameters"); }

        public void GetOutputParameters() { Write("GetOutputParameters"); }
    }
}
