/*
 * Holds a popup dialog's two answers, shaped like ConfirmDialogResult.
 */
namespace WWMPCLauncher
{
    internal enum PopupDialogResult
    {
        Yes,
        No
    }
}
