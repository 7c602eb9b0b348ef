/*
 * Carries one report generation request: tenancy, report, priority, revision and status, plus a
 * run count and two times that control when it may next run and when it expires. Serialize2String
 * and GetReportMsgObjectFrom turn it into a comma-separated line and back. GetLabel gives a
 * readable form for logs, and UpdateExpiry moves the timing on after each attempt.
 */
using System;
using log4net;
using System.Reflection;

namespace Midalin.WRS.Helper.Data
{
  /// <summary>
  /// Loosely is a pair of TenancyCd and ReportID that uniquely identifies a WRS report that will be
  /// passed around within the WRS system.
  /// </summary>
  [Serializable]
  public sealed class ReportMsg
  {

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Marks a message that has no expiry; UpdateExpiry recognises it by its year alone.
    /// </summary>
    private static readonly DateTime NOEXPIRY_DATE = new DateTime(9999, 1, 1, 1, 1, 1);
    /// <summary>
    /// Fixed culture used to write timestamps and read them back, whatever the machine's own
    /// settings are.
    /// </summary>
    private static readonly System.Globalization.CultureInfo _enGBCulture
            = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
    private int _tid;
    private string _tenancyCd;
    private int _reportID;
    private int _priority;
    private int _revisionNo;
    private int _generationStatus;
    private int _runCount;
    private DateTime _nextRunAfterTime;
    private DateTime _runExpiryTime;

    public ReportMsg(int tcyId, string tcyCd, int repID, int repPriority, int repRevision, int reportGenerationStatus, int runCount, DateTime nextRunAfterTime, DateTime runExpiryTime)
    {
      // This constructor, which GetReportMsgObjectFrom uses, rejects a TID of zero or below and a
      // null or empty tenancy code; the other constructor checks neither.
      if(tcyId <= 0)
      {
        log.Error("TID should be 1 or more:" + tcyId);
        throw new Exception("TID should be 1 or more:" + tcyId);
      }

      if(tcyCd==null || tcyCd.Length==0)
      {
        log.Error("Tenancy Code should not be blank");
        throw new Exception("Tenancy Code should not be blank");
      }

      this._tid    = tcyId;
      this._tenancyCd = tcyCd;
      this._reportID = repID;
      this._priority = repPriority;
      this._revisionNo = repRevision;
      this._generationStatus = reportGenerationStatus;
      this._runCount = runCount;
      this._nextRunAfterTime = nextRunAfterTime;
      this._runExpiryTime = runExpiryTime;
    }

    public ReportMsg(int tcyId, string tcyCd, int repID, int repPriority, int repRevision, int reportGenerationStatus,
                      bool isNew)
    {
      this._tid    = tcyId;
      this._tenancyCd = tcyCd;
      this._reportID = repID;
     this._priority = repPriority;
      this._revisionNo = repRevision;
      this._generationStatus = reportGenerationStatus;
      // When isNew is false, nothing else sets them, so the run count stays 0 and both times stay
      // DateTime.MinValue.
      if(isNew)
      {
        this._runCount=0;
        this._nextRunAfterTime=DateTime.Now;
        this._runExpiryTime=NOEXPIRY_DATE;
      }
    }

    public int ReportID
    {
      get { return _reportID; }
      set { _reportID = value; }
    }

    public int TID
    {
      get { return _tid; }
      set { _tid = value; }
    }

    public string TenancyCd
    {
      get { return _tenancyCd; }
      set { _tenancyCd = value; }
    }

    public int Priority
    {
      get { return _priority; }
      set { _priority = value; }
    }

    public int RevisionNo
    {
      get { return _revisionNo; }
      set { _revisionNo=value ; }
    }

    public int RunCount
    {
      get { return _runCount; }
      set { _runCount = value; }
    }

    public DateTime NextRunAfterTime
    {
      get { return _nextRunAfterTime; }
      set { _nextRunAfterTime = value; }
    }

    public DateTime RunExpiryTime
    {
      get { return _runExpiryTime; }
      set { _runExpiryTime = value; }
    }

    public int ReportGenerationStatus
    {
      get { return _generationStatus; }
      set { _generationStatus = value; }
    }

    public string Serialize2String()
    {
      // Fields are joined in a fixed order that GetReportMsgObjectFrom relies on. Both times are
      // written to the whole second as day, abbreviated month, year and 24-hour time.
      return string.Format(_enGBCulture, "{0},{1},{2},{3},{4},{5},{6},{7:dd MMM yyyy HH:mm:ss},{8:dd MMM yyyy HH:mm:ss}",
           _tid,_tenancyCd,_reportID,_priority,_revisionNo,ReportGenerationStatus,_runCount,_nextRunAfterTime,_runExpiryTime);
    }

    public static ReportMsg GetReportMsgObjectFrom(string strFormat)
    {
      // Expects at least nine fields in Serialize2String's order. Fewer raise
      // IndexOutOfRangeException, extra ones are ignored, and bad numbers or dates throw from
      // Parse.
      string[] fields = strFormat.Split(',');
      return new ReportMsg(
             int.Parse(fields[0]),fields[1],int.Parse(fields[2]),int.Parse(fields[3]),int.Parse(fields[4]),
             int.Parse(fields[5]), int.Parse(fields[6]), 
             DateTime.Parse(fields[7],_enGBCulture), DateTime.Parse(fields[8],_enGBCulture));
    }

    public string GetLabel()
    {
      return string.Format(
              "VRS Request: TID = {0};" +
              " Tenancy = {1};" +
              " ID = {2};" +
              " Priority = {3};" +
              " Version = {4};" + 
              "   Status = {5}; " +
              " Run-Count = {6};" +
              " Run After Time = {7}; " +
              " Run Expiry Time = {8}. ",
          _tid, _tenancyCd, _reportID, _priority, _revisionNo, ReportGenerationStatus, _runCount, _nextRunAfterTime, _runExpiryTime);
    }

    public void UpdateExpiry()
    {
      // Example: with RunAfterInHour set to 2, a run count of 3 becomes 4 and the next run time
      // moves 2 hours past its previous value, not past now.
      ++_runCount;
      _nextRunAfterTime = _nextRunAfterTime.AddHours(double.Parse(ConfigurationHelper.GetGlobalValue("RunAfterInHour")));
      // Expiry is set only once: while it still holds the no-expiry marker it becomes now plus
      // ExpireMessageInHour hours, and later calls leave it as it is.
      if(_runExpiryTime.Year==NOEXPIRY_DATE.Year)
        _runExpiryTime = System.DateTime.Now.AddHours(double.Parse(ConfigurationHelper.GetGlobalValue("ExpireMessageInHour")));
    }

  }
}
