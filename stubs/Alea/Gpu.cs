// Stand-in for the Alea GPU library, which no package registry serves.
// It offers only the members RABBIT calls and runs every GPU loop on the CPU.
// On a machine with Alea GPU, reference the real package instead of this project.
using System;

namespace Alea
{
    public class Gpu
    {
        public static Gpu Default { get; } = new Gpu();

        public object Device
        {
            get { return "CPU (Alea stand-in)"; }
        }
    }
}

namespace Alea.Parallel
{
    public static class GpuExtension
    {
        public static void For(this Gpu gpu, int from, int to, Action<int> op)
        {
            System.Threading.Tasks.Parallel.For(from, to, op);
        }
    }
}
