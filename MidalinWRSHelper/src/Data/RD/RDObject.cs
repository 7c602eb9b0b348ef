/*
 * Base of the report object model. WRSXMLParser hands each reader event to the current object:
 * StartTag may return a child object that takes the events of a nested element, ValueTagParse
 * passes element text on to ValueTag, and EndTag returns the parent once the element that the
 * object was created for closes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Midalin.WRS.Helper.Data.RD
{
  [Serializable]
  public abstract class RDObject
  {
    protected RDObject _parent;
    /// <summary>
    /// The root of the tree: the object itself when it has no parent.
    /// </summary>
    protected RDObject _topObject;
    /// <summary>
    /// Name of the element most recently started on this object.
    /// </summary>
    protected string _currentTag;
    /// <summary>
    /// The element this object was created for; its end tag hands control back to the parent.
    /// </summary>
    private string _topTag;

    protected RDObject(RDObject parent, string topTag)
    {
      _parent=parent;
      _topTag=topTag;
      _topObject=(parent==null) ? this : parent._topObject;
    }

    /// <summary>
    /// Reads the element's name, whether it is empty and its attributes from the reader.
    /// </summary>
    public RDObject StartTag(XmlTextReader reader)
    {
      string tag=reader.Name;
      bool isEmptyTag=reader.IsEmptyElement;
      Dictionary<string,string> attributes=new Dictionary<string,string>();
      if(reader.MoveToFirstAttribute())
      {
        do
        {
          attributes[reader.Name]=reader.Value;
        } while(reader.MoveToNextAttribute());
        reader.MoveToElement();
      }
      return StartTag(tag,isEmptyTag,attributes);
    }

    public virtual RDObject StartTag(string tag, bool isEmptyTag, Dictionary<string,string> attributes)
    {
      _currentTag=tag;
      return this;
    }

    public void ValueTagParse(string value)
    {
      ValueTag(value);
    }

    public virtual void ValueTag(string value)
    {
    }

    public RDObject EndTag(string tag)
    {
      if(_topTag!=null && _topTag.Equals(tag))
      {
        return _parent;
      }
      return this;
    }
  }
}
