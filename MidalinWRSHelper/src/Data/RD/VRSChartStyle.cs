/*
 * One chart of a report style: its non-empty XAxis and YAxis elements are read into VRSChartAxis
 * objects.
 */
using System;
using System.Collections.Generic;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public class VRSChartStyle : RDObject
  {
    public VRSChartAxis XAxis;
    public VRSChartAxis YAxis;

    public VRSChartStyle(RDObject parent, string topTag) : base(parent,topTag)
    {
    }

    public override RDObject StartTag(string tag, bool isEmptyTag, Dictionary<string,string> attributes)
    {
      RDObject newRDO=this;
      if(!isEmptyTag)
      {
        switch(tag)
        {
          case "XAxis":
            XAxis=new VRSChartAxis(this,"XAxis");
            newRDO=XAxis;
            break;
          case "YAxis":
            YAxis=new VRSChartAxis(this,"YAxis");
            newRDO=YAxis;
            break;
        }
      }
      _currentTag=tag;
      return newRDO;
    }
  }
}
