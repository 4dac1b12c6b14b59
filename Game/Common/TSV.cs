/*
 * Turns tab-separated text into a dictionary of named tables. A line starting with "{" opens a
 * section named by the line minus its first and last characters. Every other line becomes a row of
 * string cells, appended to the section opened most recently.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Common {
    public class TSV {
        public TSV() {
	     }
	
        public static Dictionary<string, object> Parse(string tsv) {
            Dictionary<string, object> objects = new Dictionary<string, object>();
		
            StringReader reader = new StringReader(tsv);
            try {
                String line = string.Empty;
                String current = string.Empty;
                do {
                    line = reader.ReadLine();
                    if(line != null) {
                        // ElementAtOrDefault yields '\0' for an empty line, so a blank line falls
                        // through and is stored as a row holding one empty string.
                        if(line.ElementAtOrDefault(0) == '{') {
                            current = line.Substring(1, line.Length - 2);
                            // A repeated header replaces the earlier section's rows with a fresh
                            // list.
                            objects[current] = new List<object>();
                        }
                        else {
                            String[] ins = line.Split('\t');
                            List<object> rowValue = new List<object>();
                            foreach(String inValue in ins) {
                                rowValue.Add(inValue);
                            }
                            (objects[current] as List<object>).Add(rowValue);
                        }
                    }
                }while( line != null);
            }
            finally {
                if(reader != null) {
                    reader.Dispose();
                }
            }
            return objects;
        }
        
        
    }
}
