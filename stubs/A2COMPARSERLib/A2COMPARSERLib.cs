// Stand-in for the ASAP2 parser COM library A2COMPARSERLib, which exists only on Windows.
// It really parses the .a2l file into blocks and elements, with only the members that
// CalConv calls.
namespace A2COMPARSERLib
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;

	public enum EMessageSeverity
	{
		severityInformation,
		severityWarning,
		severityError,
		severityFatal
	}

	public interface IParseStatus
	{
		int OnProgress(string sFileName, uint nLine);
		int OnError(string sFile, uint nLine, uint nCol, EMessageSeverity severity, uint nErrorNumber, string sErrorText);
	}

	public interface IAsap2Symbol
	{
		string GetString();
	}

	public interface IAsap2Block
	{
		IAsap2Element GetElement(uint index);
		IAsap2Element GetElementByKey(IAsap2Symbol key);
	}

	public interface IAsap2Element
	{
		int IsExisting();
		uint GetCount();
		IAsap2Block GetEmbeddedBlock(uint index);
		IAsap2Block GetBlockByName(IAsap2Symbol name);
		IAsap2Symbol GetIdent(uint index);
		string GetString(uint index);
		int GetInteger(uint index);
		double GetReal(uint index);
	}

	public interface IDataAccess
	{
		IAsap2Block RootBlock { get; }
		IAsap2Symbol GetAsap2Symbol(string name);
		IAsap2Symbol PROJECT { get; }
		IAsap2Symbol MODULE { get; }
		IAsap2Symbol CHARACTERISTIC { get; }
		IAsap2Symbol COMPU_METHOD { get; }
		IAsap2Symbol COMPU_VTAB { get; }
		IAsap2Symbol COMPU_VTAB_RANGE { get; }
		IAsap2Symbol AXIS_DESCR { get; }
		IAsap2Symbol AXIS_PTS { get; }
		IAsap2Symbol AXIS_PTS_REF { get; }
		IAsap2Symbol COMPU_TAB_REF { get; }
		IAsap2Symbol DEFAULT_VALUE { get; }
		IAsap2Symbol Attribute { get; }
		IAsap2Symbol AxisPoints { get; }
		IAsap2Symbol Conversion { get; }
		IAsap2Symbol ConversionTable { get; }
		IAsap2Symbol NumberValuePairs { get; }
		IAsap2Symbol ValuePairs { get; }
		IAsap2Symbol InVal { get; }
		IAsap2Symbol OutVal { get; }
		IAsap2Symbol NumberValueTriples { get; }
		IAsap2Symbol ValueTriples { get; }
		IAsap2Symbol InValMin { get; }
		IAsap2Symbol InValMax { get; }
		IAsap2Symbol display_string { get; }
	}

	class Asap2Symbol : IAsap2Symbol
	{
		private string m_sText;

		public Asap2Symbol(string text)
		{
			m_sText = text;
		}

		public string GetString()
		{
			return m_sText;
		}
	}

	/// <summary>
	/// Ordered list of elements, in the order they first appear.
	/// </summary>
	class Asap2Block : IAsap2Block
	{
		public List<Asap2Element> Elements = new List<Asap2Element>();

		public IAsap2Element GetElement(uint index)
		{
			return index < Elements.Count ? Elements[(int)index] : null;
		}

		public IAsap2Element GetElementByKey(IAsap2Symbol key)
		{
			return Find(key.GetString(), false) ?? new Asap2Element(key.GetString(), false);
		}

		/// <summary>
		/// Finds the element with this name; with create set, a missing one is appended.
		/// </summary>
		public Asap2Element Find(string name, bool create)
		{
			foreach (Asap2Element e in Elements)
			{
				if (e.Name == name)
					return e;
			}
			if (!create)
				return null;
			Asap2Element elem = new Asap2Element(name, true);
			Elements.Add(elem);
			return elem;
		}
	}

	/// <summary>
	/// A keyword holds one embedded block per occurrence; a positional parameter holds its
	/// token as value.
	/// </summary>
	class Asap2Element : IAsap2Element
	{
		public string Name;
		public List<Asap2Block> Blocks = new List<Asap2Block>();
		public List<string> Values = new List<string>();
		private bool m_bExisting;

		public Asap2Element(string name, bool existing)
		{
			Name = name;
			m_bExisting = existing;
		}

		public int IsExisting()
		{
			return m_bExisting ? 1 : 0;
		}

		public uint GetCount()
		{
			return (uint)(Values.Count > 0 ? Values.Count : Blocks.Count);
		}

		public IAsap2Block GetEmbeddedBlock(uint index)
		{
			return index < Blocks.Count ? Blocks[(int)index] : null;
		}

		public IAsap2Block GetBlockByName(IAsap2Symbol name)
		{
			foreach (Asap2Block b in Blocks)
			{
				Asap2Element n = b.Find("Name", false);
				if (n != null && n.Values.Count > 0 && n.Values[0] == name.GetString())
					return b;
			}
			return null;
		}

		public IAsap2Symbol GetIdent(uint index)
		{
			return new Asap2Symbol(Values[(int)index]);
		}

		public string GetString(uint index)
		{
			return Values[(int)index];
		}

		public int GetInteger(uint index)
		{
			string s = Values[(int)index];
			if (s.StartsWith("0x") || s.StartsWith("0X"))
				return int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public double GetReal(uint index)
		{
			return double.Parse(Values[(int)index], NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}

	class DataAccess : IDataAccess
	{
		private Asap2Block m_Root;

		public DataAccess(Asap2Block root)
		{
			m_Root = root;
		}

		public IAsap2Block RootBlock { get { return m_Root; } }
		public IAsap2Symbol GetAsap2Symbol(string name) { return new Asap2Symbol(name); }
		public IAsap2Symbol PROJECT { get { return new Asap2Symbol("PROJECT"); } }
		public IAsap2Symbol MODULE { get { return new Asap2Symbol("MODULE"); } }
		public IAsap2Symbol CHARACTERISTIC { get { return new Asap2Symbol("CHARACTERISTIC"); } }
		public IAsap2Symbol COMPU_METHOD { get { return new Asap2Symbol("COMPU_METHOD"); } }
		public IAsap2Symbol COMPU_VTAB { get { return new Asap2Symbol("COMPU_VTAB"); } }
		public IAsap2Symbol COMPU_VTAB_RANGE { get { return new Asap2Symbol("COMPU_VTAB_RANGE"); } }
		public IAsap2Symbol AXIS_DESCR { get { return new Asap2Symbol("AXIS_DESCR"); } }
		public IAsap2Symbol AXIS_PTS { get { return new Asap2Symbol("AXIS_PTS"); } }
		public IAsap2Symbol AXIS_PTS_REF { get { return new Asap2Symbol("AXIS_PTS_REF"); } }
		public IAsap2Symbol COMPU_TAB_REF { get { return new Asap2Symbol("COMPU_TAB_REF"); } }
		public IAsap2Symbol DEFAULT_VALUE { get { return new Asap2Symbol("DEFAULT_VALUE"); } }
		public IAsap2Symbol Attribute { get { return new Asap2Symbol("Attribute"); } }
		public IAsap2Symbol AxisPoints { get { return new Asap2Symbol("AxisPoints"); } }
		public IAsap2Symbol Conversion { get { return new Asap2Symbol("Conversion"); } }
		public IAsap2Symbol ConversionTable { get { return new Asap2Symbol("ConversionTable"); } }
		public IAsap2Symbol NumberValuePairs { get { return new Asap2Symbol("NumberValuePairs"); } }
		public IAsap2Symbol ValuePairs { get { return new Asap2Symbol("ValuePairs"); } }
		public IAsap2Symbol InVal { get { return new Asap2Symbol("InVal"); } }
		public IAsap2Symbol OutVal { get { return new Asap2Symbol("OutVal"); } }
		public IAsap2Symbol NumberValueTriples { get { return new Asap2Symbol("NumberValueTriples"); } }
		public IAsap2Symbol ValueTriples { get { return new Asap2Symbol("ValueTriples"); } }
		public IAsap2Symbol InValMin { get { return new Asap2Symbol("InValMin"); } }
		public IAsap2Symbol InValMax { get { return new Asap2Symbol("InValMax"); } }
		public IAsap2Symbol display_string { get { return new Asap2Symbol("display_string"); } }
	}

	/// <summary>
	/// Reads an .a2l file into the block tree that IDataAccess hands out.
	/// </summary>
	public class Asap2ParserClass
	{
		struct Token
		{
			public string Text;
			public bool Quoted;
			public uint Line;
			public uint Col;
		}

		// Positional parameters of the keywords that CalConv reads, in A2L order.
		static readonly Dictionary<string, string[]> s_Params = new Dictionary<string, string[]>
		{
			{ "ASAP2_VERSION", new[] { "VersionNo", "UpgradeNo" } },
			{ "PROJECT", new[] { "Name", "LongIdentifier" } },
			{ "HEADER", new[] { "Comment" } },
			{ "MODULE", new[] { "Name", "LongIdentifier" } },
			{ "CHARACTERISTIC", new[] { "Name", "LongIdentifier", "Type", "Address", "Deposit", "MaxDiff", "Conversion", "LowerLimit", "UpperLimit" } },
			{ "AXIS_DESCR", new[] { "Attribute", "InputQuantity", "Conversion", "MaxAxisPoints", "LowerLimit", "UpperLimit" } },
			{ "AXIS_PTS_REF", new[] { "AxisPoints" } },
			{ "AXIS_PTS", new[] { "Name", "LongIdentifier", "Address", "InputQuantity", "Deposit", "MaxDiff", "Conversion", "MaxAxisPoints", "LowerLimit", "UpperLimit" } },
			{ "COMPU_METHOD", new[] { "Name", "LongIdentifier", "ConversionType", "Format", "Unit" } },
			{ "COMPU_TAB_REF", new[] { "ConversionTable" } },
			{ "COMPU_VTAB", new[] { "Name", "LongIdentifier", "ConversionType", "NumberValuePairs" } },
			{ "COMPU_VTAB_RANGE", new[] { "Name", "LongIdentifier", "NumberValueTriples" } },
			{ "DEFAULT_VALUE", new[] { "display_string" } }
		};

		// Groups read after the positional parameters while the next token is a number: the
		// group's element name, then the names of its members.
		static readonly Dictionary<string, string[]> s_Groups = new Dictionary<string, string[]>
		{
			{ "COMPU_VTAB", new[] { "ValuePairs", "InVal", "OutVal" } },
			{ "COMPU_VTAB_RANGE", new[] { "ValueTriples", "InValMin", "InValMax", "OutVal" } }
		};

		private bool m_bSkipA2ML;
		private bool m_bSkipIfData;
		private List<Token> m_Tokens;
		private int m_iPos;
		private string m_sFile;
		private IParseStatus m_Status;
		private bool m_bStopped;

		public void SkipA2MLBlock(int skip)
		{
			m_bSkipA2ML = skip != 0;
		}

		public void SkipIfDataBlocks(int skip)
		{
			m_bSkipIfData = skip != 0;
		}

		public IDataAccess ParseFile(string fileName, IParseStatus status)
		{
			m_sFile = fileName;
			m_Status = status;
			m_bStopped = false;
			m_Tokens = Tokenize(File.ReadAllText(fileName));
			m_iPos = 0;
			Asap2Block root = new Asap2Block();
			ReadBlockBody(root, null, 0);
			return new DataAccess(root);
		}

		/// <summary>
		/// Reads keywords into block until the /end of the block opened by beginTok (null for
		/// the file's root).
		/// </summary>
		private void ReadBlockBody(Asap2Block block, string kind, int beginTok)
		{
			while (!m_bStopped && m_iPos < m_Tokens.Count)
			{
				Token t = m_Tokens[m_iPos++];
				if (!t.Quoted && t.Text == "/end")
				{
					string endKind = m_iPos < m_Tokens.Count ? m_Tokens[m_iPos++].Text : "";
					if (kind == null || endKind != kind)
						Error(t, string.Format("/end {0} does not close /begin {1}", endKind, kind ?? "(none)"));
					if (kind != null)
						return;
				}
				else if (!t.Quoted && t.Text == "/begin")
				{
					if (m_iPos >= m_Tokens.Count)
						break;
					Token name = m_Tokens[m_iPos++];
					if (m_Status != null && m_Status.OnProgress(m_sFile, t.Line) != 0)
					{
						m_bStopped = true;
						return;
					}
					if ((m_bSkipA2ML && name.Text == "A2ML") || (m_bSkipIfData && name.Text == "IF_DATA"))
					{
						SkipBlock(t);
						continue;
					}
					Asap2Block inner = ReadKeyword(block, name.Text);
					ReadBlockBody(inner, name.Text, m_iPos - 2);
				}
				else if (!t.Quoted && !IsNumber(t.Text))
				{
					ReadKeyword(block, t.Text);
				}
				// numbers and strings after a keyword without parameters are passed over
			}
			if (kind != null && !m_bStopped)
				Error(m_Tokens[beginTok], string.Format("/begin {0} is not closed", kind));
		}

		/// <summary>
		/// Adds one occurrence of the keyword to block and reads its positional parameters.
		/// </summary>
		private Asap2Block ReadKeyword(Asap2Block block, string keyword)
		{
			Asap2Block occurrence = new Asap2Block();
			block.Find(keyword, true).Blocks.Add(occurrence);
			string[] names;
			if (s_Params.TryGetValue(keyword, out names))
			{
				foreach (string param in names)
				{
					if (!HasValue())
						return occurrence;
					occurrence.Find(param, true).Values.Add(m_Tokens[m_iPos++].Text);
				}
			}
			if (s_Groups.TryGetValue(keyword, out names))
			{
				Asap2Element group = occurrence.Find(names[0], true);
				while (m_iPos < m_Tokens.Count && !m_Tokens[m_iPos].Quoted && IsNumber(m_Tokens[m_iPos].Text))
				{
					Asap2Block member = new Asap2Block();
					group.Blocks.Add(member);
					for (int i = 1; i < names.Length && HasValue(); i++)
						member.Find(names[i], true).Values.Add(m_Tokens[m_iPos++].Text);
				}
			}
			return occurrence;
		}

		private bool HasValue()
		{
			return m_iPos < m_Tokens.Count && (m_Tokens[m_iPos].Quoted || (m_Tokens[m_iPos].Text != "/begin" && m_Tokens[m_iPos].Text != "/end"));
		}

		/// <summary>
		/// Passes over a block unread, nested /begin ... /end included.
		/// </summary>
		private void SkipBlock(Token begin)
		{
			int depth = 1;
			while (m_iPos < m_Tokens.Count)
			{
				Token t = m_Tokens[m_iPos++];
				if (t.Quoted)
					continue;
				if (t.Text == "/begin")
					depth++;
				else if (t.Text == "/end" && --depth == 0)
				{
					m_iPos++;
					return;
				}
			}
			Error(begin, "/begin is not closed");
		}

		private void Error(Token t, string text)
		{
			if (m_Status != null && m_Status.OnError(m_sFile, t.Line, t.Col, EMessageSeverity.severityError, 1, text) != 0)
				m_bStopped = true;
		}

		private static bool IsNumber(string s)
		{
			long l;
			double d;
			if (s.StartsWith("0x") || s.StartsWith("0X"))
				return long.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out l);
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		}

		/// <summary>
		/// Splits the text into words and quoted strings; comments are left out.
		/// </summary>
		private static List<Token> Tokenize(string text)
		{
			List<Token> tokens = new List<Token>();
			uint line = 1, col = 1;
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (char.IsWhiteSpace(c))
				{
					Advance(text, ref i, ref line, ref col);
				}
				else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
				{
					while (i < text.Length && !(text[i] == '*' && i + 1 < text.Length && text[i + 1] == '/'))
						Advance(text, ref i, ref line, ref col);
					Advance(text, ref i, ref line, ref col);
					Advance(text, ref i, ref line, ref col);
				}
				else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
				{
					while (i < text.Length && text[i] != '\n')
						Advance(text, ref i, ref line, ref col);
				}
				else
				{
					Token t = new Token { Line = line, Col = col, Quoted = c == '"' };
					StringBuilder sb = new StringBuilder();
					if (t.Quoted)
					{
						Advance(text, ref i, ref line, ref col);
						while (i < text.Length && text[i] != '"')
						{
							if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '"' || text[i + 1] == '\\'))
								Advance(text, ref i, ref line, ref col);
							sb.Append(text[i]);
							Advance(text, ref i, ref line, ref col);
						}
						Advance(text, ref i, ref line, ref col);
					}
					else
					{
						while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '"')
						{
							sb.Append(text[i]);
							Advance(text, ref i, ref line, ref col);
						}
					}
					t.Text = sb.ToString();
					tokens.Add(t);
				}
			}
			return tokens;
		}

		private static void Advance(string text, ref int i, ref uint line, ref uint col)
		{
			if (i < text.Length && text[i] == '\n')
			{
				line++;
				col = 0;
			}
			i++;
			col++;
		}
	}
}
