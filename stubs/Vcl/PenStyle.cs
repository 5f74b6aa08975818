// Stand-in for the vendor's VCL pen style enumeration (Vcl.PenStyle), used by the plotting controls' pens.
namespace Vcl
{
    public enum PenStyle
    {
        Dash
    }
}
