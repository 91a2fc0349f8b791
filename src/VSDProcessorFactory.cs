/*
 * Each CreateProcessor call returns a new MTTEvaluatorWrapper instance.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
  class VSDProcessorFactory : MTLIProcessorFactory
  {
    public VSDProcessorFactory()
    {
    }

    public MTLIProcessor CreateProcessor()
    {
      return new MTTEvaluatorWrapper();
    }

  }
}
