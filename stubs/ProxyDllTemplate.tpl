// Stand-in for the host's proxy template: each call prints its name and the filled-in values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Console.WriteLine("Draw: %SubassemblyClassName_Proxy%, %XamlFileName_Proxy%.xaml, %Version_Proxy%");
        }
        public void GetLogicalNames()
        {
            Console.WriteLine("GetLogicalNames: %SubassemblyClassName_Proxy%, %XamlFileName_Proxy%.xaml, %Version_Proxy%");
        }
        public void GetInputParameters()
        {
            Console.WriteLine("GetInputParameters: %SubassemblyClassName_Proxy%, %XamlFileName_Proxy%.xaml, %Version_Proxy%");
        }
        public void GetOutputParameters()
        {
            Console.WriteLine("GetOutputParameters: %SubassemblyClassName_Proxy%, %XamlFileName_Proxy%.xaml, %Version_Proxy%");
        }
    }
}
