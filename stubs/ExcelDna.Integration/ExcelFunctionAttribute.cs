// Plain stand-in for ExcelDna.Integration (the Excel-DNA add-in runtime). Excel is a host program and is not rebuilt:
// this holds only the attribute with which 019 marks its static methods as worksheet functions; a host reads it by
// reflection to register them under their name, category, description and help topic.
using System;

namespace ExcelDna.Integration
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ExcelFunctionAttribute : Attribute
    {
        public ExcelFunctionAttribute()
        {
        }

        public ExcelFunctionAttribute(string description)
        {
            Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string HelpTopic { get; set; }
    }
}
