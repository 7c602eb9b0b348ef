/*
 * Root of a report style tree. Each non-empty Chart element gets a VRSChartStyle of its own.
 */
using System;
using System.Collections.Generic;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public class VRSReport : RDObject
  {
    public List<VRSChartStyle> Charts=new List<VRSChartStyle>();

    public VRSReport(RDObject parent) : base(parent,null)
    {
    }

    public override RDObject StartTag(string tag, bool isEmptyTag, Dictionary<string,string> attributes)
    {
      RDObject newRDO=this;
      if(tag=="Chart" && !isEmptyTag)
      {
        VRSChartStyle chart=new VRSChartStyle(this,"Chart");
        Charts.Add(chart);
        newRDO=chart;
      }
      _currentTag=tag;
      return newRDO;
    }
  }
}
