/*
 * Declares an empty view-controller class whose constructor does no work.
 */
namespace norleZo.ViewControllers
{
    class ToolBar1VC
    {
        public ToolBar1VC()
        {

        }
    }
}
