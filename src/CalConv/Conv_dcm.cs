using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows.Forms;
using A2COMPARSERLib;
using Asap2Converter;

namespace CalConv
{
	/// <summary>
	/// Verarbeitung der dcm-Datei.
	/// </summary>
	public class Conv_dcm
	{
		/// <summary>
		/// FileStream fuer die LogDatei.
		/// </summary>
		private FileStream fsLog;
		/// <summary>
		/// StreamWriter fuer die LogDatei.
		/// </summary>
		private StreamWriter swLog;
		/// <summary>
		/// StreamWriter fuer die CalConv-Datei.
		/// </summary>
		private StreamWriter sw;
		/// <summary>
		/// StreamReader fuer DCM-Datei.
		/// </summary>
		private StreamReader r;
		/// <summary>
		/// Version des CVX-Formates (Defaultwert = '1.0').
		/// </summary>
		private string m_sCVXVersion;
		/// <summary>
		/// Verzweigung in die Verarbeitung der CVX Versionen: true-> Version 2.1 false-> Version 1.0 und 1.1.
		/// </summary>
		private bool m_bVer2_1;
		/// <summary>
		/// Anzeigen ob die Konvertierung erfolgreich verlaufen ist.
		/// </summary>
		private bool m_successful;
		/// <summary>
		/// In Hex oder nicht.
		/// </summary>
		private bool m_HexValues;
		/// <summary>
		/// Objekt fuer die ASAP2-Datei.
		/// </summary>
		private A2COMPARSERLib.Asap2ParserClass parser;
		/// <summary>
		/// Objekt fuer den Status.
		/// </summary>
		private Asap2Converter.PStatus stat;
		/// <summary>
		/// Objekt fuer den Status.
		/// </summary>
		private A2COMPARSERLib.IParseStatus status;
		/// <summary>
		/// Objekt fuer die interne Repraesentation (beinhaltete die Zeichenfolgen COMPU_METHOD)
		/// </summary>
		private A2COMPARSERLib.IDataAccess da;
		/// <summary>
		/// Enthaltener String der Texteingabe.
		/// </summary>
		private String sTextBoxAsap;

		/// <summary>
		/// RueckgabeWert für Erfolg oder Misserfolg.
		/// </summary>
		public bool Result 
		{
			get { return m_bResult; }
		}
		
		/// <summary>
		/// Verstellt die aktuell verwendete Version des CVX-Formates.
		/// </summary>
		public string CVXVersion 
		{
			set { m_sCVXVersion = value; }
		}
		
		public bool Version2_1
		{
			set{m_bVer2_1 = value;}
		}

		public string datei = "";

		// Erkennt Elemente im String am Anfang mit Regulärem Ausdruck
		private Regex rSearchElements =
			new Regex("(?<=STUETZSTELLENVERTEILUNG|GRUPPENKENNLINIE|KENNFELD|FESTKENNLINIE|KENNLINIE|TEXTSTRING|FESTWERT |FESTWERTEBLOCK).+?(?=\\s+)");
		
		// Erkennt Elemente im String am Anfang mit Regulärem Ausdruck
		private Regex rSearchElements2 =
			new Regex("(?<=STUETZSTELLENVERTEILUNG|GRUPPENKENNLINIE|KENNFELD|FESTKENNLINIE|KENNLINIE|TEXTSTRING|FESTWERT |FESTWERTEBLOCK).+");

		// Für Leerzeichen
		private Regex leerzeichen = new Regex("^[\\s]|\\s*$");
		
		//Für die Anzahl der x_werte z.B im Gruppenkennfeld
		private Regex anzahl = new Regex("( \\d+ )");
		
		//Für die Anzahl der x_werte z.B im Festwertblock
		private Regex dimension = new Regex("( (?<= )\\d+)");

		//Fuer die string-Conversions z.B. "1" "2" "3"
		private Regex rWordDevision = new Regex("([\\s]+)|([\\042].+[\\042])");
		// Sucht '*SSTX'
		private Regex rSearchBeforeSSTX = new Regex("(?<=\\*SSTX\\W).*");
		private Regex rSearchBeforeSSTY = new Regex("(?<=\\*SSTY\\W).*");
		
		//Für alle Anführungsstriche
		private Regex delete_quote = new Regex("[\\042]");

		// Sucht im String '*TEXT'
		private Regex text = new Regex("(?<=TEXT).*");

		// Sucht nach '"' im String
		private Regex clear_quote = new Regex("[\\042]");

		private Regex string1 = new Regex("[\\042][\\w+?\\s?\\W?\\w+?]+?[\\042]");

		// In TEXTSTRING
		// erkennt strings in einfachen Anführungsstrichen 
		private Regex string2 = new Regex("(?<=['])[\\w+?\\s?\\W?\\w+?]+?(?=['])");

		private Regex Text = new Regex("(([\\042][\\w]+[\\042])+|\\s)");
		private Regex decim = new Regex("([^WERT][-+0-9.,eE]+|\\s)");

		private ArrayList x_werte = new ArrayList();
		private ArrayList y_werte = new ArrayList();
		private ArrayList werte = new ArrayList();
		private bool m_bResult = true;

		/// <summary>
		/// Konstruktor setzt die aktuell verwendete Version des CVX-Formates.
		/// </summary>
		public Conv_dcm(){
			m_sCVXVersion = "1.0";
			m_bVer2_1 = false;
		}

		/// <summary>
		/// Konvertiert DCM-Dateien in CVX-Dateien
		/// </summary>
		/// <param name="sTextBoxLoad">Name der zu konvertierenden Datei</param>
		/// <param name="sTextBoxSave">Name der Datei nach der Konvertierung</param>
		/// <param name="sTextBoxAsap">Name der für die Konvertierung benötigten A2L-Datei</param>
		/// <param name="sLogFile">Name der Log-Datei</param>
		/// <param name="sKind">String zur unterscheidung einer Form oder Konsole</param>
		public void Conv_dcmRun(String sTextBoxLoad, String sTextBoxSave, String sTextBoxAsap, String sLogFile, String sKind, Boolean HexValues){
			m_HexValues = HexValues;
			this.sTextBoxAsap = sTextBoxAsap;
			
			try{
				if (sLogFile != "") {
					fsLog = new FileStream(sLogFile, FileMode.Create, FileAccess.Write);
					swLog = new StreamWriter(fsLog, System.Text.Encoding.UTF8);
				} else {
					fsLog = new FileStream(sTextBoxSave + ".log", FileMode.Create, FileAccess.Write);
					swLog = new StreamWriter(fsLog, System.Text.Encoding.UTF8);
				}
			}catch(System.Exception e){
				MessageBox.Show(e.Message, "CalConv");
				m_bResult = false;
				return;
			}
			
			// A missing ASAP2 file stops the conversion, but an empty path is allowed and means
			// that string conversions remain unresolved.
			if(File.Exists(sTextBoxAsap) == false && sTextBoxAsap != ""){
				swLog.WriteLine("File '{0}' does not exist. Converter will be stopped.", sTextBoxAsap);
				m_bResult = false;
				swLog.Close();
				return;
			}
			
			// Verarbeitung der ASAP2-Datei
			try{
				if(sTextBoxAsap != ""){
					parser = new Asap2ParserClass();
					stat = new PStatus();
					status = stat;
					// The A2ML and IF_DATA blocks are skipped during parsing. A parse failure is
					// shown to the user and stops the conversion.
					parser.SkipA2MLBlock(1);
					parser.SkipIfDataBlocks(1);
					da = parser.ParseFile(sTextBoxAsap, status);
				}
			} catch(System.Exception e){
				MessageBox.Show(e.Message, "CalConv");
				m_bResult = false;
				swLog.Close();
				return;
			}
			
			String ok = "";
			if(sTextBoxLoad == ""){
				MessageBox.Show("Please specify the DCM-File you want to convert", "CalConv");
				m_bResult = false;
				swLog.Close();
				return;
			}
			
			// Wenn keine Asappdatei angegeben ist, MessageBox fuer Userentscheidung.
			try{
				if(sTextBoxAsap == ""){
				// The confirmation prompt appears only in dialog mode for CVX 1.x, because 2.1
				// output keeps strings as they are.
				if (sKind == "dialog" && !m_bVer2_1){
					DialogResult mb_anfrage =  MessageBox.Show("There is no ASAP2 file specified. Thus it is not possible to resolve string-conversions. Do you really want to continue? ", "Name Entry Error", MessageBoxButtons.YesNo);
					if(mb_anfrage == DialogResult.No){
						m_bResult = false;
						return;
					}
					if(mb_anfrage == DialogResult.Yes){
						ok = "ok";
					}
				}
				else{
					ok = "ok";
					if(!m_bVer2_1)
						swLog.WriteLine("No ASAP2 file specified. Thus ist was not possible to resolve string conversions.");
				}
			}
			
			if(File.Exists(sTextBoxLoad) == false){
				MessageBox.Show("The file " + sTextBoxLoad + " does not exist.", "CalConv");
				System.Console.WriteLine("The file " + sTextBoxLoad + " does not exist.");
				m_bResult = false;
				return;
			}
				
			FileStream fsr = new FileStream(sTextBoxLoad, FileMode.Open, FileAccess.Read);
			r = new StreamReader(fsr, System.Text.Encoding.Default);
			
			FileStream fsw = new FileStream(sTextBoxSave, FileMode.Create, FileAccess.Write);
			sw = new StreamWriter(fsw, System.Text.Encoding.Default);

			if (m_bVer2_1) 
				m_sCVXVersion = "2.1";

			// The header line is written before any element is converted. For 2.1 the version is
			// forced to 2.1.
			sw.WriteLine("CALIBRATION VALUES V{0};,;*;\"\"", m_sCVXVersion);
			m_successful = true;
			string s;
			// Zeilen werden eingelesen
			while((s = r.ReadLine()) != null){
				// Only lines that start with a known keyword begin an element. FESTWERT has a
				// trailing space so that FESTWERTEBLOCK is not handled as a value, and KENNLINIE
				// is tested last because FESTKENNLINIE and GRUPPENKENNLINIE also contain it.
				if(s.StartsWith("STUETZSTELLENVERTEILUNG")){
					editStuetstellenverteilung(sw, r, s);
				}
				else if(s.StartsWith("GRUPPENKENNLINIE")){
					editGruppenkennlinie(sw, r, s);
				}
				else if(s.StartsWith("GRUPPENKENNFELD")){
					editGruppenkennfeld(sw, r, s);
				}
				else if(s.StartsWith("FESTWERT ")){
					editFestwert(sw, r, s, sTextBoxAsap, ok);
				}
				else if(s.StartsWith("FESTKENNFELD")){
					editFestkennfeld(sw, r, s);
				}
				else if(s.StartsWith("KENNFELD")){
					editKennfeld(sw, r, s);
				}
				else if(s.StartsWith("FESTKENNLINIE")){
					editFestkennlinie(sw, r, s);
				}
				else if(s.StartsWith("TEXTSTRING")){
					editTextstring(sw, r, s);
				}
				else if(s.StartsWith("FESTWERTEBLOCK")){
					editFestwerteblock(sw, r, s);
				}
				else if(s.StartsWith("KENNLINIE")){
					editKennlinie(sw, r, s);
				}
			}
			
			if(sLogFile == ""){
				if (m_successful)
					MessageBox.Show("The file was converted successfully.", "CalConv");
				else
					MessageBox.Show("The file was not successfully converted. For more information please refer to the Log-File", "CalConv");
			}
			else{
				if(m_successful){
					swLog.WriteLine("The file was converted successfully.");
				}
				else{
					swLog.WriteLine("The file was not successfully converted.");
				}
			}
			}catch(System.Exception e){
				if (sLogFile == ""){
					MessageBox.Show(e.Message, "CalConv");
				}
				else{
					swLog.WriteLine(e.Message);
				}
				m_bResult = false;
				return;
			}
			finally{
				// The finally block also runs after the early returns inside the try, so the log
				// is closed on those paths as well.
				swLog.Close();
				if (sw != null)
					sw.Close();
				if (r != null)
					r.Close();	

				if (parser != null && System.Runtime.InteropServices.Marshal.IsComObject(parser)){
					// The COM reference count is released until it reaches zero, so that the
					// parser object is freed.
					while (System.Runtime.InteropServices.Marshal.ReleaseComObject(parser) > 0){}
					parser = null;
				}
					
				GC.Collect();
			}
		}
		
		/// <summary>
		/// Stuetzstellenverteilung aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Stuetzstellenverteilung</param>
		public void editStuetstellenverteilung(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.Write("AXIS_PTS");
			string s = "";
			sw.Write(";;");
			// The loop runs until a line equal to END. If the file ends earlier, ReadLine returns
			// null, the Trim call throws, and the outer catch handles it.
			while(s != "END"){
				s = r.ReadLine();
				
				// Triffts die Zeile mit /* ST/X.. */ soll die Methode collectValues automatisch ausgeführt werden.
				if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, werte);
				}
				//Für Zeilen mit /* ST_TX/X...*/
				else if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, werte);
				}
			}
			printValues(sw, werte);
		}
		
		/// <summary>
		/// Gruppenkennlinie aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Gruppenkennlinie</param>
		public void editGruppenkennlinie(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.Write("CURVE;");
			string s = "";
			// x-Werte werden in einer extra Instanz von ArrayList gespeichert und zuerst gedruckt.
			while(s != "END"){
				s = r.ReadLine();
				
				//Für Zeilen mit *SSTX ...
				if(s.StartsWith("*SSTX") == true){
					Match m_SSTX = rSearchBeforeSSTX.Match(s);
					sw.Write(m_SSTX + ";");
				}
				if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, x_werte);
				}
				else if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, x_werte);
				}
				else if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
			}
			
			// Ausgabe der x-Werte
			printValues(sw, x_werte);
			sw.Write("\r\n::;;");
			// Ausgabe des werte-ArrayLists
			printValues(sw, werte);
		}
		/// <summary>
		/// Kennlinie aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Kennlinie</param>
		public void editKennlinie(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.WriteLine("CURVE");
			sw.Write(";;");
			string s = "";
			// x-Werte, welche in einer extra Instanz von ArrayList gespeichert werden, muessen als 2. gedruckt werden.
			// Erst werte, dann x-werte
			while(s != "END"){
				s = r.ReadLine();

				if(s.StartsWith("*SSTX") == true){
					Match m_SSTX = rSearchBeforeSSTX.Match(s);
					sw.Write(m_SSTX + ";");
				}
				if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, x_werte);
				}
				else if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, x_werte);
				}	
				else if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}	
				
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
			}
			
			// The curve values are written first with explicit separators, and the x axis is
			// written afterwards as a separate axis block.
			for(int cnt = 0; cnt < werte.Count; cnt++){
				sw.Write(werte[cnt]);
				if(cnt < werte.Count - 1){
					sw.Write(";");	
				}
			}
			sw.Write("\r\n");
			
			// Wenn x-Werte vorhanden sind, diese in der Ausgabedatei weiterverarbeiten.
			werte.Clear();
			// CVX 2.1 reuses the element name with the X_AXIS_PTS keyword, while 1.x writes a
			// separate AXIS_PTS record named with an _X suffix.
			if(x_werte.Count > 0){
				if(m_bVer2_1){
					sw.WriteLine("\r\n;" + searchElement(t));
					sw.Write("X_AXIS_PTS;;");
				}
				else{
					sw.WriteLine("\r\n;" + searchElement(t) + "_X");
					sw.Write("AXIS_PTS;;");
				}
				printValues(sw, x_werte);
			}
		}
		
		/// <summary>
		/// Gruppenkennfeld aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Gruppenkennfeld</param>
		public void editGruppenkennfeld(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.Write("MAP;");
			Match m = anzahl.Match(t);
			// Wird benötigt um die Zeilen immer um x-Werte zu erweitern
			int length = int.Parse(m.ToString());
			// Abbruchbedingung
			string s = "";
			// Tabelle in DCM-Datei ist nicht immer vollstaendig vorhanden deshalb extra prüfung. Wichtig: wird nur einmal pro Datensatz verwendet.
			bool fillup = true;
			
			while(s != "END"){
				s = r.ReadLine();
				if(s.StartsWith("*SSTX") == true){
					Match m_SSTX = rSearchBeforeSSTX.Match(s);
					sw.WriteLine(m_SSTX.ToString());
					sw.Write("::;");
					fillup = false;
				}
				// falls *SSTY vorhanden ist
				else if(s.StartsWith("*SSTY") == true){
					Match m_SSTY = rSearchBeforeSSTY.Match(s);
					sw.Write(m_SSTY + ";");
					fillup = false;
				}
				// Für Zeile mit /* WERT...*/
				else if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}
				// entweder /* WERT... */ oder /* TEXT... */
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
				// /* ST/X... */
				else if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, x_werte);
				}
				// /* ST/Y... */
				else if(s.Trim().StartsWith("ST/Y") == true){
					collectValues(s, sName, y_werte);
				}
				// /* ST_TX/Y...*/
				else if(s.Trim().StartsWith("ST_TX/Y") == true){
					collectValues(s, sName, y_werte);
				}
				// /* ST_TX/X...*/
				else if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, x_werte);
				}	
			}
			
			//Ausgabebedingung x-Werte, dann kommen erst x_werte, dann y_werte, dann werte.
			if(x_werte.Count > 0){
				if(fillup){
				sw.WriteLine();
				sw.Write(";;");
				// Gruppenkennfelder werden nicht immer vollständig erstellt. x_werte werden gedruckt
				}
			}
			for(int i = 0; i < x_werte.Count; i++){
				sw.Write(x_werte[i]);
				if(i < x_werte.Count - 1){
					sw.Write(";");
				}
			}
			
			int wertePosition = 0;
			sw.Write("\r\n");
			// y_werte drucken.
			for(int j = 0; j < y_werte.Count; j++){
				sw.Write(";" + y_werte[j] + ";");
				// Each y value takes the next length entries of werte as its row. With length 3
				// and two y values, rows use werte[0..2] and werte[3..5], so werte must hold at
				// least y count times length entries.
				for(int k = wertePosition; k < wertePosition + length; k++){
					sw.Write(werte[k]);
					if(k < wertePosition + length - 1){
						sw.Write(";");
					}				
				}
				wertePosition = length + wertePosition;
				sw.Write("\r\n");
			}
			x_werte.Clear();
			y_werte.Clear();
			werte.Clear();
		}
		/// <summary>
		/// Festwert aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Festwert</param>
		public void editFestwert(StreamWriter sw, StreamReader r, string t, string sTextLoadAsap, string ok){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.Write("VALUE;;");
			string s = "";
			string ausgabe = "";
			while(s != "END"){
				s = r.ReadLine();
								
				if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
					printValues(sw, werte);
				}

				else if(s.Trim().StartsWith("TEXT") == true){
					Match m = text.Match(s);
					String sText = m.ToString();
					// Falls keine ASAP2-Datei angegeben wurde.
					if(ok == "ok"){
						if(m_bVer2_1){
							sw.WriteLine(sText.Trim());
						}
						else{
						swLog.WriteLine("The DCM file contains a string-conversion. The name of the string-conversion is " + sText + " . To resolve the string-conversions you have to specify a ASAP2 file.");
						sw.WriteLine("0");
						}
					}
					else{
						// Entfernt Leerzeichen.
						sText = leerzeichen.Replace(sText, "");
						if(!m_bVer2_1){
							sText = clear_quote.Replace(sText, "");
							Asap2Converter.ComInterOp ci = new Asap2Converter.ComInterOp();
							ci.Status = stat;
							ci.dataAccess = da;
							// An empty or null lookup result is written as 0.
							ausgabe = ci.ReplaceString(searchElement(t), sText);
							if(ausgabe == null || ausgabe == ""){
								sw.WriteLine("0");
							}
							else{
								sw.WriteLine(ausgabe);
							}
							if(ci.Log != "" && ci.Log != null){
								swLog.WriteLine(ci.Log);
							}
						}
						else{
							sw.WriteLine(sText);
						}
					}	
				}
			}
		}
		
		/// <summary>
		/// FestKennfeld aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>	
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Festkennfeld</param>
		public void editFestkennfeld(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.WriteLine("MAP;\r\n");
			string s = "";
			while(s != "END"){
				s = r.ReadLine();

				// Falls die Zeile mit /* WERT .. */ beginnt
				if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}
				// Falls die Zeile mit /* TEXT .. */ beginent
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
				else if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, x_werte);
				}
				// Für Zeilen mit /* ST_TX/X...*/
				else if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, x_werte);
				}
				// Für Zeilen mit /* ST_TX/Y...*/
				else if(s.Trim().StartsWith("ST_TX/Y") == true){
					collectValues(s, sName, y_werte);
				}
				// Für Zeilen mit /* ST/Y... */
				else if(s.Trim().StartsWith("ST/Y") == true){
					collectValues(s, sName, y_werte);
				}
			}
			printMap(sw, t, werte, x_werte, y_werte);
		}

		/// <summary>
		/// Kennfeld aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>	
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Kennfeld</param>
		public void editKennfeld(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.WriteLine("MAP;\r\n");
			string s = "";
			while(s != "END"){
				s = r.ReadLine();

				// Falls die Zeile mit /* WERT .. */ beginnt
				if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}
					// Falls die Zeile mit /* TEXT .. */ beginent
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
				else if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, x_werte);
				}
				// Für Zeile mit /* ST/Y .. */
				else if(s.Trim().StartsWith("ST/Y") == true){
					collectValues(s, sName, y_werte);
				}
				// Für Zeilen mit /* ST_TX/X...*/
				else if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, x_werte);
				}
				// Für Zeilen mit /* ST_TX/Y...*/
				else if(s.Trim().StartsWith("ST_TX/Y") == true){
					collectValues(s, sName, y_werte);
				}
			}
			printMap(sw, t, werte, x_werte, y_werte);
		}
		
		/// <summary>
		/// Festkennlinie aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>	
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Festkennlinie</param>
		public void editFestkennlinie(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.WriteLine("CURVE");
			sw.Write(";;");
			string s = "";

			// x-Werte, welche in einer extra Instanz von ArrayList gespeichert werden, muessen als 2. gedruckt werden.
			while(s != "END"){
				s = r.ReadLine();
				
				if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
					
				// Für Zeilen mit /* ST/X...*/
				if(s.Trim().StartsWith("ST/X") == true){
					collectValues(s, sName, x_werte);
				}
					
				// Für Zeilen mit /* ST_TX/X...*/
				if(s.Trim().StartsWith("ST_TX/X") == true){
					collectValues(s, sName, x_werte);
				}
			}
				
			// Ausgabe
			printValues(sw, werte);
			// Wenn x-Werte vorhanden sind, diese in der Ausgabedatei weiterverarbeiten.
			if(x_werte.Count > 0){
				// Anhängen * X_Axis...*
				if(m_bVer2_1){
					sw.WriteLine("\r\n;" + searchElement(t));
					sw.Write("X_AXIS_PTS;;");
				}
				else{
					sw.WriteLine("\r\n;" + searchElement(t) + "_X");
					sw.Write("AXIS_PTS;;");
				}

				// x_werte ausgeben
				printValues(sw, x_werte);
			}
		}
		
		/// <summary>
		/// Uebersetzt TEXTSTRING aus DCM-Datei in CVX-Syntax.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Textstring</param>
		public void editTextstring(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.Write("ASCII;;");
			string s = "";

			while(s != "END"){
			string s1 = "";
			s = r.ReadLine();
				if(s.Trim().StartsWith("TEXT") == true){
					MatchCollection m = string1.Matches(s);
					if (m.Count > 0){
						// string in doppelten Anführungsstrichen
						for(int i = 0; i < m.Count; i++){
							werte.Add(m[i].Value);
						}
					}
					else{
						// string in einfachen Anführungsstrichen
						MatchCollection m1 = string2.Matches(s);
						for (int i = 0; i < m1.Count; i++){
							// string in doppelte Anführungsstriche setzen
							String s2 = m1[i].Value;
							s1 = "\"" + s2 + "\"";
							werte.Add(s1);
						}
					}
				printValues(sw, werte);
				}
			}
		}
		
		/// <summary>
		/// Festwerteblock aus der DCM-Datei in CVX-Syntax uebersetzen.
		/// </summary>
		/// <param name="sw">CVX-Datei</param>	
		/// <param name="r">DCM-Datei</param>
		/// <param name="t">Zeile mit Festwerteblock</param>
		public void editFestwerteblock(StreamWriter sw, StreamReader r, string t){
			string sName = searchElement(t);
			MatchCollection m1 = dimension.Matches(t);
			string s = "";
			bool isend = s == "END";
			// The read also stops at end of stream, so a block without END does not read past the
			// file.
			while(!isend && !r.EndOfStream){
				s = r.ReadLine();
				isend = s == "END";
				if(s.Trim().StartsWith("WERT") == true){
					collectValues(s, sName, werte);
				}
				else if(s.Trim().StartsWith("TEXT") == true){
					collectValues(s, sName, werte);
				}
			}
			if(m1.Count == 2){
				int anzahlx = Convert.ToInt32(m1[0].Value);
				int anzahly = Convert.ToInt32(m1[1].Value);
					// The block is written only when the declared dimensions match the number of
					// collected values. Otherwise the element is logged as an error and the
					// overall result is marked as unsuccessful.
					if(anzahlx * anzahly == werte.Count){
					sw.WriteLine("\r\n\r\n;" + sName);
					sw.Write("VAL_BLK;;");

					ArrayList araytemp = new ArrayList();
					// The values are transposed from row order into column order. With anzahlx 2,
					// anzahly 3 and values a b c d e f, the output order is a c e b d f.
					for(int i = 0; i < anzahlx; i++){						
						for(int k = i; k < werte.Count; k += anzahlx){
							araytemp.Add(werte[k]);
						}
					}
					printValues(sw, araytemp, false);
					werte.Clear();
				}
				else{
					m_successful = false;
					swLog.WriteLine("Error in " + sName + ": Dimensions and number of elements do not match." + m1[0] + " " + m1[1] + " but there are " + werte.Count.ToString() + " Elements");
					werte.Clear();
				}
					return;
			}
			// This path runs when the header does not give exactly two dimensions, and the values
			// are then written in the order they were read.
			sw.WriteLine("\r\n\r\n;" + sName);
			sw.Write("VAL_BLK;;");
			printValues(sw, werte, false);
		}

		/// <summary>
		/// Methode um Arraylist in CVX-Syntax zu drucken.
		/// </summary>
		/// <param name="sw">StreamWriter sw um in die aktuelle CVX-Datei zu schreiben.</param>
		/// <param name="werte">ArrayList 'werte'.</param>
		/// <param name="bIsEnd">Boolean-Variable Parameter gegen versehentlichem Schreiben.</param>
		/// <returns>Void.</returns>
		public void printValues(StreamWriter sw, ArrayList werte, bool bIsEnd){
			// Bis durch's Array gelaufen wird.
			for (int i = 0; i < werte.Count; i++) {
				string strHelp = werte[i].ToString();

				if(strHelp.StartsWith("'")) {
					strHelp = strHelp.Replace("'", "\"");
				}

				// Text aus Array schreiben
				sw.Write(strHelp);
				// When bIsEnd is false, a separator is written after every value, including the
				// last one.
				if(bIsEnd == false || i < werte.Count - 1 ){
					sw.Write(";");
				}
			}
			// The list is cleared after printing, so callers can reuse the shared lists for the
			// next element.
			werte.Clear();
		}
		
		/// <summary>
		/// Methode um Arraylist in CVX-Syntax zu drucken
		/// </summary>
		/// <param name="sw">StreamWriter sw um in die aktuelle CVX-Datei zu schreiben.</param>
		/// <param name="werte">ArrayList 'werte'.</param>
		/// <returns>Void.</returns>
		public void printValues(StreamWriter sw, ArrayList werte){
			for (int i = 0; i < werte.Count; i++) {
				string strHelp = werte[i].ToString();

				if(strHelp.StartsWith("'")) {
					strHelp = strHelp.Replace("'", "\"");
				}
				
				sw.Write(strHelp);
				
				if( i < werte.Count - 1){
					sw.Write(";");
				}
			}
			werte.Clear();
		}
		
		/// <summary>
		/// Methode zum einsammeln der Werten.
		/// </summary>
		/// <param name="textzeile">Zeile die verändert werden soll.</param>
		/// <param name="sName">String sName wird übergeben um den Wert aus der ASAP2 Datei zu re-konvertieren.</param>
		/// <param name="werte">ArrayList 'werte'.</param>
		/// <returns>Arraylist 'werte'.</returns>
		public ArrayList collectValues(string textzeile, string sName, ArrayList werte)
		{
			//Mit Regulärem Ausdruck abfangen ob die Zeichenfolge von der Form: "..." ist.
			MatchCollection m = string1.Matches(textzeile);
			// Sichert das die rückkonvertierten Zeichenfolgen ("  " " " ") gezählt werden.
			int zaehler = 0;
			// Variable dient als Abgelcich ob die Zeichenfolge leer ist. 
			string help = "";
			// Matching falls back in three steps: double-quoted strings, then single-quoted
			// strings, then quoted words or whitespace. Only if no non-empty string is found does
			// the numeric pass below run.
			if (m.Count < 1){
				m = string2.Matches(textzeile);
				if(m.Count < 1) {
					m = Text.Matches(textzeile);
				}
			}
			for (int i = 0; i < m.Count; i++) {
				// entfeartnet mit delete_quote alle ". Dann wird die Zeichenfolge in help gespeichert
				string strHelp = delete_quote.Replace(m[i].ToString(), "").Trim();
				if (strHelp.Length > 0) {
					zaehler = zaehler + 1;
					// CVX-Version 1.x: Zeichenfolge wird ueber die ASAP2-Datei rueckkonvertiert
					if(m_bVer2_1 == false){
						Asap2Converter.ComInterOp cOp = new Asap2Converter.ComInterOp();
						cOp.Status = stat;
						cOp.dataAccess = da;
						// Die ComInterOp Library finden wir im Projekt Asap2Converter. In help steht der Wert, der aus der ASAP2-Datei stammt.
						help = cOp.ReplaceString(sName, strHelp);
						// Wird help  ""dann wir die dcm-Datei von "" einfach umgewandelt in "0"
						// DCM ""
						// CVX 0
						if (help == null || help == ""){
							if(m_HexValues){
								werte.Add("0x0");
							}
							else{
								werte.Add("0");
							}
						}
						// Dieser Wert muss moeglicherweise umgewandelt werden, da der Wert auch ein HEX-Wert sein koennte.
						else {
							double value;
							if(m_HexValues && double.TryParse(help, out value) && value == Math.Round(value))
							{
								// Whole numbers are written as hex only when hex output is
								// requested, for example 255.0 becomes 0xFF, as 32-bit values.
								help = string.Format("0x{0:X}", (uint)(long)value);
							}
							// In einer globalen ArrayList soll der Inhalt von help abgelegt werden.
							werte.Add(help);
						}
						if(cOp.Log != "" && cOp.Log != null){
							swLog.WriteLine(cOp.Log);
						}
					}
					// CVX-Version 2.1: Zeichenfolge wird in Anfuehrungsstrichen uebernommen
					else{
						double value;
						if(m_HexValues && strHelp != string.Empty && double.TryParse(strHelp, out value) && value == Math.Round(value))
						{
							strHelp = string.Format("0x{0:X}", (uint)(long)value);
						}
						// For CVX 2.1, strings are written in double quotes and are not resolved
						// through ASAP2.
						werte.Add(string.Format("\"{0}\"",strHelp));
					}
				}
			}
			//Prüfung ob die Zeichenfolge von der Form: 1.2 o.ä. ist
			if (zaehler < 1){
				MatchCollection m_Zahlen = decim.Matches(textzeile);
				string help2 = "";
				for (int i = 0; i < m_Zahlen.Count; i++){
					help2 = m_Zahlen[i].Value.Trim();
					// Decimal points become commas before parsing and output, so a DCM value of
					// 1.5 is written as 1,5. The hex test parses that comma form with the de-DE
					// culture.
					if (help2.Length > 0) {
						help2 = help2.Replace('.', ',');
						double value;
						if(m_HexValues && help2 != string.Empty && double.TryParse(help2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), out value) && value == Math.Round(value))
						{
							help2 = string.Format("0x{0:X}", (uint)(long)value);
						}
						werte.Add(help2);
					}
				}
			}
			return werte;
		}
		
		/// <summary>
		/// Ermittelt den Namen des Elements aus der Zeile und entfernt Leerzeichen.
		/// </summary>
		/// <returns>String.</returns>
		public string searchElement(string t){
			// The first pattern requires trailing whitespace after the name. Lines that end
			// directly with the name fall back to the second pattern.
			Match m = rSearchElements.Match(t);
			if(m.Success == false){
				Match m2 = rSearchElements2.Match(t);
				return(leerzeichen.Replace(m2.ToString(),""));
			}
			else{
				return(leerzeichen.Replace(m.ToString().Trim(), ""));
			}
		}
		
		
		/// <summary>
		/// prueft ob x-Werte oder y-Werte vorhanden sind und geht ans drucken.
		/// </summary>
		/// <param name="sw">CVX-Datei.</param>
		/// <param name="werte">ArrayList 'werte'.</param>
		/// <param name="x_werte">ArrayList 'x_werte'.</param>
		/// <param name="y_werte">ArrayList 'y_werte'.</param>
		/// <returns>Void</returns>
		public void printMap(StreamWriter sw, string t, ArrayList werte, ArrayList x_werte, ArrayList y_werte){
			Match m = anzahl.Match(t);
			int length = int.Parse(m.ToString());
			int wertePosition = 0;
			// Anzahl der y-Werte
			int yLength = werte.Count / length;
			// wird gehochgezaehlt so lange bis yLength erreicht ist
			for(int i = 0; i < yLength; i++){
				sw.Write(";;");
				// laeuft von wertePosition bis wertePosition + length
				for(int j = wertePosition; j < wertePosition + length; j++){
					// Ausgabe der Werte
					sw.Write(werte[j]);
					// letzter Wert darf kein Semikolon nach sich ziehen
					if(j < wertePosition + length - 1){
						sw.Write(";");
					}
				}
				// Um die laenge der Tabelle zu verschieben
				wertePosition = length + wertePosition;
				// neue Tabelle
				sw.Write("\r\n");
			}
			// speicher aufraeumen
			werte.Clear();
			// gucken ob x-Werte da sind und dann drucken
			if(x_werte.Count > 0){
				if(m_bVer2_1){
					sw.WriteLine("\r\n;" + searchElement(t));
					sw.Write("X_AXIS_PTS;;");
				}
				else{
					sw.WriteLine("\r\n;" + searchElement(t) + "_X");
					sw.Write("AXIS_PTS;;");
				}
				// x_werte ausgeben
				printValues(sw, x_werte);
			}
			// gucken ob y-Werte da sind und dann drucken
			if(y_werte.Count > 0){
				if(m_bVer2_1){
					sw.WriteLine("\r\n;" + searchElement(t));
					sw.Write("Y_AXIS_PTS;;");
				}
				else{
					sw.WriteLine("\r\n;" + searchElement(t) + "_Y");
					sw.Write("AXIS_PTS;;");
				}
				// y_werte ausgeben
				printValues(sw, y_werte);
			}
		}
	}
}
