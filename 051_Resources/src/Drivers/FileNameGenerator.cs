/*
 * Builds output file paths for the CSV server. A path comes either from a formula evaluated
 * against referenced items, or from the base name of the settings' file path plus a counter or the
 * local time. The constructor copies the formula and path and keeps the settings object, whose
 * naming flags are read on every call. When a formula is set, SetItemReferences must run before
 * GetFileName, because it creates the calculator that GetFileName uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources.InterProcess;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

namespace Resources.Drivers
{
    /// <summary>
    /// XML serialization is not supported: all three IXmlSerializable members throw
    /// NotSupportedException.
    /// </summary>
    public class FileNameGenerator : IXmlSerializable
    {
        RPNCalculator Calculator;
        public string Formula { get; set;  }
        public bool CustomFormat { get { return !string.IsNullOrEmpty(Formula); }  }
        public int FileNameCounter { get { return filenamecounter; } internal set { filenamecounter = value; } }
        int filenamecounter = 0;
        CSVSettings csvsettings;
        string slastfilenamecreated = "";
        string folderlocation = "";
        /// <summary>
        /// Keyed by alias; a later item with the same alias replaces the earlier one.
        /// </summary>
        public Dictionary<string, EItem> ItemAliases = new Dictionary<string, EItem>();
        public FileNameGenerator(CSVSettings thesettings)
        {
            this.Formula = thesettings.FileGeneratorFormula;
            this.folderlocation = thesettings.FilePath;
            this.csvsettings = thesettings;
        }


        /// <summary>
        /// Referenced items for calculation.
        /// </summary>
        /// <param name="referenceditems"></param>
        public void SetItemReferences(List<EItem> referenceditems)
        {
            foreach (var item in referenceditems)
            {
                if (ItemAliases.ContainsKey(item.Alias))
                    ItemAliases[item.Alias] = item;
                else
                    ItemAliases.Add(item.Alias, item);
            }
            if (CustomFormat)
            {
                // Rebuilt on every call over all aliases collected so far, not only the ones in
                // this batch.
                Calculator = new RPNCalculator(Formula, ItemAliases.Values.Cast<Resource>().ToList());
            }

        }


        /// <summary>
        /// From CSVEventWrapper to generate file name.
        /// </summary>
        /// <returns></returns>
        public string GetFileName()
        {    
            
            string filename = "";
            
            if (CustomFormat)
                filename = Calculator.Calculate();
            else
                filename = GenerateName();

            string pathtest1 = Path.Combine(folderlocation, filename);
            return pathtest1;
        }
      
     
        private string GenerateName()
        {
            
            // With bSameFileName set, the first generated name is reused for every later call.
            if (csvsettings.bSameFileName && slastfilenamecreated != "")
                return slastfilenamecreated;

            // Incremented before use, so the first name gets 00001.
            if (csvsettings.bMultipleFileNamesCounter)
                filenamecounter = filenamecounter + 1;

            //Get the filename without .csv extension.
            string filename = Path.GetFileNameWithoutExtension(folderlocation);
            {
                // The base name stays bare under bSameFileName. Otherwise the counter is padded to
                // five digits ("log" and 7 give "log00007"), or, without the counter, the local
                // time is appended.
                if (csvsettings.bSameFileName)
                    filename = filename;
                else
                if (csvsettings.bMultipleFileNamesCounter)
                    filename = filename + filenamecounter.ToString("D5");

                else
                    filename = filename + GetFileNameTime();
            }
            
            //This part ensures that if its told not to create a new one every time. It will create a new one first instance of running.
            slastfilenamecreated = filename;
            return filename;
        }

        private string GetFileNameTime()
        {

            DateTime date = DateTime.Now;
            // Local clock, with hyphens in place of colons, which Windows file names cannot
            // contain.
            string returntostring = date.Year.ToString() + "-" + date.Month.ToString("D2") + "-" + date.Day.ToString("D2") + "T" +
            date.Hour.ToString("D2") + "-" + date.Minute.ToString("D2") + "-" + date.Second.ToString("D2") + "-" + date.Millisecond.ToString("D3");

            return returntostring;

        }
       
        public XmlSchema GetSchema()
        {
            throw new NotSupportedException();
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
