/*
 * Holds one chart axis's settings as read from report style XML, and is filled tag by tag:
 * StartTag records which element is open, and ValueTag uses that name to choose the field its text
 * sets. Text is turned into a bool, a double or a plain string. Font colour and axis line elements
 * pass parsing to child objects, so the elements inside them fill those objects and not this one.
 */
using System;
using System.Collections.Generic;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public class VRSChartAxis : RDObject
  {
    public bool            ShowAxis;
    /// <summary>
    /// Stays null until StartTag sees a non-empty Axis element.
    /// </summary>
    public VRSLine         AxisLine;
    public string          MajTick;
    public string          MinTick;
    public string          ValLabPos;
    public string          Title;
    public string          TitlePlace;
    public Double          TitleRotDegs;
    public Double          TitleXPts;
    public Double          TitleYPts;
    public string          LabelForm;
    public Double          LabelRotDegs;
    public VRSFont         Font;
    public string          Crosses;
    public bool            InRev;
    public bool            UseLog;
    public bool            AutoMin;
    public Double          Min;
    public bool            AutoMax;
    public Double          Max;
    public bool            AutoMnrStep;
    public Double          MnrStep;
    public bool            AutoMajStep;
    public Double          MajStep;
    public string          CalcMin;
    public string          CalcMax;
    public Double          CalcMnrStep;
    public Double          CalcMajStep;
    public bool            CenZero;
    /// <summary>
    /// Set to true by any non-empty Calc tag (min, max, step, date or unit) and never cleared, so
    /// it stays true once one calculated value has been read.
    /// </summary>
    public bool            HasCalc;
    public string          XYAxisCrossesCatNum;
    public string          CatTickLabels;
    public string          CatTicks;
    public bool            AutoMinDate;
    public string          MinDat;
    public bool            AutoMaxDate;
    public string          MaxDat;
    public string          DateUnit;
    public string          MnrStepUnit;
    public bool            AutoMnrPnt;
    public string          MnrPnt;
    public string          MajStepUnit;
    public bool            AutoMajPnt;
    public string          MajPnt;
    public string          YAxisCrosses;
    public string          CalcMinDate;
    public string          CalcMaxDate;
    public string          CalcMnrStepUnit;
    public string          CalcMajStepUnit;
    /// <summary>
    /// Keeps "Category" unless an XAxisType tag with non-empty text replaces it.
    /// </summary>
    public string          XAxisType = "Category";
    public bool            XYAxisCrossesBetween;
    public bool            XYAxisCrossesMax; 

    /// <summary>
    /// Font is created up front, so the font cases in ValueTag always have an object to write to.
    /// It is built with _topObject as its owner, not with this axis.
    /// </summary>
    public VRSChartAxis(VRSChartStyle parent, string topTag) : base(parent,topTag)
    {
      Font=new VRSFont(_topObject);
    }

    /// <summary>
    /// StartTag - create new objects for far tags
    /// handlers are set to ValueTag
    /// </summary>
    public override RDObject StartTag(string tag, bool isEmptyTag, Dictionary<string,string> attributes)
    {
      // Defaults to this axis, so any other tag, and any empty one of the three below, leaves this
      // object as the receiver of the events that follow.
      RDObject newRDO=this;
      switch(tag)
      {
        case "FontFore":
          // An empty element such as <Axis/> has no inner content, so no child is created and the
          // existing FontFore, FontBG or AxisLine value is kept.
          if(!isEmptyTag)
          {
            // Each non-empty FontFore or FontBG replaces the previous colour object, so the last
            // one in the XML wins.
            Font.FontFore=new VRSColour(this,"Color");
            newRDO=Font.FontFore;
          }
          break;
        case "FontBG":
          if(!isEmptyTag)
          {
            Font.FontBG=new VRSColour(this,"Color");
            newRDO=Font.FontBG;
          }
          break;
        case "Axis":
          if(!isEmptyTag)
          {
            AxisLine=new VRSLine(this,"Line");
            newRDO=AxisLine;
          }
          break;
      }
      // Recorded even when a child object is returned, so text that later reaches this axis is
      // matched against the most recent tag it was given.
      _currentTag=tag;
      return newRDO;
    }

    /// <summary>
    /// Handler for tags
    /// </summary>
    public override void ValueTag(string value)
    {
      // Null or empty text is ignored, so the field keeps its default or earlier value; for
      // example <Title></Title> leaves Title unchanged.
      if(value != null && value.Length > 0)
      {
        switch(_currentTag)
        {
          case "Show":
            // A flag is true only for exactly "1" or "Y"; "y", "true" and "N" all give false.
            // Every bool below uses the same test.
            ShowAxis=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MajTick":
            MajTick=value;
            break;
          case "MinTick":
            MinTick=value;
            break;
          case "ValLabPos":
            ValLabPos=value;
            break;
          case "Title":
            Title=value;
            break;
          case "TitAlign":
            TitlePlace=value;
            break;
          case "TitRot":
            // double.Parse uses the current culture and throws FormatException on text that is not
            // a number.
            TitleRotDegs=double.Parse(value);
            break;
          case "AxisCoordX":
            TitleXPts=double.Parse(value);
            break;
          case "AxisCoordY":
            TitleYPts=double.Parse(value);
            break;
          case "ValLabFor":
            LabelForm=value;
            break;
          case "ValLabRot":
            LabelRotDegs=double.Parse(value);
            break;
          case "FontName":
            // Font text values are written straight onto the shared Font object, while its colours
            // are filled by the child objects made in StartTag.
            Font.FontName=value;
            break;
          case "FontCase":
            Font.FontCase=value;
            break;
          case "FontSize":
            Font.FontSize=double.Parse(value);
            break;
          case "FontBold":
            Font.FontBold=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontItalic":
            Font.FontItalic=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontUnderline":
            Font.FontUnderline=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontStrike":
            Font.FontStrike=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontSuperscript":
            Font.FontSuperscript=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontSubscript":
            Font.FontSubscript=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontShadow":
            Font.FontShadow=(value.Equals("1") || value.Equals("Y"));
            break;
          case "FontBackground":
            Font.FontBackground=value;
            break;
          case "Cross":
            Crosses=value; 
            break;
          case "InRev":
            InRev=(value.Equals("1") || value.Equals("Y"));
            break;
          case "UseLog":
            UseLog=(value.Equals("1") || value.Equals("Y"));
            break;
          case "AutoMin":
            AutoMin=(value.Equals("1") || value.Equals("Y"));
            break;
          case "Min":
            Min=UtilityHelper.Val(value);
            break;
          case "AutoMax":
            AutoMax=(value.Equals("1") || value.Equals("Y"));
            break;
          case "Max":
            Max=UtilityHelper.Val(value);
            break;
          case "AutoMnrStep":
            AutoMnrStep=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MnrStep":
            // Steps are rounded to six decimal places, so "0.12345678" is stored as 0.123457.
            MnrStep=Math.Round(double.Parse(value),6);
            break;
          case "AutoMajStep":
            AutoMajStep=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MajStep":
            MajStep=Math.Round(double.Parse(value),6);
            break;
          case "CalcMin":
            // The calculated min and max stay raw strings, while the calculated steps below are
            // parsed and rounded like MnrStep.
            CalcMin=value;
            HasCalc=true;
            break;
          case "CalcMax":
            CalcMax=value;
            HasCalc=true;
            break;
          case "CalcMnrStep":
            CalcMnrStep=Math.Round(double.Parse(value),6);
            HasCalc=true;
            break;
          case "CalcMajStep":
            CalcMajStep=Math.Round(double.Parse(value),6);
            HasCalc=true;
            break;
          case "CenZero":
            CenZero=(value.Equals("1") || value.Equals("Y"));
            break;

          // The X- and Y-prefixed variants write to the same XY field, so when both appear the one
          // read later decides the value.
          case "XAxisCrossesCatNum":
            XYAxisCrossesCatNum=value;
            break;
          case "YAxisCrossesCatNum":
            XYAxisCrossesCatNum=value;
            break;
          case "YAxisCrossesCatDate":
            XYAxisCrossesCatNum=value;
            break;
          case "CatTickLabels":
            CatTickLabels=value;
            break;
          case "CatTicks":
            CatTicks=value;
            break;
          case "AutoMinDate":
            AutoMinDate=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MinDat":
            MinDat=value;
            break;
          case "AutoMaxDate":
            AutoMaxDate=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MaxDat":
            MaxDat=value;
            break;
          case "DateUnit":
            DateUnit=value;
            break;
          case "MnrStepUnit":
            MnrStepUnit=value;
            break;
          case "AutoMnrPnt":
            AutoMnrPnt=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MnrPnt":
            MnrPnt=value;
            break;
          case "MajStepUnit":
            MajStepUnit=value;
            break;
          case "AutoMajPnt":
            AutoMajPnt=(value.Equals("1") || value.Equals("Y"));
            break;
          case "MajPnt":
            MajPnt=value;
            break;
          case "YAxisCrosses":
            YAxisCrosses=value;
            break; 
          case "CalcMinDate":
            CalcMinDate=value; 
            HasCalc=true;
            break;
          case "CalcMaxDate":
            CalcMaxDate=value; 
            HasCalc=true;
            break;
          case "CalcMnrStepUnit":
            CalcMnrStepUnit=value;
            HasCalc=true;
            break;
          case "CalcMajStepUnit":
            CalcMajStepUnit=value;
            HasCalc=true;
            break;

          case "XAxisType":
            XAxisType=value;
            break;
          case "XAxisCrossesBetween":
            XYAxisCrossesBetween=(value.Equals("1") || value.Equals("Y"));
            break;
          case "YAxisCrossesBetween":
            XYAxisCrossesBetween=(value.Equals("1") || value.Equals("Y"));
            break;
          case "XAxisCrossesMax":
            XYAxisCrossesMax=(value.Equals("1") || value.Equals("Y"));
            break;
          case "YAxisCrossesMax":
            XYAxisCrossesMax=(value.Equals("1") || value.Equals("Y"));
            break;
        }
      } //Value length>0

    }//Value

  }
}
