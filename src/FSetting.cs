/*
 * Declares two byte-backed enums whose members take implicit values counting up from zero.
 */
namespace Framework
{
    public enum LayoutTheme : byte
    {
        Standard,
        ExpandWorkspace,
        DockedWindow
    }

    public enum dialogRslt : byte
    {
        Yes,
        No,
        BackUp,
        Cancel,
        BackUpExit
    }
}
