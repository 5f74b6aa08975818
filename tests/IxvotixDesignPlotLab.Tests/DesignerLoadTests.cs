/*
 * Checks that ModuleInitializer.Run sets a library handle and that building each designer and
 * editor type, and calling GetDesigner, leaves that same handle in place. The handle is read by
 * reflection from the private static _LibraryHandle field of LocalEditorsAccess.
 */
using System;
using System.Reflection;
using Ixvotix.Design.PlotLab;
using Xunit;

namespace IxvotixDesignPlotLab.Tests
{
    public class DesignerLoadTests
    {
        /// <summary>
        /// If the field is renamed, GetField returns null and the test throws instead of reading a
        /// handle.
        /// </summary>
        static IntPtr LibraryHandle()
        {
            return (IntPtr)typeof(LocalEditorsAccess)
                .GetField("_LibraryHandle", BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null);
        }

        [Fact]
        public void HookRunLoadsTheDesignerPackageOnceForAllDesigners()
        {
            ModuleInitializer.Run();
            IntPtr handle = LibraryHandle();
            Assert.NotEqual(IntPtr.Zero, handle);

            new LocalControlDesigner().Dispose();
            new LocalHostControlDesigner().Dispose();
            new LocalComponentDesigner().Dispose();
            new LocalPropertyEditor();
            LocalEditorsAccess.GetDesigner();

            Assert.Equal(handle, LibraryHandle());
        }
    }
}
