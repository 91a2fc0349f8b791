using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
  /// <summary>
  /// The MTL template processor that VSDProcessorFactory hands to extensions.
  /// </summary>
  class MTTEvaluatorWrapper : MTLIProcessor
  {
  }
}
