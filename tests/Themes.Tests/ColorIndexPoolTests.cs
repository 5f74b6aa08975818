using Themes.Managers;
using Xunit;

namespace Themes.Tests
{
    // ThemeManager itself holds WPF brushes and cannot load under Mono; its index bookkeeping can.
    public class ColorIndexPoolTests
    {
        [Fact]
        public void FreeColourSkipsIndicesTakenAndReusesFreedOnes()
        {
            ColorIndexPool pool = new ColorIndexPool();
            pool.Take(0);
            pool.Take(2);

            Assert.Equal(1, pool.TakeFree());
            Assert.Equal(3, pool.TakeFree());

            pool.Free(2);
            Assert.Equal(2, pool.TakeFree());

            pool.FreeAll();
            Assert.Equal(0, pool.TakeFree());
        }
    }
}
