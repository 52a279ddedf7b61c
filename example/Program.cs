using System;

/// <summary>
/// Does the host's part: creates the plug-in class by name and calls its four methods.
/// </summary>
internal class Program
{
    private static void Main()
    {
        Type type = Type.GetType("Subassembly.FSS_Planumsknick_einseitig, FSS_Planumsknick_einseitig", true);
        object subassembly = Activator.CreateInstance(type);
        foreach (string methodName in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
        {
            type.GetMethod(methodName).Invoke(subassembly, null);
        }
    }
}
