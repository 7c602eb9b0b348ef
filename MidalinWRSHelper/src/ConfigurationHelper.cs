/*
 * Reads settings in appSettings form (<appSettings><add key="..." value="..."/></appSettings>).
 * Global settings come from Global.config in the root folder, a tenancy's settings from
 * Local.config in that tenancy's folder under it. A missing key gives the default, or null.
 */
using System.Xml;

namespace Midalin.WRS.Helper
{
  public static class ConfigurationHelper
  {
    public static string GetGlobalValue(string key)
    {
      return GetGlobalValue(key,null);
    }

    public static string GetGlobalValue(string key, string defaultValue)
    {
      return GetValue(GlobalVariables.Instance.ConfigPath+"Global.config",key,defaultValue);
    }

    public static string GetLocalValue(string tenancy, string key)
    {
      return GetLocalValue(tenancy,key,null);
    }

    public static string GetLocalValue(string tenancy, string key, string defaultValue)
    {
      return GetValue(UtilityHelper.GetLocalRootPath(tenancy)+"Local.config",key,defaultValue);
    }

    private static string GetValue(string fileName, string key, string defaultValue)
    {
      XmlDocument doc=new XmlDocument();
      doc.Load(fileName);
      foreach(XmlElement add in doc.SelectNodes("/appSettings/add"))
      {
        if(add.GetAttribute("key")==key)
        {
          return add.GetAttribute("value");
        }
      }
      return defaultValue;
    }
  }
}
