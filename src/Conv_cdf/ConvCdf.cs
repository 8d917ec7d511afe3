/*
 * Converts an XML calibration file into a semicolon-separated text file in one pass, and the
 * ConvCdf constructor does all of the work. An XmlTextReader walks the nodes, and the last element
 * name decides where each text node goes. VALUE text fills a value list, AXIS text fills an axis
 * list and may pull stored axis points by name, and NAME text writes out the lists gathered since
 * the previous NAME as a VALUE, AXIS_PTS, MAP or CURVE record. AXIS_PTS records are kept in a
 * Hashtable by name so that later maps and curves can look them up, so those records must come
 * first in the input. Each written number has '.' replaced by ',' and passes through
 * ConvertString, which can turn whole numbers into hex.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using Microsoft.Win32;
		
namespace Conv_cdf 
{
    /// <summary>
    /// Holds only the hex option. The constructor performs the whole conversion and reports the
    /// outcome in a message box, so creating an instance is the call that converts.
    /// </summary>
    public class ConvCdf
    {
        /// <summary>
        /// Read by ConvertString; when true, whole-number values are written as 0x-prefixed
        /// hexadecimal.
        /// </summary>
        private bool m_HexValues;

        /// <summary>
        /// sTextBoxLoad is the XML input path; sTextBoxSave is the output path, which is created or
        /// overwritten.
        /// </summary>
        public ConvCdf(string sTextBoxLoad,string sTextBoxSave,string sLogFile,bool HexValues)
        {

            m_HexValues = HexValues;
            System.Xml.XmlTextReader reader = null;
            StreamWriter wfs = null;
            try
            {
                // A missing input returns before the output file is opened, so no output is
                // created or truncated.
                if (!File.Exists(sTextBoxLoad))
                {
                    MessageBox.Show("The file " + sTextBoxLoad + " does not exist.", "CalConv");
                    Console.WriteLine("The file " + sTextBoxLoad + " does not exist.");
                    return;
                }
                reader = new System.Xml.XmlTextReader(sTextBoxLoad);
                // With no resolver, external resources that the document references, such as a
                // DTD, are not fetched.
                reader.XmlResolver = null;

                // s_name_open_tag holds the name of the last start tag seen. It is not reset at
                // end tags, so each text node is classed by the nearest preceding start tag.
                // s_name holds the NAME whose values are still being gathered.
                string s_name_open_tag = "";
                string s_name = "";
                
                // axis_pts_list gathers the VALUE tokens of the current record and axis_x_pts_list
                // gathers the raw AXIS tokens. The other two lists hold the stored points looked
                // up for the first and second named axis; these end in an empty entry because
                // stored strings end in a space.
                ArrayList axis_pts_list = new ArrayList();
                ArrayList axis_x_pts_list = new ArrayList();
                ArrayList single_axis_pts_list = new ArrayList();
                ArrayList second_axis_pts_list = new ArrayList();

                // open result file
                FileStream fs = new FileStream(sTextBoxSave,FileMode.Create,FileAccess.Write);
                // If an exception is caught, the output is closed with what was written so far.
                wfs = new StreamWriter(fs);
                
                // name and axis pts as key and value

                Hashtable axisPtsKeyTable = new Hashtable();

                
                string x_axis_name = "";
                string y_axis_name = "";
                // iNameFlag is 0 while waiting for the first axis name. It becomes 1 once that
                // axis's points are found, so the next one-token AXIS is taken as the second axis.
                int iNameFlag = 0;

                

                // Splits on runs of whitespace; text with leading or trailing whitespace yields
                // empty entries at its ends.
                Regex sp = new Regex( @"\s+" );

                wfs.WriteLine("CALIBRATION VALUES V1.0;,;*");
               
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // Only start tags update the tag name; end tags fall to the default case
                        // and leave it unchanged.
                        case System.Xml.XmlNodeType.Element: 
                            s_name_open_tag = reader.Name;
                            break;

                        case System.Xml.XmlNodeType.Text: 

                            // A new NAME closes the previous record: its gathered lists are
                            // written under the previous name, and then s_name takes the new one.
                            // The branches are tried in order and the first match wins.
                            if (s_name_open_tag == "NAME")
                            {
                                // On the first NAME, s_name and all lists are empty, so only an
                                // empty name line is written.
                                wfs.WriteLine("\r\n;" + s_name);
                                    if (axis_pts_list.Count == 1)
                                    {
                                        //write singel VALUE value in wfs
                                        wfs.Write("VALUE;");
                                        for (int i_counter = 0; i_counter < axis_pts_list.Count; i_counter++)
                                        {
                                            string sTemp = axis_pts_list[i_counter].ToString();
                                            sTemp = sTemp.Replace('.',',');
                                            wfs.Write(ConvertString(sTemp) + ";");
                                        }
                                        axis_pts_list.Clear();
                                        wfs.WriteLine();
                                    }
                                    else if (axis_pts_list.Count > 1 && axis_x_pts_list.Count == 0)
                                    {
                                        //write AXIS_PTS values
                                        wfs.Write("AXIS_PTS;");
                                        for (int i_counter = 0; i_counter < axis_pts_list.Count; i_counter++)
                                        {
                                            string sTemp = axis_pts_list[i_counter].ToString();
                                            sTemp = sTemp.Replace('.',',');
                                            wfs.Write(ConvertString(sTemp) + ";");
                                        }

                                        string list = "";

                                        for (int i_counter = 0; i_counter < axis_pts_list.Count; i_counter++)
                                        {
                                            list = list + axis_pts_list[i_counter] + " ";
                                        }
                                        // Points are kept space-separated under the record's name
                                        // for later AXIS lookups. Hashtable.Add throws on a
                                        // repeated name, which ends the conversion through the
                                        // catch block.
                                        axisPtsKeyTable.Add(s_name,list);
                                        axis_pts_list.Clear();
                                        wfs.WriteLine();
                                    }else if (axis_pts_list.Count > 1 && single_axis_pts_list.Count > 0 && second_axis_pts_list.Count > 0)
                                    {
                                        wfs.Write("MAP;");
                                        wfs.WriteLine(x_axis_name);
                                        wfs.Write(";" + y_axis_name + ";");
                                        
                                            // Count-1 skips the empty last entry left by the
                                            // stored trailing space.
                                            for (int z= 0; z < single_axis_pts_list.Count-1; z++)
                                            {
                                                string sTemp = single_axis_pts_list[z].ToString();
                                                sTemp = sTemp.Replace('.',',');
                                                wfs.Write(ConvertString(sTemp)+ ";");
                                            }
                                            wfs.Write("\r\n");

                                            // list_count is the number of X points, which is the
                                            // width of one row of values. Fewer values than rows
                                            // times width makes the indexer throw, and the
                                            // exception goes to the catch block.
                                            int list_count = single_axis_pts_list.Count - 1;
                                        
                                            int list_range_low = 0;
                                       
                                            // The stored points of the second axis also end in
                                            // an empty entry, which Count-1 leaves out.
                                            for (int z = 0; z < second_axis_pts_list.Count-1; z++)
                                            {
                                                // Y points are written as stored, without the
                                                // decimal-mark change or ConvertString.
                                                wfs.Write( ";" + second_axis_pts_list[z] + ";");
                                                    for(int y = list_range_low; y < (list_range_low + list_count); y++)
                                                    {
                                                        string sTemp = axis_pts_list[y].ToString();
                                                        sTemp = sTemp.Replace('.',',');
                                                        wfs.Write(ConvertString(sTemp)+ ";"); 
                                                    }
                                                
                                                    // Moves the window forward by one row width to the
                                                    // next row of values.
                                                    list_range_low = list_count + list_range_low;
                                                wfs.Write("\r\n");
                                                 
                                            }

                                            // Reset so that the next record looks for a first axis
                                            // again.
                                            iNameFlag = 0;
                                            axis_pts_list.Clear();
                                            single_axis_pts_list.Clear();
                                            second_axis_pts_list.Clear();
                                            axis_x_pts_list.Clear();
                                            wfs.WriteLine();
                                    }
                                    else if (axis_pts_list.Count > 1 && axis_x_pts_list.Count > 1)
                                    {
                                        //write axis_pts list in file
                                        wfs.Write("MAP;");
                                            for (int i_counter = 0; i_counter < axis_pts_list.Count; i_counter++)
                                            {
                                                string sTemp = axis_pts_list[i_counter].ToString();
                                                sTemp = sTemp.Replace('.',',');
                                                wfs.Write(ConvertString(sTemp) + ";");
                                            }

                                        axis_pts_list.Clear();

                                        wfs.WriteLine("\r\n;" + s_name);
                                        wfs.Write("X_AXIS_PTS;");
                                            for (int i_counter = 0; i_counter < axis_x_pts_list.Count; i_counter++)
                                            {
                                                string sTemp = axis_x_pts_list[i_counter].ToString();
                                                sTemp = sTemp.Replace('.',',');
                                                wfs.Write(ConvertString(sTemp) + ";");
                                            }
                                        axis_x_pts_list.Clear();
                                        wfs.WriteLine();
                                    }
                                    else if (axis_pts_list.Count > 1 && axis_x_pts_list.Count == 1 && second_axis_pts_list.Count == 0)
                                    {
                                        wfs.Write("CURVE;");
                                        wfs.Write(x_axis_name + ";");
                                        for (int c = 0; c < single_axis_pts_list.Count; c++)
                                        {
                                            string sTemp = single_axis_pts_list[c].ToString();
                                            sTemp = sTemp.Replace('.',',');
                                            wfs.Write(ConvertString(sTemp) + ";");
                                        }
                                        iNameFlag = 0;
                                        single_axis_pts_list.Clear();
                                        wfs.Write("\r\n::;;");
                                        axis_x_pts_list.Clear();

                                        //write axis_pts list in file
                                        
                                            for (int i_counter = 0; i_counter < axis_pts_list.Count; i_counter++)
                                            {
                                                string sTemp = axis_pts_list[i_counter].ToString();
                                                sTemp = sTemp.Replace('.',',');
                                                wfs.Write( ConvertString( sTemp ) + ";");
                                            }
                                            axis_pts_list.Clear();
                                    }                    
                                // s_name is replaced even when no branch matched; in that case the
                                // gathered lists stay and are merged into the next record's lists.
                                s_name = reader.Value;
                                wfs.WriteLine();
                            }
                            else
                            {
                                if (s_name_open_tag == "VALUE")
                                {
                                String strValue1 = reader.Value;
                                // Leading and trailing whitespace is trimmed first, so splitting on
                                // runs of whitespace gives no empty elements.
                                string[] sub2 = sp.Split( strValue1.Trim() );
                                foreach( string s2 in sub2)
                                {
                                    axis_pts_list.Add(s2);
                                }
                                }
                                else if (s_name_open_tag == "AXIS")
                                {
                                    //VALUE LIST
                                        String strValue = reader.Value;
                                        // Unlike VALUE text, AXIS text is not trimmed, so
                                        // surrounding whitespace adds empty tokens and raises the
                                        // count.
                                        string[] strubs = sp.Split(strValue);
                                        foreach( string s1 in strubs )
                                        {
                                            axis_x_pts_list.Add(s1);
                                        }
                                    //END

                                    string strx = reader.Value;
                                    // A one-token AXIS while the flag is 0 names the first axis.
                                    // If no stored points have that name, the flag stays 0, and a
                                    // later AXIS in the same record brings the count to 2, which
                                    // matches neither test.
                                    if (axis_x_pts_list.Count == 1 && iNameFlag == 0)
                                    {
                                    x_axis_name = strx;
                                        //search hashtable keys
                                    IDictionaryEnumerator iAxisPtsEnum = axisPtsKeyTable.GetEnumerator();
                                        // Walks all entries and compares keys as strings; a match
                                        // copies the stored points, including the trailing empty
                                        // entry.
                                        while(iAxisPtsEnum.MoveNext())
                                        {
                                            string key = iAxisPtsEnum.Key.ToString();
                                            if (key == strx)
                                            {
                                            String value = iAxisPtsEnum.Value.ToString();
                                                string[] subs = sp.Split(value);
                                                foreach( string s in subs )
                                                {
                                                    single_axis_pts_list.Add(s);
                                                }
                                            iNameFlag = 1;
                                            }
                                        }
                                    }
                                    else if(axis_x_pts_list.Count == 2 && iNameFlag == 1)
                                    {
                                    y_axis_name = strx;
                                    //search hashtable keys
                                    IDictionaryEnumerator iAxisPtsEnum = axisPtsKeyTable.GetEnumerator();
                                    while(iAxisPtsEnum.MoveNext())
                                    {
                                            string key = iAxisPtsEnum.Key.ToString();
                                            if (key == strx)
                                            {
                                            String value = iAxisPtsEnum.Value.ToString();
                                            string[] subs = sp.Split(value);
                                
                                        foreach( string s in subs )
                                            {
                                               second_axis_pts_list.Add(s);
                                            }
                                       iNameFlag = 0;
                                            }
                                    } 
                                    }
                                }
                            }
                        break;
                        default:
                        break;
                        
                    }

                    
                }
               
                // After the last node, the final record is written: its name, then a single value
                // as a VALUE line. Otherwise each value and each axis token goes on its own line
                // with no record keyword.
                wfs.WriteLine(";" + s_name);
                if (axis_pts_list.Count == 1)
                {
                    wfs.WriteLine("VALUE;" + ConvertString(axis_pts_list[0].ToString().Replace('.', ',')) + ";");
                    axis_pts_list.Clear();
                }

                string conv;

                for (int i_counter = 0; i_counter < axis_pts_list.Count; i_counter++)
                {
                    s_name = axis_pts_list[i_counter].ToString();
                    conv = s_name.Replace('.', ',');
                    wfs.WriteLine(ConvertString(conv));
                }
                axis_pts_list.Clear();

                for (int i_counter = 0; i_counter < axis_x_pts_list.Count; i_counter++)
                {
                    s_name = axis_x_pts_list[i_counter].ToString();
                    conv = s_name.Replace('.', ',');
                    wfs.WriteLine(ConvertString(conv));
                }
                axis_x_pts_list.Clear();
                // Closing the writer also closes the FileStream beneath it and flushes the output.
                wfs.Close();
                reader.Close();
                MessageBox.Show("The file was converted successfully.", "CalConv");
                return;
                

            }
            catch (Exception e)
            {
                 // Any exception from reading, writing, a repeated AXIS_PTS name or a short value
                 // list ends up here. Only its message is shown, and no success message follows.
                 if (wfs != null)
                     wfs.Close();
                 if (reader != null)
                     reader.Close();
                 MessageBox.Show(e.Message,"CalConv");
            }

        }

        /// <summary>
        /// Returns Value unchanged unless hex output is on and the text parses as a whole number.
        /// Examples: "12" and "12,0" both give 0xC, "1,5" stays 1,5, and "-1" becomes 0xFFFFFFFF
        /// through the long-to-uint cast under the default unchecked arithmetic.
        /// </summary>
        private string ConvertString(string Value)
        {
            if ((this.m_HexValues) && (Value != string.Empty))
            {
                System.Double dValue;
                // The value already has ',' as its decimal mark, so it is parsed with the de-DE
                // culture.
                if (System.Double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), out dValue))
                    if (dValue == Math.Round(dValue))
                        return string.Format("0x{0:X}", (uint)(long)dValue);
            }
            // Empty strings, fractions, unparsable text and all values when hex output is off come
            // back as given.
            return Value;
        }

    }
}
