/*
 * Turns a report style or data-query XML stream into an object tree by passing reader events to
 * RDObject instances. Each element start, text or CDATA block and element end goes to the current
 * object. The object returned by StartTag or EndTag becomes the target of the events that follow,
 * which lets nested elements be handled by child objects.
 */
using System;
using System.Xml;
using System.IO;
using log4net;
using System.Reflection;
using Midalin.WRS.Helper.Data;
using Midalin.WRS.Helper.Data.RD;
using Midalin.WRS.Helper.Data.DS;

namespace Midalin.WRS.Helper
{
  public static class WRSXMLParser
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Parses an XML stream and produces the Style metadata as a VRSReport Object.
    /// </summary>
    public static VRSReport ParseStyleXML(Stream xmlStream)
    {
      log.Info("Starting parsing Style XML");
      // The root has no parent; it is filled in place by ParseXML and then returned.
      VRSReport r=new VRSReport(null);
      ParseXML(xmlStream,r);
      log.Info("Finished parsing Style XML");
      return r;
    }

    /// <summary>
    /// Parses an XML stream and produces the Data Model (queries) as VRSDataSources Object.
    /// </summary>
    public static VRSDataSources ParseDataXML(Stream xmlStream)
    {
      log.Info("Starting parsing Data XML");
      VRSDataSources ds=new VRSDataSources(null);
      ParseXML(xmlStream,ds);
      log.Info("Finished parsing Data XML");
      return ds;
    }

    /// <summary>
    /// Handles XML Parsing into RDObject trees.
    /// </summary>
    /// <param name="xmlStream">Input XML Stream</param>
    /// <param name="rdo">Top Object of the final set of objects</param>
    public static void ParseXML(Stream xmlStream, RDObject rdo)
    {
      try
      {
        using(XmlTextReader reader=new XmlTextReader(xmlStream))
        {
          // With no resolver set, external DTDs and entities are not fetched while reading.
          reader.XmlResolver=null;
          while(reader.Read())
          {
            // Whitespace, comments and any other node types match no case and are skipped.
            switch(reader.NodeType) 
            {
              case XmlNodeType.Element:
                rdo=rdo.StartTag(reader);
                break;
              case XmlNodeType.Text:
              case XmlNodeType.CDATA:
                // Text and CDATA are handled the same way, so a value may arrive in either form.
                rdo.ValueTagParse(reader.Value);
                break;
              case XmlNodeType.EndElement:
                rdo=rdo.EndTag(reader.Name);
                break;
              case XmlNodeType.Attribute:
                //Should never get here becuase we are reading the attribute by name
                 break;
            }
          }
        }
      }
      catch(Exception e)
      {
        // Every failure is logged here and then thrown again, so the caller gets an exception and
        // no partly built tree.
        log.Error("Error occurred parsing XML:"+e.Message,e);
        throw e;
      }
    }

  }
}
