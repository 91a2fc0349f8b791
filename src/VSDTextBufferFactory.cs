/*
 * Builds VSDTextBuffer wrappers around new text lines made by the editor factory's
 * CodeWindowUtils. Each CreateTextBuffer call yields a fresh buffer that subscribes to its own
 * line events when it is created.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
  class VSDTextBufferFactory : VSDITextBufferFactory
  {
    private VSDEditorFactory _editorFactory;
    public VSDTextBufferFactory(VSDEditorFactory iEditorFactory)
    {
      _editorFactory = iEditorFactory;
    }

    /// <summary>
    /// Create a code buffer.
    /// </summary>
    public VSDITextBuffer CreateTextBuffer()
    {
      Microsoft.VisualStudio.TextManager.Interop.IVsTextLines lines = _editorFactory.CodeWindowUtils.CreateTextBuffer();
      return new VSDTextBuffer(lines);
    }
  }
}
