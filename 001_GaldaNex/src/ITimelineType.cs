using System.Xml.Linq;

/// <summary>
/// What the timeline window edits: a timeline or a spline, each written to and read back from its
/// element of the environment file.
/// </summary>
public interface ITimelineType
{
    XElement GetElement();
    void SetElement(XElement e);
}
