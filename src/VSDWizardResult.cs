/*
 * Lists wizard outcomes numbered from zero: Previous, Next, Finish, Cancel.
 */
namespace com.quavanex.alsavel.codegen.Infra
{
    internal enum VSDWizardResult
    {
        Previous = 0,
        Next,
        Finish,
        Cancel
    }
}
