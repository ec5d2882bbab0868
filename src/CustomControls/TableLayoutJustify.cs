/*
 * Lists three horizontal alignment choices: left, center and right.
 */
using System.Windows.Forms;

namespace pelrora.CustomControls
{
    enum TableLayoutJustify
    {
        Left,
        Center,
        Right
    }
}
