/*
 * Declares the callback signature used when a code editor view is closing.
 */
using com.quavanex.alsavel.codegen.Infra.MTLLanguageService;

namespace com.quavanex.alsavel.codegen.Infra
{
    internal delegate void CodeEditorClosingHandler(VSDEditorController iParentController, VSDEditorCodeView iCodeView);
}
