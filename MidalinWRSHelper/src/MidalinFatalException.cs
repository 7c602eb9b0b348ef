/*
 * A failure that ends the processing of a report, such as errors found while loading its data.
 */
using System;

namespace Midalin.WRS.Helper
{
  [Serializable]
  public class MidalinFatalException : Exception
  {
    public MidalinFatalException(string message) : base(message)
    {
    }
  }
}
