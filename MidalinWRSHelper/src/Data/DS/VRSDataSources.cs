/*
 * Root of a report data (query) tree.
 */
using System;
using Midalin.WRS.Helper.Data.RD;

namespace Midalin.WRS.Helper.Data.DS
{
  [Serializable]
  public class VRSDataSources : RDObject
  {
    public VRSDataSources(RDObject parent) : base(parent,null)
    {
    }
  }
}
