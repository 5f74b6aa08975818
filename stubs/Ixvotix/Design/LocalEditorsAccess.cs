// Stand-in for the designer hooks of the two packages the PlotLab designer depends on
// (Ixvotix.Design.BasicLab, Ixvotix.Design.PlotLabBasic); their native designer libraries are not here.
namespace Ixvotix.Design.BasicLab
{
    public class LocalEditorsAccess
    {
        public static void ____ForceInit____()
        {
        }
    }
}

namespace Ixvotix.Design.PlotLabBasic
{
    public class LocalEditorsAccess
    {
        public static void ____ForceInit____()
        {
        }
    }
}
