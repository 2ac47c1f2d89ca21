/*
 * Reads an ISO 10303-21 text file into a flat list of entity lines. IfcStepData.Init returns null
 * unless the first line's text before ';' is the header tag, then wraps each line starting with
 * '#' in an IfcStepLine; other lines are dropped.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.IFC
{
    using System.IO;

    using Microsoft.VisualBasic;
    using System.Text;

    public class IfcStepData
    {
        public List<IfcStepLine> Lines;

        public static IfcStepData Init(string fileName)
        {
            IfcStepData result = new IfcStepData();
            result.Lines = new List<IfcStepLine>();

            using (StreamReader reader = new StreamReader(fileName, Encoding.Default))
            {
                string line = reader.ReadLine();
                string[] parts = line.Split(';');
                if (parts[0] != "ISO-10303-21")
                {
                    return null;
                }

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0 && line[0] == '#')
                    {
                        IfcStepLine l = new IfcStepLine(line);                        
                        result.Lines.Add(l);                        
                    }
                }
            }

            return result;
        }
    }

    public class IfcStepLine
    {
        public string LineFull;
        public Int64 Number;
        public string LineCommand;
        public string CommandName;

        public IfcStepLine(string line)
        {
            this.LineFull = line;
            // The split is made at the first '=' only, so an '=' inside arguments stays in
            // LineCommand; e.g. "#12=IFCWALL('a=b')" gives Number 12 and CommandName "IFCWALL".
            string[] parts = this.LineFull.Substring(1).Split(new char[] { '=' }, 2);
            this.Number = Convert.ToInt64(parts[0]);
            this.LineCommand = parts[1];
            this.CommandName = this.LineCommand.Split('(')[0];
        }
    }

    class IfcStepLines
    {
    }
}
