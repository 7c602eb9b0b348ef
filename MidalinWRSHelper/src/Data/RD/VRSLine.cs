/*
 * A line element of a style; it takes the events up to the end of its top tag.
 */
using System;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public class VRSLine : RDObject
  {
    public VRSLine(RDObject parent, string topTag) : base(parent,topTag)
    {
    }
  }
}
