/*
 * File, folder and number helpers shared by the WRS parts.
 */
using System.IO;
using Microsoft.VisualBasic;
using Midalin.WRS.Helper.Data.RD;

namespace Midalin.WRS.Helper
{
  public static class UtilityHelper
  {
    /// <summary>
    /// Reads the leading number of the text and ignores the rest: "12.5cm" gives 12.5, "abc" 0.
    /// </summary>
    public static double Val(string value)
    {
      return Conversion.Val(value);
    }

    /// <summary>
    /// The tenancy's folder relative to the root folder, ending with a path separator.
    /// </summary>
    public static string GetTenancyFolder(string tenancyCd)
    {
      return tenancyCd+Path.DirectorySeparatorChar;
    }

    public static string GetLocalRootPath(string tenancyCd)
    {
      return GlobalVariables.Instance.ConfigPath+GetTenancyFolder(tenancyCd);
    }

    public static string PathCombine(string path1, string path2)
    {
      return Path.Combine(path1,path2);
    }

    public static void WriteStreamToFile(Stream stream, string fileName)
    {
      using(FileStream file=File.Create(fileName))
      {
        stream.CopyTo(file);
      }
    }

    public static RDObject ReadFileToRDO(string fileName, bool isStyle)
    {
      using(FileStream file=File.OpenRead(fileName))
      {
        return ReadBlobToRDO(file,isStyle);
      }
    }

    /// <summary>
    /// A style stream gives a VRSReport, a data stream a VRSDataSources.
    /// </summary>
    public static RDObject ReadBlobToRDO(Stream stream, bool isStyle)
    {
      if(isStyle)
      {
        return WRSXMLParser.ParseStyleXML(stream);
      }
      return WRSXMLParser.ParseDataXML(stream);
    }

    public static void DeleteFile(string fileName)
    {
      File.Delete(fileName);
    }

    /// <summary>
    /// Deletes every file and folder in the Output folder of the root folder.
    /// </summary>
    public static void CleanUpOutputFolder()
    {
      DirectoryInfo output=new DirectoryInfo(GlobalVariables.Instance.ConfigPath+"Output");
      foreach(FileInfo file in output.GetFiles())
      {
        file.Delete();
      }
      foreach(DirectoryInfo folder in output.GetDirectories())
      {
        folder.Delete(true);
      }
    }
  }
}
