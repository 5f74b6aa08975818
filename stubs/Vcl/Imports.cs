// Stand-in for the vendor's VCL runtime loader (Vcl.Imports). The real VCL_LoadLibrary loads a native
// designer package (.bpl); that package does not exist here, so this only hands out a new handle per call.
using System;
using System.Reflection;
using System.Threading;

namespace Vcl
{
    public static class Imports
    {
        static int _LastHandle;

        public static IntPtr VCL_LoadLibrary(Assembly assembly, string libraryName)
        {
            return new IntPtr(Interlocked.Increment(ref _LastHandle));
        }
    }
}
