/*
 * Describes a table-level rule holding the path of a source file to open, plus text that describes
 * it and prompts for the path.
 */
using System;
using System.IO;

namespace CsvClassLibrary
{
    [Serializable]
    public class OpenSourceRuleOLD : Rule
    {
        public bool RelativePath { get; }
        public string FilePath { get; set; } = "";
        public OpenSourceRuleOLD() : base()
        {
            Axis = Axis.Table;
            Type = "OpenSourceRule";
            // Name copies Type, so both start as "OpenSourceRule".
            Name = Type;
        }
        public OpenSourceRuleOLD(string path) : this()
        {
            FilePath = path;
        }
        /// <summary>
        /// Chains through this(path) to the parameterless constructor, then sets RelativePath,
        /// which only a constructor can set.
        /// </summary>
        public OpenSourceRuleOLD(string path, bool relative) : this(path)
        {
            RelativePath = relative;
        }

        public override string Description()
        {
            // Only the file name is shown: "data/in.csv" gives Open file "in.csv".
            return string.Format("Open file \"{0}\"", Path.GetFileName(this.FilePath));
        }
        public override string Instructions()
        {
            return "Specify source file path and name.";
        }
    }
}
