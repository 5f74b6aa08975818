// Stand-ins for the vendor's VCL designer and editor base classes (namespace Vcl), on the WinForms design-time types.
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Vcl
{
    public class VclControlDesigner : ControlDesigner
    {
    }

    public class VclHostControlDesigner : ParentControlDesigner
    {
    }

    public class VclComponentDesigner : ComponentDesigner
    {
    }

    public class VclPropertyEditor : UITypeEditor
    {
    }

    public class VCLCustomCollectionEditor<TCollection, TItem> : CollectionEditor
    {
        public VCLCustomCollectionEditor(Type type) : base(type)
        {
        }
    }
}
