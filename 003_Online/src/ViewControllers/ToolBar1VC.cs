/*
 * An internal class whose only constructor is empty, so it holds no state.
 */
namespace Online.ViewControllers
{
    class ToolBar1VC
    {
        public ToolBar1VC()
        {
            
        }
    }
}
