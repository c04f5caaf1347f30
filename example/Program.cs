// Stand-in for the road-design CAD host: loads the subassembly by name, creates it and calls it as the host does.
using System;
using System.Reflection;

namespace Example
{
    class Program
    {
        static void Main()
        {
            Type subassemblyType = Assembly.Load("RStO12_Tafel_1_Zeile_1_V2020_1").GetType("Subassembly.RStO12_Tafel_1_Zeile_1_V2020_1", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            foreach (string methodName in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                subassemblyType.GetMethod(methodName).Invoke(subassembly, null);
            }
        }
    }
}
