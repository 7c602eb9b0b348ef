/*
 * A colour element of a style; it takes the events up to the end of its top tag.
 */
using System;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public class VRSColour : RDObject
  {
    public VRSColour(RDObject parent, string topTag) : base(parent,topTag)
    {
    }
  }
}
