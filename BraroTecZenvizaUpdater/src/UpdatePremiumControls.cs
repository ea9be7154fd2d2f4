/*
 * Declares the button styles the update dialogs draw and the three answers an update prompt
 * returns.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Updater
{
    internal enum UpdateButtonKind
    {
        Primary,
        Secondary,
        Ghost
    }

    internal enum UpdatePromptResult
    {
        Later,
        Update,
        Exit
    }
}
