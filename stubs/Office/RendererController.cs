/*
 * Stand-in for the renderer that drives Office, which cannot run on this machine. RenderBasic
 * writes a plain text document from what the report is given; ConvertAndFile turns it into the
 * output file, named after the report and its output format, in the same folder.
 */
using System.IO;
using System.Text;
using Midalin.WRS.DAO;
using Midalin.WRS.Helper.Data;
using Midalin.WRS.Helper.Data.RD;

namespace Midalin.WRS.Helper
{
  public static class RendererController
  {
    private static string BasicPath(ReportDetails reportDetails)
    {
      return Path.Combine(reportDetails.RootFolder,"Basic_"+reportDetails.ReportId+"_"+reportDetails.RevisionNo+".txt");
    }

    public static void RenderBasic(ReportDetails reportDetails, GeneralDAO dao)
    {
      StringBuilder doc=new StringBuilder();
      doc.AppendLine("Report: "+reportDetails.ReportName);
      doc.AppendLine("Definition: "+reportDetails.ReportDefName);
      doc.AppendLine("Format: "+reportDetails.OutputFormat);
      doc.AppendLine("Language: "+reportDetails.OutputLang);
      doc.AppendLine("Start date: "+reportDetails.StartDate);
      if(reportDetails.RDOStyle!=null)
      {
        foreach(VRSChartStyle chart in reportDetails.RDOStyle.Charts)
        {
          if(chart.XAxis!=null) doc.AppendLine("X axis: "+chart.XAxis.Title);
          if(chart.YAxis!=null) doc.AppendLine("Y axis: "+chart.YAxis.Title);
        }
      }
      File.WriteAllText(BasicPath(reportDetails),doc.ToString());
    }

    public static void ConvertAndFile(ReportDetails reportDetails, GeneralDAO dao)
    {
      // The report name becomes the output file's name, so a name that has the extension already
      // keeps it as it is.
      string fileName=reportDetails.ReportName;
      string extension="."+reportDetails.OutputFormat.ToLowerInvariant();
      if(!fileName.EndsWith(extension)) fileName+=extension;
      string outFile=Path.Combine(reportDetails.RootFolder,fileName);
      File.Delete(outFile);
      File.Move(BasicPath(reportDetails),outFile);
      reportDetails.OutFilePath=outFile;
    }
  }
}
