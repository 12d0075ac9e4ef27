/*
 * Base type for serializable rules: it holds a range, an axis, a type and a name, and has virtual
 * text helpers that subclasses can override.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read each listed subclass wherever a Rule is
    /// declared, marking the concrete type in the XML.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Rule")]
    [XmlInclude(typeof(FilterDataRule))]
    [XmlInclude(typeof(LineNumberColumnRule))]
    [XmlInclude(typeof(OpenSourceRuleOLD))]
    [XmlInclude(typeof(CsvClassLibrary.Rules.OpenSourceRule))]
    [XmlInclude(typeof(RelativePositionRule))]
    [XmlInclude(typeof(SearchAndReplaceRule))]
    [XmlInclude(typeof(SetColumnRule))]
    [XmlInclude(typeof(SetDataTypeRule))]
    [XmlInclude(typeof(SetDelimiterRule))]
    [XmlInclude(typeof(CsvClassLibrary.Rules.SetExcelFormatRule))]
    [XmlInclude(typeof(SetHeaderRowRule))]
    [XmlInclude(typeof(SetServerNameRule))]
    [XmlInclude(typeof(SetTimestampRule))]
    [XmlInclude(typeof(TransposeRule))]
    public class Rule
    {
        [XmlElement]
        public Range Range { get; set; }
        [XmlAttribute]
        public Axis Axis { get; set; }
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances.
        /// </summary>
        public Rule()
        {

        }

        /// <summary>
        /// Example: From=To=2 gives " 3"; From=0, To=5 gives "s 1 to 5". Only From gets the +1.
        /// </summary>
        public virtual string GetRangeString(Range range)
        {
            if (range.From == range.To)
            {
                return " " + (range.From + 1).ToString();
            }
            else
            {
                return string.Format("s {0} to {1}", range.From + 1, range.To);
            }
        }

        public virtual string Instructions()
        {
            return "This rule does this.";
        }
        /// <summary>
        /// Returns Name, so this is null when no name has been set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        public virtual string Description()
        {
            return "This is a base rule.";
        }
        
    }
}
