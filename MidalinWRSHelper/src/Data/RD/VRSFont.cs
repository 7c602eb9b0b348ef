/*
 * Font settings of a style element; the element that owns it writes the values.
 */
using System;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public class VRSFont : RDObject
  {
    public string    FontName;
    public string    FontCase;
    public Double    FontSize;
    public bool      FontBold;
    public bool      FontItalic;
    public bool      FontUnderline;
    public bool      FontStrike;
    public bool      FontSuperscript;
    public bool      FontSubscript;
    public bool      FontShadow;
    public string    FontBackground;
    public VRSColour FontFore;
    public VRSColour FontBG;

    public VRSFont(RDObject owner) : base(owner,null)
    {
    }
  }
}
