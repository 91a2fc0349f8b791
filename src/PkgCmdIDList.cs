/*
 * Holds the numeric command identifier exposed under the name VSDRefresh.
 */
namespace com.quavanex.alsavel.codegen.Infra
{
    static class PkgCmdIDList
    {
        public const int VSDRefresh = 0x303;
    };
}
