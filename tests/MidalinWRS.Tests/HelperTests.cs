/*
 * Tests the helper library's parsing and message pieces: the style and data XML parsers,
 * ReportMsg's comma-separated line form and its expiry updates, and configuration lookups with
 * defaults. XML is fed from in-memory UTF-8 streams. Configuration comes from TestRoot, which
 * tests build with only the keys they need.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using Midalin.WRS.Helper.Data.DS;
using Midalin.WRS.Helper.Data.RD;
using Xunit;

namespace MidalinWRS.Tests
{
    public class HelperTests
    {
        private static Stream Xml(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The first, empty Chart is expected to be dropped. The X axis mixes flag forms (1, y, Y),
        /// numbers with a unit suffix or extra digits, an empty font background and a second empty
        /// Title. The Y axis has an empty Axis and no XAxisType.
        /// </summary>
        public const string StyleXml =
            "<Report><Title>Sales</Title><Chart/><Chart><XAxis>" +
            "<Show>1</Show><InRev>y</InRev><UseLog>Y</UseLog><Title>Month</Title><TitRot>45.5</TitRot>" +
            "<Min>12.5cm</Min><MnrStep>0.12345678</MnrStep><CalcMajStep>2.0000004</CalcMajStep>" +
            "<FontName>Arial</FontName><FontSize>9</FontSize><FontBold>Y</FontBold><FontItalic>N</FontItalic>" +
            "<FontFore><Color><R>255</R></Color></FontFore><FontBG/><Axis><Line><W>1</W></Line></Axis>" +
            "<Title></Title><XAxisType>Date</XAxisType></XAxis>" +
            "<YAxis a=\"1\"><Title>Amount</Title><Axis/></YAxis></Chart></Report>";

        [Fact]
        public void ParseStyleXML_FillsTheAxesOfAChart()
        {
            VRSReport report = WRSXMLParser.ParseStyleXML(Xml(StyleXml));

            Assert.Single(report.Charts);
            VRSChartAxis x = report.Charts[0].XAxis;
            Assert.True(x.ShowAxis);
            // Lower-case "y" is expected to read as false, while "Y" and "1" read as true.
            Assert.False(x.InRev);
            Assert.True(x.UseLog);
            // The later empty Title element is expected not to overwrite "Month".
            Assert.Equal("Month", x.Title);
            Assert.Equal(45.5, x.TitleRotDegs);
            // The "cm" suffix is expected to be dropped, leaving 12.5.
            Assert.Equal(12.5, x.Min);
            // 0.12345678 is expected rounded to six decimals. CalcMajStep 2.0000004 likewise gives
            // 2.0, and its presence sets HasCalc.
            Assert.Equal(0.123457, x.MnrStep);
            Assert.Equal(2.0, x.CalcMajStep);
            Assert.True(x.HasCalc);
            Assert.Equal("Arial", x.Font.FontName);
            Assert.Equal(9.0, x.Font.FontSize);
            Assert.True(x.Font.FontBold);
            Assert.False(x.Font.FontItalic);
            Assert.NotNull(x.Font.FontFore);
            // An empty FontBG element gives null, while FontFore with content gives an object.
            Assert.Null(x.Font.FontBG);
            Assert.NotNull(x.AxisLine);
            Assert.Equal("Date", x.XAxisType);

            VRSChartAxis y = report.Charts[0].YAxis;
            Assert.Equal("Amount", y.Title);
            // An empty Axis element gives no line; only Axis with a Line inside gives one.
            Assert.Null(y.AxisLine);
            Assert.False(y.HasCalc);
            // With no XAxisType element, the type is expected to default to Category.
            Assert.Equal("Category", y.XAxisType);
        }

        [Fact]
        public void ParseDataXML_ReadsADataModel()
        {
            VRSDataSources ds = WRSXMLParser.ParseDataXML(Xml("<DataSources><Query name=\"q\"><![CDATA[select 1]]></Query></DataSources>"));
            Assert.NotNull(ds);
        }

        [Fact]
        public void ParseXML_MalformedXmlThrows()
        {
            // The Chart is never closed. ThrowsAny also accepts subclasses of XmlException.
            Assert.ThrowsAny<XmlException>(() => WRSXMLParser.ParseStyleXML(Xml("<Report><Chart></Report>")));
        }

        [Fact]
        public void ReportMsg_SerializesAndParsesBack()
        {
            ReportMsg msg = new ReportMsg(7, "ACME", 42, 3, 2, 1, 4, new DateTime(2026, 3, 5, 14, 30, 15), new DateTime(9999, 1, 1, 1, 1, 1));
            string line = msg.Serialize2String();
            // Fields are comma-joined in constructor order, and both times are written as "dd MMM
            // yyyy HH:mm:ss".
            Assert.Equal("7,ACME,42,3,2,1,4,05 Mar 2026 14:30:15,01 Jan 9999 01:01:01", line);

            ReportMsg back = ReportMsg.GetReportMsgObjectFrom(line);
            Assert.Equal(line, back.Serialize2String());
            // The label is expected to name the report id, the third field.
            Assert.Contains("ID = 42", back.GetLabel());

            // A machine in another culture writes the same line.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // French culture would write March as "mars", so an identical line shows serialization
            // does not follow the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal(line, msg.Serialize2String());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReportMsg_RejectsBadTidTenancyAndShortLines()
        {
            // A TID of 0 and an empty tenancy are rejected with a plain Exception.
            Assert.Throws<Exception>(() => ReportMsg.GetReportMsgObjectFrom("0,ACME,42,3,2,1,4,05 Mar 2026 14:30:15,05 Mar 2026 14:30:15"));
            Assert.Throws<Exception>(() => ReportMsg.GetReportMsgObjectFrom("7,,42,3,2,1,4,05 Mar 2026 14:30:15,05 Mar 2026 14:30:15"));
            // A line with only five fields is expected to fail on indexing, not with a checked
            // error.
            Assert.Throws<IndexOutOfRangeException>(() => ReportMsg.GetReportMsgObjectFrom("7,ACME,42,3,2"));
        }

        [Fact]
        public void ReportMsg_UpdateExpiryMovesTheRunOnAndSetsExpiryOnce()
        {
            new TestRoot(new Dictionary<string, string> { { "RunAfterInHour", "2" }, { "ExpireMessageInHour", "24" } });
            ReportMsg msg = new ReportMsg(7, "ACME", 42, 3, 2, 0, true);
            DateTime runAfter = msg.NextRunAfterTime;

            // Each call adds one run and moves NextRunAfterTime on by RunAfterInHour, 2 hours
            // here. The first call sets the expiry to about now plus ExpireMessageInHour, 24 hours
            // here.
            msg.UpdateExpiry();
            Assert.Equal(1, msg.RunCount);
            Assert.Equal(runAfter.AddHours(2), msg.NextRunAfterTime);
            DateTime expiry = msg.RunExpiryTime;
            Assert.InRange(expiry, DateTime.Now.AddHours(23.9), DateTime.Now.AddHours(24));

            // A second call still counts the run but is expected to leave the expiry as first set.
            msg.UpdateExpiry();
            Assert.Equal(2, msg.RunCount);
            Assert.Equal(expiry, msg.RunExpiryTime);
        }

        [Fact]
        public void ConfigurationHelper_GivesValuesDefaultsAndNulls()
        {
            TestRoot root = new TestRoot(new Dictionary<string, string> { { "IsDebug", "0" } });
            root.WriteConfig("ACME/Local.config", new Dictionary<string, string> { { "MaxThreadsTop", "3" } });

            Assert.Equal("0", ConfigurationHelper.GetGlobalValue("IsDebug"));
            // A missing global key gives null, or the default when one is passed.
            Assert.Null(ConfigurationHelper.GetGlobalValue("WRSTenancies"));
            Assert.Equal("", ConfigurationHelper.GetGlobalValue("WRSTenancies", ""));
            Assert.Equal("3", ConfigurationHelper.GetLocalValue("ACME", "MaxThreadsTop"));
            // This test writes nothing for MASTER, yet 1 is expected for it.
            Assert.Equal("1", ConfigurationHelper.GetLocalValue("MASTER", "MaxThreadsTop"));
            Assert.Null(ConfigurationHelper.GetLocalValue("ACME", "MaxThreadsLow"));
            // A key missing from the tenancy's Local.config gives the default passed in.
            Assert.Equal("2", ConfigurationHelper.GetLocalValue("ACME", "MaxThreadsLow", "2"));
        }
    }
}
