/*
 * Converts a list of time sheet entries to an XML string and back using XmlSerializer. Deserialize
 * yields null rather than throwing when the text is not valid TimeSheet XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TimeSheetControl.ObjectModel {

    public class TimeSheet : List<TimeSheetEntry> {

        public static string Serialize(TimeSheet sheet) {

            var mem = new MemoryStream();
            var xml = new XmlSerializer(typeof(TimeSheet));
            xml.Serialize(mem, sheet);
            // Rewinds the stream so the reader starts at the written XML instead of at its end,
            // which would give an empty string.
            mem.Seek(0, SeekOrigin.Begin);

            var read = new StreamReader(mem);
            return read.ReadToEnd();

        }

        public static TimeSheet Deserialize(string xml) {
            try {
                var xmlSer = new XmlSerializer(typeof(TimeSheet));
                var sr = new StringReader(xml);
                var obj = xmlSer.Deserialize(sr);
                return obj as TimeSheet;
            }
            catch (Exception) {
                return default(TimeSheet);
                
            }
           
        }
    }
}
