/*
 * Holds a confirmation dialog's two possible answers: Yes or No.
 */
namespace WWMPCLauncher
{
    internal enum ConfirmDialogResult
    {
        Yes,
        No
    }
}
