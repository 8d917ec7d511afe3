namespace Conv_csv
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.IO.IsolatedStorage;
	using System.Linq;
	using System.Text;
	using System.Runtime.InteropServices;
	using A2COMPARSERLib;
	using System.Text.RegularExpressions; //RegEx
	using Asap2Converter;                 //to convert the A2L- and the AML-file

	/// <summary>
	/// Converts one CSV 2.0 calibration file to the 1.0 layout, and the whole job runs inside the
	/// constructor. Callers read Result afterwards; false means a missing input, a log file that
	/// could not be opened, the user declining to go on without an ASAP2 file, or an error
	/// during the conversion.
	/// </summary>
	public class CsvConverter
	{
		FileStream fsLog;
		StreamWriter swLog;
		A2COMPARSERLib.Asap2ParserClass parser;
		Asap2Converter.PStatus stat;
		A2COMPARSERLib.IParseStatus status;
		A2COMPARSERLib.IDataAccess da;
		StreamWriter sw;

		public bool Result
		{
			get
			{
				return m_bResult;
			}
		}

		private bool m_HexValues;

		private bool m_bResult = true;
		/// <summary>
		/// HexValues is stored before any check because ConvertString reads it for every value it
		/// writes.
		/// </summary>
		public CsvConverter(string sTextBoxLoad, string sTextBoxSave, string sTextBoxAsap, string sLogFile, bool HexValues)
		{
			m_HexValues = HexValues;

			//Test ist die angegebene AsapDateianvorhanden
			if ((sTextBoxAsap != "") && !File.Exists(sTextBoxAsap))
			//sTextBoxAsap besteht immer aus eine Dateiname.
			//Die Path ist im A2L und CVX Dateiname enthalten.
			{
				MessageBox.Show("The Asap2 file " + sTextBoxAsap + " does not exist.", "CalConv");
				Console.WriteLine("The Asap2 file " + sTextBoxAsap + " does not exist.");
				m_bResult = false;
				return;

			}

			if (!File.Exists(sTextBoxLoad))
			{
				MessageBox.Show("The file " + sTextBoxLoad + " does not exist.", "CalConv");
				Console.WriteLine("The file " + sTextBoxLoad + " does not exist.");
				m_bResult = false;
				return;
			}

			// A failed parse shows a message and stops the conversion with Result false.
			try
			{
				//Prepare A2L parsing
				parser = new A2COMPARSERLib.Asap2ParserClass();

				//Create an instance of the PStatus Class
				//events of the parser object will be handles by an instance of 
				//a class which is decalared being the EventHandler for the called events
				stat = new Asap2Converter.PStatus();
				status = stat;

				//specify some options
				parser.SkipA2MLBlock(1);
				// The A2ML and IF_DATA blocks are skipped because only characteristics and
				// conversion tables are read later.
				parser.SkipIfDataBlocks(1);

				//Parse the A2L file
				if (sTextBoxAsap != "")
				{
					da = parser.ParseFile(sTextBoxAsap, status);
				}
			}
			catch (System.Exception eParse)
			{
				System.Windows.Forms.MessageBox.Show(eParse.Message, "CalConv");
				m_bResult = false;
				return;
			}

			//Open File to save Test Output
			try
			{
				// Without an explicit log file the log sits next to the output file, e.g.
				// "out.csv" gives "out.csv.log".
				if (sLogFile != "")
				{
					fsLog = new FileStream(sLogFile, FileMode.Create, FileAccess.Write);
					swLog = new StreamWriter(fsLog, Encoding.UTF8);
				}
				else //Logfile
				{
					fsLog = new FileStream(sTextBoxSave + ".log", FileMode.Create, FileAccess.Write);
					swLog = new StreamWriter(fsLog, Encoding.UTF8);
				}

			}
			catch (System.Exception e)
			{
				MessageBox.Show(e.Message, "CalConv");

				m_bResult = false;

				//release COM objects
				if (parser != null && Marshal.IsComObject(parser))
				{
					while (Marshal.ReleaseComObject(parser) > 0);
					parser = null;
				}

				//dereference and force garbage collection
				GC.Collect();

				return;
			}

			if (sTextBoxLoad == "")
			{
				MessageBox.Show("Please specify the CSV2.0-File you want to convert", "CalConv");
				return;
			}

			int i = 0;
			string log = "";
			try
			{
				if (sTextBoxAsap == "")
				{
					// Answering Yes sets log to "ok". Each string value found later then adds a
					// line to the log saying it could not be resolved.
					DialogResult res = MessageBox.Show("There is no ASAP2 file specified. Thus it is not possible to resolve string-conversions. " +
						"Do you really want to continue? ", "Name Entry Error", MessageBoxButtons.YesNo);
					if (res == DialogResult.No)
					{
						m_bResult = false;
						return;
					}
					else if (res == DialogResult.Yes)
						log = "ok";
				}

				//Datei wird gelesen
				string[] lines = createArray(sTextBoxLoad, sTextBoxSave);
				//Datei zum Schreiben öffnen
				FileStream fs = new FileStream(sTextBoxSave, FileMode.Create, FileAccess.Write);
				sw = new StreamWriter(fs);

				//Suchpattern
				Regex regex = new Regex(@"(?<=V2.0|V1.0|V2.1).*"); //Versiosnnummern von CVX Dateien
				// Lines with FUNCTION, lines starting with '*' and the default-function marker are
				// dropped from the output completely.
				Regex regex2 = new Regex(@"FUNCTION+|^\*|;""__DDS_EXPA2_DEFAULT_FUNC__""");//alle Daten die nicht ausgegeben werden sollen

				// Matches a quoted text value such as "On"; the quotes are removed later with
				// AnfAusn.
				Regex regex4 = new Regex(@"[\042][\w+?\s?\W?\w+?]+?[\042]");//gesuchte string-Conversion-Name (Pattern: ""NAME"")
				// Applied to the name line, this removes every ';' and any spaces at both ends, so
				// the bare characteristic name is passed to the lookup.
				Regex regex5 = new Regex(@"[;]|^\s*|\s*$");/*Leerszeichen am Anfang und Ende der Zeile: Pattern : Leerzeichen am Anfang- und/oder am Zeilenende. DH sollen alle Leerzeichen am
				                                                                  Anfang und am Ende der gefunden Zeichenkette ausgeschnitten werden.*/
				Regex AnfAusn = new Regex(@"[\042]");//Anführungszeichen " die später Ausgeschnitten werden sollen
				// \w includes '_', so for "X_AXIS_PTS;..." this matches the whole keyword
				// "X_AXIS_PTS".
				Regex regex6 = new Regex(@"^\w+");
				//Auslesen aus dem File in ein Array spaltenweise: z.B. Arr[0] = LETZTE WERTE;;1;1;1;1;2;3
				//Durchlaufen des Arrays und ersetzen falscher CVX versionsinformation(CALIBRATION VALUES).
				i = 0;
				while (i < lines.Length)
				{
					if (lines[i] != null)
					{
						if ((lines[i].StartsWith("CALIBRATION VALUES")) && (regex.IsMatch(lines[i])))
						{
							Match Vers = regex.Match(lines[i]);
							sw.WriteLine("CALIBRATION VALUES V1.0" + Vers.ToString());
						}
						else if (!regex2.IsMatch(lines[i]))
						{
							if (lines[i].StartsWith("VALUE"))
							{

								//String conversion auf Wert
								if (regex4.IsMatch(lines[i]))//pure string conversion mit Ausdruck ""IgnOvrnMod""
								{
									// The characteristic name is expected two lines above the
									// VALUE line. If that line is empty, the line directly above
									// is used. This requires at least two earlier lines.
									string name = lines[i - 2];
									if (name == "")
										name = lines[i - 1];
									name = regex5.Replace(name, ""); // erst wenn Name gefunden wird.
									MatchCollection quotedTexts = regex4.Matches(lines[i]);
									if (log == "ok")
									{
										swLog.WriteLine("The CVX file contains a string-conversion. The Name of the string-conversion is "
											+ string.Join(", ", quotedTexts.Cast<Match>()) + " .\n To resolve the string-conversions you have to specify a ASAP2 file.");
									}

									bool bStringConversion = false;
									for (int ut = 0; ut < quotedTexts.Count; ut++)
									{
										string text = AnfAusn.Replace(quotedTexts[ut].ToString(), "");
										// A fresh ComInterOp is made for each quoted value so that
										// its Log holds only the messages for that one lookup.
										Asap2Converter.ComInterOp clReplace = new Asap2Converter.ComInterOp();
										clReplace.dataAccess = this.da;
										clReplace.Status = this.stat;
										string resolved = clReplace.ReplaceString(name, text);

										if ((clReplace.Log != "") && (swLog != null))
										{
											swLog.WriteLine(clReplace.Log);
										}

										if ((resolved != null) && (resolved != ""))
										{
											sw.WriteLine("VALUE;;" + ConvertString(resolved));
											bStringConversion = true;
										}
									}
									// If no value could be resolved, the original line is written
									// unchanged, quotes included.
									if (!bStringConversion)
									{
										sw.WriteLine(ConvertString(lines[i]));
									}

								}
								else
								{
									if (!lines[i].Contains("DISPLAY_IDENTIFIER")
										&& !lines[i].Contains("FUNCTION")
										&& (lines[i].Trim().Length > 2) && (lines[i].Trim().Substring(0, 2) != ";\""))

									{

										sw.WriteLine(ConvertString(lines[i]));
									}

								}

								// Every VALUE entry is followed by a blank line in the output.
								sw.WriteLine();
							}
							else if (regex4.IsMatch(lines[i]))
							{
								if (lines[i].StartsWith("X_AXIS_PTS") || lines[i].StartsWith("Y_AXIS_PTS") ||
									lines[i].StartsWith("Z_AXIS_PTS") || lines[i].StartsWith("AXIS_PTS") ||
									lines[i].StartsWith("VAL_BLK"))
								{

									// Same name rule as for VALUE: two lines up, or one line up if
									// that is empty.
									string name = lines[i - 2];
									if (name == "")
										name = lines[i - 1];
									name = regex5.Replace(name, ""); // erst wenn Name gefunden wird.
									MatchCollection quotedTexts = regex4.Matches(lines[i]);
									if (log == "ok")
									{
										swLog.WriteLine("The CVX file contains a string-conversion. The Name of the string-conversion is "
											+ string.Join(", ", quotedTexts.Cast<Match>()) + " . To resolve the string-conversions you have to specify a ASAP2 file.");
									}

									bool bDataBlockPresent = false;
									if (quotedTexts.Count > 0)
									{
										bool bWrote = false;
										Match m1 = regex6.Match(lines[i]);

										for (int ut = 0; ut < quotedTexts.Count; ut++)
										{
											string text = AnfAusn.Replace(quotedTexts[ut].ToString(), "");
											Asap2Converter.ComInterOp clReplace = new Asap2Converter.ComInterOp();
											clReplace.dataAccess = this.da;
											clReplace.Status = this.stat;

											// IsAxis selects the AXIS_DESCR entry in
											// ReplaceString: 0 = X, 1 = Y, 2 = Z. For AXIS_PTS and
											// VAL_BLK it stays -1, and the characteristic's own
											// conversion is used.
											if (lines[i].StartsWith("X_AXIS_PTS"))
												clReplace.IsAxis = (int)Asap2Converter.ComInterOp.E_AXIS.AXIS_X;
											if (lines[i].StartsWith("Y_AXIS_PTS"))
												clReplace.IsAxis = (int)Asap2Converter.ComInterOp.E_AXIS.AXIS_Y;
											if (lines[i].StartsWith("Z_AXIS_PTS"))
												clReplace.IsAxis = (int)Asap2Converter.ComInterOp.E_AXIS.AXIS_Z;
											string resolved = clReplace.ReplaceString(name, text);

											if ((clReplace.Log != "") && (swLog != null))
											{
												swLog.WriteLine(clReplace.Log);
											}

											if ((resolved != null) && (resolved != ""))
											{
												// The keyword prefix is written only once, before
												// the first resolved value. Values that cannot be
												// resolved are left out of the row.
												if (!bDataBlockPresent && !bWrote)
												{
													bWrote = true;

													if ((clReplace.IsAxis > (int)Asap2Converter.ComInterOp.E_AXIS.E_UNDEF))
													{
														// Substring(2) removes the axis letter, so
														// "X_AXIS_PTS" is written as "AXIS_PTS". The axis is
														// instead marked on the name line with an _X/_Y/_Z
														// suffix.
														sw.Write(ConvertString(m1.ToString().Substring(2)) + ";;");
													}
													else
													{
														sw.Write(ConvertString(m1.ToString()) + ";;");
													}
												}

												bDataBlockPresent = true;
												sw.Write(ConvertString(resolved));

												// A separator is written only when this is not the
												// last match. If a later match fails, the row
												// therefore ends with a trailing ';'.
												if (ut < quotedTexts.Count - 1)
												{
													sw.Write(";");
												}
											}
										}
										if (!bDataBlockPresent)
										{
											if (!lines[i].Contains("DISPLAY_IDENTIFIER")
												&& !lines[i].Contains("FUNCTION"))
											{
												if ((lines[i].Trim().Length > 2) && (lines[i].Trim().Substring(0, 2) != ";\""))
												{
													if (lines[i].Trim().StartsWith("X_AXIS_PTS") || lines[i].Trim().StartsWith("Y_AXIS_PTS") ||
														lines[i].Trim().StartsWith("Z_AXIS_PTS"))
													{
														// The axis line is written without its axis letter
														// and without a line break. The blank line written
														// after this block ends the row.
														sw.Write(ConvertString(lines[i].Substring(2)));//Rest der ausgelassen wird (PTS: 7 Values)
													}
													else
													{
														sw.WriteLine(ConvertString(lines[i]));
													}

												}
												else
												{
													sw.WriteLine();
												}
											}
										}
									}
									sw.WriteLine();

								}
								//daten mit existierenden Stringconversion auf Wert
								else if (lines[i - 1].StartsWith("CURVE"))
								{
									// For a CURVE the keyword line sits between the name and the
									// data, so the name is three lines up, or two lines up if that
									// is empty.
									string name = lines[i - 3];//i-1;i-2=CURVE;,i-3=String-Wert
									if (name == "")
										name = lines[i - 2];
									name = regex5.Replace(name, ""); // erst wenn Name gefunden wird.

									MatchCollection quotedTexts = regex4.Matches(lines[i]);
									if (log == "ok")
									{
										swLog.WriteLine("The CVX file contains a string-conversion. The Name of the string-conversion is "
											+ string.Join(", ", quotedTexts.Cast<Match>()) + " . To resolve the string-conversions you have to specify a ASAP2 file.");
									}

									if (quotedTexts.Count > 0)
									{
										bool bWrote = false;
										bool bDataBlockPresent = false;
										for (int ut = 0; ut < quotedTexts.Count; ut++)
										{
											string text = AnfAusn.Replace(quotedTexts[ut].ToString(), "");
											Asap2Converter.ComInterOp clReplace = new Asap2Converter.ComInterOp();
											clReplace.dataAccess = this.da;
											clReplace.Status = this.stat;
											string resolved = clReplace.ReplaceString(name, text);

											if ((clReplace.Log != "") && (swLog != null))
											{
												swLog.WriteLine(clReplace.Log);
											}

											if ((resolved != null) && (resolved != ""))
											{
												if (!bWrote)
												{
													// Resolved CURVE values are written with only the
													// ";;" prefix and no keyword.
													sw.Write(";;");
													bWrote = true;
												}

												bDataBlockPresent = true;
												sw.Write(ConvertString(resolved));

												if (ut < quotedTexts.Count - 1)
												{
													sw.Write(";");
												}
											}
										}

										if (!bDataBlockPresent && !lines[i].Contains("DISPLAY_IDENTIFIER")
											&& !lines[i].Contains("FUNCTION")
											&& (lines[i].Trim().Length > 2) && (lines[i].Trim().Substring(0, 2) != ";\""))
										{
											sw.WriteLine(ConvertString(lines[i]));
										}

										sw.WriteLine();
									}

								}
								else if (lines[i - 1].StartsWith("MAP") || lines[i - 2].StartsWith("MAP"))
								{
									string name = lines[i - 3];//i-1;i-2=CURVE;,i-3=String-Wert
									if (name == "")
										name = lines[i - 2];
									name = regex5.Replace(name, ""); // erst wenn Name gefunden wird.

									MatchCollection quotedTexts = regex4.Matches(lines[i]);
									if (log == "ok")
									{
										swLog.WriteLine("The CVX file contains a string-conversion. The Name of the string-conversion is "
											+ string.Join(", ", quotedTexts.Cast<Match>()) + " . To resolve the string-conversions you have to specify a ASAP2 file.");
									}

									bool bDataBlockPresent = false;
									// Each MAP line that contains quoted values is handled in
									// turn, advancing i until a line without a quoted value, or
									// the end of the file, is reached.
									while (quotedTexts.Count > 0)
									{
										bool bWrote = false;
										bDataBlockPresent = false;
										for (int ut = 0; ut < quotedTexts.Count; ut++)
										{

											string text = AnfAusn.Replace(quotedTexts[ut].ToString(), "");
											Asap2Converter.ComInterOp clReplace = new Asap2Converter.ComInterOp();
											clReplace.dataAccess = this.da;
											clReplace.Status = this.stat;
											string resolved = clReplace.ReplaceString(name, text);

											if ((clReplace.Log != "") && (swLog != null))
											{
												swLog.WriteLine(clReplace.Log);
											}

											if ((resolved != null) && (resolved != ""))
											{
												if (!bWrote)
												{
													sw.Write(";;");
													bWrote = true;
												}

												bDataBlockPresent = true;
												sw.Write(ConvertString(resolved));

												if (ut < quotedTexts.Count - 1)
												{
													sw.Write(";");
												}
											}
										}

										if (!bDataBlockPresent && !lines[i].Contains("DISPLAY_IDENTIFIER")
											&& !lines[i].Contains("FUNCTION")
										&& (lines[i].Trim().Length > 2) && (lines[i].Trim().Substring(0, 2) != ";\""))
										{
											sw.WriteLine(ConvertString(lines[i]));
										}

										i++;
										quotedTexts = regex4.Matches(lines[i] ?? "");

										if (bDataBlockPresent)
											sw.WriteLine();
									}
									// Steps back one line because the while loop stopped on a line
									// it did not handle, and the outer loop adds 1 again.
									i--;
								}//map ende
								else if (!lines[i].Contains("DISPLAY_IDENTIFIER")
									&& !lines[i].Contains("FUNCTION")
								&& ((lines[i].Trim().Length > 2) && (lines[i].Trim().Substring(0, 2) != ";\"")))
								{
									sw.WriteLine(ConvertString(lines[i]));
								}
							}
							else if (!lines[i].Contains("DISPLAY_IDENTIFIER")
								&& !lines[i].Contains("FUNCTION"))
							{
								if ((lines[i].Trim().Length > 2) && (lines[i].Trim().Substring(0, 2) != ";\""))
								{
									string output = lines[i].Trim();

									// Removes a single trailing ';' from a name line, e.g.
									// "Eng.Speed;" becomes "Eng.Speed".
									if (output.LastIndexOf(';') == output.Length - 1)
									{
										output = output.Remove(output.Length - 1);
									}

									if (lines[i + 1] != null)
									{
										if (lines[i + 1].Trim().StartsWith("X_AXIS_PTS"))
										{
											// A name followed by an axis line is written with dots
											// turned into '_' and an axis suffix, e.g. "Eng.Speed"
											// becomes "Eng_Speed_X". If the axis line has no
											// quoted value, it is copied here without its first
											// two characters, and i++ consumes it. Otherwise the
											// next pass resolves it.
											sw.WriteLine("{0}_X", output.Replace('.', '_'));
											if (!regex4.IsMatch(lines[i + 1]))
											{
												sw.WriteLine(lines[i + 1].Substring(2));
												i++;
											}
										}
										else if (lines[i + 1].Trim().StartsWith("Y_AXIS_PTS"))
										{
											sw.WriteLine("{0}_Y", output.Replace('.', '_'));
											if (!regex4.IsMatch(lines[i + 1]))
											{
												sw.WriteLine(lines[i + 1].Substring(2));
												i++;
											}
										}
										else if (lines[i + 1].Trim().StartsWith("Z_AXIS_PTS"))
										{
											sw.WriteLine("{0}_Z", output.Replace('.', '_'));
											if (!regex4.IsMatch(lines[i + 1]))
											{
												sw.WriteLine(lines[i + 1].Substring(2));
												i++;
											}
										}
										else if (lines[i + 1].Trim().StartsWith("AXIS_PTS"))
										{
											sw.WriteLine(output);
										}
										else
										{
											sw.WriteLine(output);
										}
									}
									else
									{
										sw.WriteLine(output);
									}
								}
								else
								{
									sw.WriteLine();
								}
							}
							else
							{
								sw.WriteLine();
							}
						}
					}


					i = i + 1;
				}
				if (sLogFile == "")
				{
					MessageBox.Show("The file was converted successfully.", "CalConv");
				}
				else
				{
					swLog.WriteLine("The file was converted successfully.");
				}
			}


			catch (Exception e1)
			{
				m_bResult = false;
				if (sLogFile == "")
				{
					// "Zeile" reports the line number in the file, one more than the index i.
					MessageBox.Show(e1.Message + "\r\n" + "Zeile: " + (i + 1).ToString(), "CalConv");
				}
				else
				{
					swLog.WriteLine(e1.Message + "\r\n" + "Zeile: " + (i + 1).ToString());
				}


			}
			finally
			{
				if (sw != null)
					sw.Close();
				// The log is closed here even on success, so all log output must be written before
				// this point.
				swLog.Close();

				//release COM objects
				if (parser != null && Marshal.IsComObject(parser))
				{
					while (Marshal.ReleaseComObject(parser) > 0);
					parser = null;
				}

				//dereference and force garbage collection
				GC.Collect();
			}


		}

		/// <summary>
		/// Reads every line of load_text into an array with one slot per byte of the file. A file
		/// with n lines can never have more than n bytes worth of lines, so there is always room.
		/// Slots after the last line stay null, and an empty file gives an empty array. save_text
		/// is not used.
		/// </summary>
		public string[] createArray(string load_text, string save_text)
		{
			//gibt ein Stringarray zurück
			//Datei wird zu lesen geöffnet
			FileStream fs = new FileStream(load_text, FileMode.Open, FileAccess.Read);
			StreamReader sr = new StreamReader(fs, Encoding.UTF8);
			string text = "";

			//Dateilänge als Obergrenze für die Zeilenanzahl im String Array
			FileInfo info = new FileInfo(load_text);
			long length = info.Length;
			int n = 0;

			string[] lines = new string[length];

			//Datei in Array laden
			while ((text = sr.ReadLine()) != null)
			{
				lines[n] = text;
				n++;
			}

			sr.Close();

			return lines;

		}

		/// <summary>
		/// When hex output is on, a value that parses as a whole number is written as hex. For
		/// example "255" becomes "0xFF", "12.0" becomes "0xC", and "-1" becomes "0xFFFFFFFF"
		/// because it is written as a 32-bit value. Text, fractions and empty strings are returned
		/// unchanged.
		/// Parsing uses the current culture.
		/// </summary>
		private string ConvertString(string Value)
		{
			double result;
			if (m_HexValues && (Value != string.Empty))
			{
				if (double.TryParse(Value, out result))
				{
					if (result == Math.Round(result))
					{
						return string.Format("0x{0:X}", (uint)(long)result);
					}
				}
			}

			return Value;
		}
	}
}
