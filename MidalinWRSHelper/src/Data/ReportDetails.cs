/*
 * Carries one report revision through the WRS: its keys, the metadata and object models that
 * GeneralDAO.GetData loads, and the outcome of rendering.
 */
using System;
using Midalin.WRS.Helper.Data.DS;
using Midalin.WRS.Helper.Data.RD;

namespace Midalin.WRS.Helper.Data
{
  public class ReportDetails
  {
    private int _tenancyId;
    private string _tenancyCd;
    private int _reportId;
    private int _revisionNo;
    private string _outputFormat;
    private int _errorMessageFlag;
    private string _reportName;
    private string _reportDefName;
    private string _outputLang;
    private int _requestType;
    private string _repDefCd;
    private string _startDate;
    private VRSReport _rdoStyle;
    private VRSDataSources _rdoData;
    private string _rootFolder;
    private bool _hasErrors;
    private string _errorMessage;
    private bool _hasWarnings;
    private bool _hasCautions;
    private string _outFilePath;

    /// <summary>
    /// RootFolder starts as the Output folder of the root folder.
    /// </summary>
    public ReportDetails(int tid, string tenancyCd, int reportId, int revisionNo)
    {
      _tenancyId=tid;
      _tenancyCd=tenancyCd;
      _reportId=reportId;
      _revisionNo=revisionNo;
      // ConfigPath ends with a path separator, so plain concatenation is enough here: a root of X\
      // gives X\Output, with no separator at its end. If ConfigPath has not been set yet, the null
      // joins as empty and RootFolder becomes the relative path Output.
      _rootFolder=GlobalVariables.Instance.ConfigPath+"Output";
    }

    /// <summary>
    /// The four keys have getters only and are set only in the constructor, so another revision
    /// needs a new ReportDetails.
    /// </summary>
    public int TenancyId { get { return _tenancyId; } }
    public string TenancyCd { get { return _tenancyCd; } }
    public int ReportId { get { return _reportId; } }
    public int RevisionNo { get { return _revisionNo; } }
    /// <summary>
    /// ConvertAndFile lower-cases this and appends it as the extension, so it and ReportName must
    /// be set before conversion; a null in either throws. For example, ReportName Sales with format
    /// PDF gives Sales.pdf in RootFolder.
    /// </summary>
    public string OutputFormat { get { return _outputFormat; } set { _outputFormat=value; } }
    public int ErrorMessageFlag { get { return _errorMessageFlag; } set { _errorMessageFlag=value; } }
    public string ReportName { get { return _reportName; } set { _reportName=value; } }
    public string ReportDefName { get { return _reportDefName; } set { _reportDefName=value; } }
    public string OutputLang { get { return _outputLang; } set { _outputLang=value; } }
    public int RequestType { get { return _requestType; } set { _requestType=value; } }
    public string RepDefCd { get { return _repDefCd; } set { _repDefCd=value; } }
    public string StartDate { get { return _startDate; } set { _startDate=value; } }
    /// <summary>
    /// Both models are null until they are loaded; RenderBasic writes no axis lines while RDOStyle
    /// is null.
    /// </summary>
    public VRSReport RDOStyle { get { return _rdoStyle; } set { _rdoStyle=value; } }
    public VRSDataSources RDOData { get { return _rdoData; } set { _rdoData=value; } }
    public string RootFolder { get { return _rootFolder; } set { _rootFolder=value; } }
    public bool HasErrors { get { return _hasErrors; } set { _hasErrors=value; } }
    public string ErrorMessage { get { return _errorMessage; } set { _errorMessage=value; } }
    public bool HasWarnings { get { return _hasWarnings; } set { _hasWarnings=value; } }
    public bool HasCautions { get { return _hasCautions; } set { _hasCautions=value; } }
    public string OutFilePath { get { return _outFilePath; } set { _outFilePath=value; } }

    public override string ToString()
    {
      // string.Format writes a null ReportName as empty. For example, 3, ABC, 17, 2, Sales gives
      // "Report: TID = 3; Tenancy = ABC; ID = 17; Version = 2; Name = Sales".
      return string.Format("Report: TID = {0}; Tenancy = {1}; ID = {2}; Version = {3}; Name = {4}",
          _tenancyId, _tenancyCd, _reportId, _revisionNo, _reportName);
    }
  }
}
