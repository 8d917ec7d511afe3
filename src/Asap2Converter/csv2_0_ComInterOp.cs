namespace Asap2Converter
{
	using System;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using A2COMPARSERLib;
	//====================================================================
	/// <summary>
	/// event handler for A2L parser events
	/// </summary>
	public class PStatus : A2COMPARSERLib.IParseStatus
	{
		/// <summary>
		/// Progress events are ignored; returning 0 lets the parser continue.
		/// </summary>
		public int OnProgress(string sFileName, uint nLine)
		{
			return 0;
		}

		/// <summary>
		/// Every parser message is added to m_sMsg, one line each, as "Severity: 'file', line: n,
		/// col: m: number - text". Returning 0 lets the parse continue after errors.
		/// </summary>
		public int OnError(string sFile, uint nLine, uint nCol, A2COMPARSERLib.EMessageSeverity severity, uint nErrorNumber, string sErrorText)
		{
			string s = "";
			string s1;
			switch (severity)
			{
				case A2COMPARSERLib.EMessageSeverity.severityInformation: s = "Info"; break;
				case A2COMPARSERLib.EMessageSeverity.severityWarning: s = "Warning"; break;
				case A2COMPARSERLib.EMessageSeverity.severityError: s = "Error"; break;
				case A2COMPARSERLib.EMessageSeverity.severityFatal: s = "Fatal"; break;
			}
			s1 = string.Format("{0}: '{1}', line: {2}, col: {3}: {4} - {5}\r\n",
					s, sFile, nLine, nCol, nErrorNumber, sErrorText);
			m_sMsg = m_sMsg + s1;
			return 0;
		}
		public string m_sMsg = "";
	}

	/// <summary>
	/// offers functions to return the numeric value of a string conversion of a requested characteristic
	/// </summary>
	public class ComInterOp
	{
		/// <summary>
		/// Collects the lookup problems of one ReplaceString call. The caller copies it to the log
		/// file when it is not empty.
		/// </summary>
		private string m_sLog = "";
		public string Log
		{
			get
			{
				return m_sLog;
			}
		}

		/// <summary>
		/// -1 (E_UNDEF) means the characteristic's own conversion is used. 0 to 2 pick an
		/// AXIS_DESCR entry by position.
		/// </summary>
		private int m_iAxis = (int)E_AXIS.E_UNDEF;

		public int IsAxis
		{
			get
			{
				return m_iAxis;
			}
			set
			{
				m_iAxis = value;
			}
		}

		public enum E_AXIS
		{
			E_UNDEF = -1,
			AXIS_X = 0,
			AXIS_Y = 1,
			AXIS_Z = 2
		}

		public ComInterOp()
		{
		}
		PStatus stat;
		A2COMPARSERLib.IDataAccess da;
		/// <summary>
		/// contains handle to dataAccess object to get access to A2L data
		/// </summary>
		public A2COMPARSERLib.IDataAccess dataAccess
		{
			set { da = value; }
		}
		/// <summary>
		/// contains handle to Status object to get access to error message thrown by A2L parser
		/// </summary>
		public PStatus Status
		{
			set { stat = value; }
		}

		/// <summary>
		/// Returns the numeric code for the text string_wert under the conversion of characteristic
		/// name. The result is "0" when there is no A2L data and "" when nothing matched; the
		/// caller writes the original text for "". Exceptions from the parser objects are only
		/// shown in a message box and end in "".
		/// </summary>
		public string ReplaceString(string name, string string_wert)
		{
			m_sLog = "";
			if (da == null)
			{
				m_sLog += string.Format("Cannot found string value '{0}' by the definition '{1}'.", string_wert, name);
				return "0";
			}

			string retVal = "";
			IAsap2Symbol AxisConv = null;

			try
			{
				IAsap2Block rootBlk = da.RootBlock;

				// These header elements are read but not used for the lookup.
				IAsap2Element HeaderElm = rootBlk.GetElement(0);
				IAsap2Block HeaderBlk = HeaderElm.GetEmbeddedBlock(0);
				IAsap2Element ASAP2VersionElm = HeaderBlk.GetElement(0);
				IAsap2Element NameElm = HeaderBlk.GetElement(1);

				//search for project all blocks are hierarchical below this block, means within project
				// exist modules, and within these the blocks are stored for one ECU
				//we have always a logic which accesses an object in the GetElementByKey function by
				//splitting the configuration items into groups(blocks), and request this block for identification searching for the element
				IAsap2Element ElemProject = rootBlk.GetElementByKey(da.PROJECT);
				// Reads only the first embedded block of the project and of the module, so a
				// single module is searched.
				IAsap2Block BlkProject = ElemProject.GetEmbeddedBlock(0);
				//as each file contains one module the first entry is requested for access
				IAsap2Element ElemModule = BlkProject.GetElementByKey(da.MODULE);
				IAsap2Block BlkModule = ElemModule.GetEmbeddedBlock(0);
				//according to our prerequisite that the requested element is within the blocks
				//we request there these blocks
				IAsap2Element ElemChar = BlkModule.GetElementByKey(da.CHARACTERISTIC);
				IAsap2Element ElemMeth = BlkModule.GetElementByKey(da.COMPU_METHOD);
				IAsap2Element ElemVTabs = BlkModule.GetElementByKey(da.COMPU_VTAB);
				IAsap2Element ElemVTabRanges = BlkModule.GetElementByKey(da.COMPU_VTAB_RANGE);
				//here we search for the requested block with keyword 'char' named e.g. 'FASTA_SPL_DDE'

				if (m_iAxis > (int)E_AXIS.E_UNDEF)
				{
					IAsap2Block BlkChar = ElemChar.GetBlockByName(da.GetAsap2Symbol(name));
					if (BlkChar != null)
					{
						IAsap2Element Elem_axis = BlkChar.GetElementByKey(da.AXIS_DESCR);
						if ((Elem_axis != null) && (Elem_axis.IsExisting() != 0))
						{
							//avoid crash in case of invalid line containing not existing embeddeb block
							uint uiCount = Elem_axis.GetCount();
							// A value index outside the described axes skips the axis lookup, and
							// the characteristic itself is used instead.
							if (m_iAxis < uiCount)
							{
								IAsap2Block Axis_descr = Elem_axis.GetEmbeddedBlock((uint)m_iAxis);
								if (Axis_descr != null)
								{
									IAsap2Element POS_axis = Axis_descr.GetElementByKey(da.Attribute);
									if ((POS_axis != null) && (POS_axis.IsExisting() != 0))
									{
										IAsap2Symbol SymAxis = POS_axis.GetIdent(0);
										// A non-standard axis takes its values from an AXIS_PTS
										// object, so name is replaced with that object's name. The
										// lookup below then searches the AXIS_PTS objects and uses
										// that object's conversion instead of the map's.
										if (SymAxis.GetString() != "STD_AXIS")
										{
											IAsap2Element Points = Axis_descr.GetElementByKey(da.AXIS_PTS_REF);
											if ((Points != null) && (Points.IsExisting() != 0))
											{
												//avoid crash in case of invalid line containing AXIS_PTS_REF definition
												//without reference to AXIS_PTS definition
												IAsap2Block PointsBlk = Points.GetEmbeddedBlock(0);
												if (PointsBlk != null)
												{
													IAsap2Element PointsElem = PointsBlk.GetElementByKey(da.AxisPoints);
													if ((PointsElem != null) && (PointsElem.IsExisting() != 0))
													{
														name = PointsElem.GetString(0);
														ElemChar = BlkModule.GetElementByKey(da.AXIS_PTS);
													}
												}
											}
										}
										else //If STD_Axis
										{
											IAsap2Element Conv = Axis_descr.GetElementByKey(da.Conversion);
											if ((Conv != null) && (Conv.IsExisting() != 0))
											{
												// A STD_AXIS keeps the map's name, but its own
												// conversion replaces the characteristic's
												// conversion.
												AxisConv = Conv.GetIdent(0);
											}
										}
									}
								}
							}
						}
					}
				}

				// now the block of the requested characteristic is stored in 'BlkChar'
				IAsap2Block BlkChar1 = ElemChar.GetBlockByName(da.GetAsap2Symbol(name));
				if (BlkChar1 != null)
				{
					IAsap2Element ConvElem = BlkChar1.GetElementByKey(da.Conversion);
					if (ConvElem != null)
					{
						if (ConvElem.IsExisting() != 0)
						{
							IAsap2Symbol Conv = ConvElem.GetIdent(0);
							if (AxisConv != null)
							{
								Conv = AxisConv;
							}

							//now request the compu_method with symbol Conv
							IAsap2Block BlkMeth = ElemMeth.GetBlockByName(Conv);
							if (BlkMeth != null)
							{
								IAsap2Element Tab_ref = BlkMeth.GetElementByKey(da.COMPU_TAB_REF);
								if (Tab_ref != null)
								{
									if (Tab_ref.IsExisting() != 0)
									{
										IAsap2Block BlkConvTab = Tab_ref.GetEmbeddedBlock(0);
										if (BlkConvTab != null)
										{
											IAsap2Element ConversionTab = BlkConvTab.GetElementByKey(da.ConversionTable);
											if (ConversionTab != null)
											{
												if (ConversionTab.IsExisting() != 0)
												{
													IAsap2Symbol IdentTab = ConversionTab.GetIdent(0);
													IAsap2Block BlkCompTab;
													// A verbal table is looked up first. Only if no
													// COMPU_VTAB has this name is a COMPU_VTAB_RANGE
													// tried.
													BlkCompTab = ElemVTabs.GetBlockByName(IdentTab);
													if (BlkCompTab != null)
													{
														retVal = searchInVTab(BlkCompTab, ElemVTabs, string_wert, name);
													}
													else
													{
														BlkCompTab = ElemVTabRanges.GetBlockByName(IdentTab);
														if (BlkCompTab != null)
														{
															retVal = searchInVTabRange(BlkCompTab, ElemVTabRanges, string_wert, name);
														}
													}
												}
											}
											else
											{
												m_sLog += string.Format("In the COMPU_METHOD was no ConversionTable for the value: {0} found.\r\n", name);
											}
										}
									}
								}
								else
								{
									m_sLog += "COMPU_TAB_REF is not existing. \r\n";
								}
							}
						}
					}
					else
					{
						m_sLog += string.Format("The COMPU_METHOD for: '{0}' is not existing. \r\n", name);
					}
				}
				else
				{
					m_sLog += string.Format("The value: '{0}' in the definition <{1}> was not found in the CHARACTERISTIC \r\n", string_wert, name);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "CalConv");
			}

			return retVal;
		}

		/// <summary>
		/// Looks for string_wert among the output strings of a COMPU_VTAB and returns the paired
		/// input value as text, e.g. pair (3, "On") and "On" give "3". Nothing is searched if the
		/// declared pair count differs from the pairs actually present; that case is logged. If no
		/// pair matches, the result is "", also when the text equals the default value.
		/// </summary>
		public string searchInVTab(IAsap2Block blockVTab, IAsap2Element elemVTabs, string string_wert, string name)
		{
			string retVal = "";

			IAsap2Element NumPair = blockVTab.GetElementByKey(da.NumberValuePairs);

			if (NumPair != null)
			{
				if (NumPair.IsExisting() != 0)
				{
					long NumberPair = NumPair.GetInteger(0);
					IAsap2Element elemPaar = blockVTab.GetElementByKey(da.ValuePairs);
					if (elemPaar != null)
					{
						if (elemPaar.IsExisting() != 0)
						{
							long AnzPaare = elemPaar.GetCount(); //vergleich anzahl Paare PresetNumberpairs1 und Paare im File
							if (NumberPair == AnzPaare)
							{
								for (long h = 0; h < NumberPair; h++)
								{
									IAsap2Block BlockP = elemPaar.GetEmbeddedBlock((uint)h);
									IAsap2Element iv = BlockP.GetElementByKey(da.InVal);

									uint cntIV = 0;
									if (iv != null)
									{
										if (iv.IsExisting() != 0)
										{
											cntIV = iv.GetCount();
										}
									}

									IAsap2Element ov = BlockP.GetElementByKey(da.OutVal);
									uint cntOV = 0;
									if (ov != null)
									{
										if (ov.IsExisting() != 0)
										{
											cntOV = ov.GetCount();
										}
									}

									// Only pairs with exactly one input and one output value are
									// compared.
									if ((cntIV == 1) && (cntOV == 1)) //Länge des Objektes pro Pärchen
									{
										Regex regex5 = new Regex(@"^\s*|\s*$");/*Leerszeichen am Anfang und Ende der Zeile: Pattern : Leerzeichen am Anfang- und/oder am Zeilenende. Dh. sollen alle Leerzeichen am 
										Anfang und am Ende der gefunden Zeichenkette ausgeschnitten werden.*/
										string s = ov.GetString(0);
										// Surrounding spaces in the table text are ignored, but
										// the comparison is case sensitive.
										s = regex5.Replace(s, "");
										if (s == string_wert)
										{
											double i = iv.GetInteger(0);
											return i.ToString();
										}
									}
								}
							}
							else
							{
								m_sLog += string.Format("There is a false number of Pairs in the COMPU_VTAB. Data obejct: {0}.\r\n ", name);
							}
						}
					}
				}
			}

			IAsap2Element elemDefVal = blockVTab.GetElementByKey(da.DEFAULT_VALUE);

			if (elemDefVal != null)
			{
				if (elemDefVal.IsExisting() != 0)
				{
					IAsap2Block blockDisplayString = elemDefVal.GetEmbeddedBlock(0);
					if (blockDisplayString != null)
					{
						IAsap2Element elemDisplayStr = blockDisplayString.GetElementByKey(da.display_string);

						if (elemDisplayStr != null)
						{
							if (elemDisplayStr.IsExisting() != 0)
							{
								string strElemDef = elemDisplayStr.GetString(0);

								if (strElemDef == string_wert)
								{
									return retVal;
								}
							}
						}
					}
				}
			}
			return retVal;
		}


		/// <summary>
		/// Like searchInVTab, but for COMPU_VTAB_RANGE. A match returns the lower bound of the
		/// range, e.g. triple (2, 5, "Mid") with "Mid" gives "2".
		/// </summary>
		public string searchInVTabRange(IAsap2Block blockVTabRange, IAsap2Element elemVTabRanges, string string_wert, string name)
		{
			string retVal = "";

			IAsap2Element NumPairs = blockVTabRange.GetElementByKey(da.NumberValueTriples);

			if (NumPairs != null)
			{
				if (NumPairs.IsExisting() != 0)
				{
					long NumberPair = NumPairs.GetInteger(0);
					IAsap2Element elemPaar = blockVTabRange.GetElementByKey(da.ValueTriples);
					if (elemPaar != null)
					{
						if (elemPaar.IsExisting() != 0)
						{
							long AnzPaare = elemPaar.GetCount(); //vergleich anzahl Paare PresetNumberpairs1 und Paare im File

							if (NumberPair == AnzPaare)
							{
								for (long f = 0; f < NumberPair; f++)
								{
									IAsap2Block BlockPVT = elemPaar.GetEmbeddedBlock((uint)f); //Paare im File

									IAsap2Element ivMin = BlockPVT.GetElementByKey(da.InValMin);
									uint cntIVMin = 0;
									if (ivMin != null)
									{
										if (ivMin.IsExisting() != 0)
										{
											cntIVMin = ivMin.GetCount();
										}
									}

									IAsap2Element ivMax = BlockPVT.GetElementByKey(da.InValMax);
									uint cntIVMax = 0;

									if ((ivMax != null) && (ivMax.IsExisting() != 0))
									{
										cntIVMax = ivMax.GetCount();
									}

									IAsap2Element ovTriple = BlockPVT.GetElementByKey(da.OutVal);
									uint cntOVTriple = 0;
									if (ovTriple != null)
									{
										if (ovTriple.IsExisting() != 0)
										{
											cntOVTriple = ovTriple.GetCount();
										}
									}

									// Only triples with exactly one min, one max and one output
									// value are compared.
									if ((cntIVMin == 1) && (cntIVMax == 1) && (cntOVTriple == 1)) //Länge des Objektes pro Pärchen
									{
										Regex regex52 = new Regex(@"^\s*|\s*$");/*Leerszeichen am Anfang und Ende der Zeile: Pattern : Leerzeichen am Anfang- und/oder am Zeilenende. Dh. sollen alle Leerzeichen am 
										Anfang und am Ende der gefunden Zeichenkette ausgeschnitten werden.*/
										string s1 = ovTriple.GetString(0);
										s1 = regex52.Replace(s1, "");

										if (s1 == string_wert)
										{
											double i1 = ivMin.GetReal(0);
											return i1.ToString();
										}
									}
								}
							}
							else
							{
								m_sLog += string.Format("There is a false number of Pairs in the COMPU_VTAB_RANGE. Data object: {0} \r\n", name);
							}
						}
					}
				}
			}

			IAsap2Element elemDefVal = blockVTabRange.GetElementByKey(da.DEFAULT_VALUE);
			if (elemDefVal != null)
			{
				if (elemDefVal.IsExisting() != 0)
				{
					IAsap2Block blockDisplayString = elemDefVal.GetEmbeddedBlock(0);
					if (blockDisplayString != null)
					{
						IAsap2Element elemDisplayStr = blockDisplayString.GetElementByKey(da.display_string);
						if (elemDisplayStr != null)
						{
							if (elemDisplayStr.IsExisting() != 0)
							{
								string strElemDef = elemDisplayStr.GetString(0);
								if (strElemDef == string_wert)
								{
									return retVal;
								}
							}
						}
					}
				}
			}
			return retVal;
		}
	}
}
