/*
 * Button kinds, internal to the assembly; the default value zero is Middle, not None.
 */
using System.Windows;
using System.Windows.Controls;
using Online;

namespace Online.Views
{
    enum ButtonTypes
    {
        Middle,
        Left,
        Right,
        None,
    }
}
