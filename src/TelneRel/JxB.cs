/*
 * JxB is a static grab-bag of helpers for a WinForms program. It holds separator arrays and
 * date-shape regexes, and loads images, reads the machine and user name and centres a window on
 * the primary screen. Its SQL part opens a master-database connection, falling back to the static
 * Id and Password when Windows authentication is off, and reads DataRow fields. Most conversion
 * and lookup helpers swallow errors and return 0, empty or null instead of throwing. Nested
 * generics add a two-way dictionary, a queue with a read cursor, and a Navigator that uses that
 * dictionary to switch four toolstrip buttons on and off by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelneRel.se
{
    public static class JxB
    {
		#region --- misc
		public const string DELIM = "\u0001";
		static public readonly string RN = Environment.NewLine;
		static public readonly string RN2 = RN + RN;
		static public readonly char[] TilSep = { '~' };
		static public readonly char[] SpaSep = { ' ' };
		/// <summary>
		/// Built from the single character of DELIM, so text joined with DELIM can be split back
		/// with this array.
		/// </summary>
		static public readonly char[] ArrSep = { DELIM[0] };
		static public readonly char[] Atsep = { '@' };
		static public readonly char[] MinSep = { '-' };
		static public readonly char[] SunSep = { '¤' };
		static public readonly char[] ComSep = { ',' };
		static public readonly char[] NLSep = { '\r', '\n' };
		static public readonly char[] RSep = { '\r' };
		static public readonly char[] Blc = { ' ', '\t' };
		static public readonly char[] SpaComSep = { ' ', ',' };

		/// <summary>
		/// Anchored at both ends, so only the full shape of four digits, dash, two digits, dash,
		/// two digits matches, with no range check on the numbers.
		/// </summary>
		static public readonly Regex YMD = new Regex(
			@"^\d{4}-\d{2}-\d{2}$",
			RegexOptions.Compiled);

		static public readonly Regex YM = new Regex(
			@"^\d{4}-\d{2}$",
			RegexOptions.Compiled);

		static public readonly Regex Y = new Regex(
			@"^\d{4}$",
			RegexOptions.Compiled);

		#endregion

		#region --- UI related

		/// <summary>
		/// Attempts to set an Image on a Picturebox control (pb) based on Image file (fileName).
		/// No action if it fails.
		/// </summary>
        public static void setImg(PictureBox _pb, string _fileName)
        {
            // Any failure, such as a missing file or data that is not an image, leaves the picture
            // box with no image.
            try
            {
				FileStream fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read);
				_pb.Image = Image.FromStream(fs);
				fs.Close();
			}

			catch (Exception ) 
			{
				_pb.Image = null;
			}
		}

        /// <summary>
        /// Same load as the overload above, but hands back the image, or null on any failure.
        /// </summary>
        public static Image setImg(string _fileName)
        {
            try
            {
				FileStream fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read);
				Image i = Image.FromStream(fs);
				fs.Close();
				return i;
			}

			catch (Exception ) 
			{
				return null;
			}
		}

        public static string getSrvName()
        {
            try
            {
                // The ComputerName property is found by scanning by name. If none matches, pi
                // stays null, GetValue throws and the catch returns an empty string.
                PropertyInfo[] pis = typeof(SystemInformation).GetProperties();
                PropertyInfo pi = null;
                for (int ix = 0; ix < pis.Length; ix++)
                {
                    if (pis[ix].Name == "ComputerName")
                    {
                        pi = pis[ix];
                        break;
                    }
                }
                return pi.GetValue(null, null).ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

		/// <summary>
		/// Unlike most helpers here, failures are rethrown wrapped rather than swallowed.
		/// </summary>
		public static string getUserName()			// domainName\username
		{
			try
			{
				return WindowsIdentity.GetCurrent().Name;
			}
			catch (Exception e)
			{
				throw new Exception("Error when gerring UserName" , e);
			}
		}

		/// <summary>
		/// Uses only the working area's width and height, not its offset. For example, a 1920x1040
		/// area and an 800x600 size give (560, 220). A size larger than the area gives negative
		/// coordinates.
		/// </summary>
		public static Point getCentr(Size sz)
		{
			Rectangle r = Screen.PrimaryScreen.WorkingArea;
			return new Point(
				(r.Width - sz.Width) / 2,
				(r.Height - sz.Height) / 2);
		}

		#endregion

		#region --- data related


		#region --- Sql related
		/// <summary>
		/// Read by getConntoMaster only when WinAuth is false, so they must be set before that
		/// call.
		/// </summary>
		public static string Id = string.Empty;
		public static string Password = string.Empty;

		/// <summary>
		/// A missing column, DBNull or a non-int column type all make Field&lt;int&gt; throw, so
		/// those cases return 0, the same as a stored 0.
		/// </summary>
		static public int GetIntItem(string name, DataRow dr)
		{
			try
			{
				return dr.Field<int>(name);
			}
			catch 
			{
				return 0;
			}
		}

		static public string GetStrItem(string name, DataRow dr)
		{
			try
			{
				// Formatting DBNull with "{0}" gives an empty string. A missing column throws and
				// also gives an empty string.
				return string.Format("{0}", dr[name]).Trim();
			}
			catch
			{
				return string.Empty;
			}
		}

		static public string GetStrItem(int idx, DataRow dr)
		{
			try
			{
				return string.Format("{0}", dr[idx]).Trim();
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Opens a connection to the master database.
		/// </summary>
		/// <param name="Srv">Name of Sql Server</param>
		/// <param name="Sql">Sql Server instance name</param>
		/// <param name="WinAuth">Windows / other type of authentication</param>
		/// <returns></returns>
		static public SqlConnection getConntoMaster(string Srv, string Sql, bool WinAuth)
        {											// if logged in as non-trusted (user id and password), overwrite Windows Authentication
            SqlConnection Con = null;
            SqlConnectionStringBuilder Str = new SqlConnectionStringBuilder();
            // For example, Srv "DBHOST" and Sql "SQLEXPRESS" give the data source
            // DBHOST\SQLEXPRESS.
            Str.DataSource = Srv + "\\" + Sql;
            Str.InitialCatalog = "master";
            Str.IntegratedSecurity = WinAuth;
            if (!WinAuth)
            {
                Str.UserID = Id ?? string.Empty;
                Str.Password = Password ?? string.Empty;
            }

            try
            {
                // The connection is returned open, so the caller must close or dispose it.
                Con = new SqlConnection();
                Con.ConnectionString = Str.ConnectionString;
                Con.Open();
            }
            catch (Exception conE)
            {
                throw new Exception("Error when connecting to Master Db", conE);
            }

            return Con;
		}

		static public DataTable doSqlCmd(string cmd, SqlConnection con)
		{
			try
			{
				// The command text runs exactly as given. Fill opens a closed connection itself
				// and restores its state afterward.
				SqlDataAdapter da = new SqlDataAdapter(cmd, con);
				DataTable dt = new DataTable();
				da.Fill(dt);
				return dt;
			}
			catch (Exception e)
			{
				// Only the message is carried over into the new exception, not the original one.
				throw new Exception("doSqlCmd: " + e.Message);
			}
		}

		#endregion

		/// <summary>
		/// For example, "a~b~c" with TilSep gives "b" for ix 1 and an empty string for ix 5 or for
		/// a null s.
		/// </summary>
		static public string GetItem(string s, char[] delim, int ix)
		{
			try
			{
				return s.Split(delim)[ix];
			}
			catch
			{
				return string.Empty;
			}
		}

		static public string bItm(bool b) { return b ? "1" : "0"; }
		static public int btoi(bool b) { return b ? 1 : 0; }
		static public string itoa(int i) { return string.Format("{0}" , i); }
		static public string itoa(uint i) { return string.Format("{0}", i); }
		static public string itoa(long i) { return string.Format("{0}", i); }

		/// <summary>
		/// Whitespace around a sign and digits is accepted. Text such as "12x" or an overflowing
		/// value gives 0.
		/// </summary>
		static public int atoi(string s) 
		{ 
			if(string.IsNullOrEmpty(s))
				return 0;			

			try 
			{ 
				return int.Parse(s); 
			} 
			catch 
			{ 
				return 0; 
			} 
		}

		/// <summary>
		/// A negative value such as "-1" fails uint.Parse and gives 0.
		/// </summary>
		static public uint atou(string s)
		{
			if (string.IsNullOrEmpty(s))
				return 0;

			try
			{
				return uint.Parse(s);
			}
			catch
			{
				return 0;
			}
		}

        static public long atol(string s) 
        {
			if (string.IsNullOrEmpty(s))
				return 0;
			
			try 
			{ 
				return long.Parse(s); 
			} 
			catch 
			{ 
				return 0; 
			} 
		}

		/// <summary>
		/// For example, " a/b " becomes "a\b" on Windows.
		/// </summary>
		static public string stdPath(string _in)
		{
			return _in.Replace('/', Path.DirectorySeparatorChar).Trim();
		}

		static public string normPath(string _in)
		{
			return stdPath(_in).ToLower();
		}

		/// <summary>
		/// nb counts matches from 1. For example, "a-b-c", '-', 2 gives 3. An nb greater than the
		/// length exits early, since there cannot be more matches than characters.
		/// </summary>
		static public int IndexOfNthChar(string _s, char _c, int nb)
		{
			if (string.IsNullOrEmpty(_s) || nb < 1)
				return -1;

			int l = _s.Length;
			if (nb > l)
				return -1;

			int nm = 0;
			for (int ix = 0; ix < l; ix++)
			{
				if (_s[ix] == _c)
				{
					if (++nm == nb)
						return ix;
				}
			}

			return -1;
		}

		/// <summary>
		/// The soft hyphen is removed first, then marks are stripped, then the result is
		/// lowercased.
		/// </summary>
		static public string normName(string _in)
		{
			return diak2latin(remSofthyphen(_in)).ToLower();
		}

		public static string remSofthyphen(string _s)
		{
			return _s.Replace("\u00AD", string.Empty);
		}

		public static string diak2latin(string text)		// utf-8: diacritics (ékezet) to latin
		{
			if (text == null)
				return string.Empty;

			// FormD splits a letter such as 'é' into 'e' plus a combining mark, which the Mn regex
			// removes. Letters such as ł and ø do not decompose, hence the explicit replacements.
			string formD = text.Normalize(NormalizationForm.FormD);
			return nonSpacingMarkRegex.Replace(formD, String.Empty)
				.Replace('ł', 'l').Replace('Ł', 'L').Replace('Ø', 'O').Replace('ø', 'o');
		}

		public static string diak2lat_hyp(string text)		// utf-8: diacritics (ékezet) to latin
		{
			if (text == null)
				return string.Empty;

			string formD = text.Normalize(NormalizationForm.FormD);
			return nonSpacingMarkRegex.Replace(formD, String.Empty)
				.Replace('ł', 'l').Replace('Ł', 'L').Replace('Ø', 'O').Replace('ø', 'o')
				.Replace("\u00AD", string.Empty);
		}

		public static string GetYear(string myDate)
		{
			try
			{
				// Takes the first run of four digits anywhere, so "ab12345" gives "1234". A null
				// input throws, is caught and gives an empty string.
				Match match = Regex.Match(myDate, @"(?<y>\d{4})");
				if (match.Success)
					return match.Groups["y"].Value;
			}
			catch
			{ }

			return string.Empty;
		}

		private static readonly Regex nonSpacingMarkRegex = new Regex(@"\p{Mn}", RegexOptions.Compiled);

		/// <summary>
		/// For example, "Done" becomes "Done.", while "Done." is returned unchanged.
		/// </summary>
		public static string dotIt(string s)
		{
			if (string.IsNullOrEmpty(s))
				return string.Empty;
			
			if (s.EndsWith("."))
				return s;

			return s + ".";
		}

		#endregion

		#region --- generic


		/// <summary>
		/// Keeps a forward and a reverse dictionary in step, so each key and each value can appear
		/// once. Adding a duplicate key or value throws a wrapped exception.
		/// </summary>
		public class OneOne <K , V>		// two way dict (one <-> one)
		{
			/// <summary>
			/// Returns the forward dictionary itself, so edits made through it do not reach the
			/// reverse map.
			/// </summary>
			public Dictionary<K , V> GetKeyValDict { get { return t_kv; } }

			public void Clear()
			{
				t_kv.Clear();
				t_vk.Clear();
			}

			public bool ContK(K _k)
			{
				return t_kv.ContainsKey(_k);
			}

			public bool ContV(V _v)
			{
				return t_vk.ContainsKey(_v);
			}

			public void Add(K _k, V _v)
			{
				try
				{
					t_kv.Add(_k, _v);
					t_vk.Add(_v, _k);
				}
				catch (Exception e)
				{
					throw new Exception("OneOne.Add: " + e.Message);
				}
			}

			public K GetK(V _v)
			{
				try
				{
					return t_vk[_v];
				}
				catch (Exception e)
				{
					throw new Exception("OneOne.GetK: " + e.Message);
				}
			}

			public V GetV(K _k)
			{
				try
				{
					return t_kv[_k];
				}
				catch (Exception e)
				{
					throw new Exception("OneOne.GetV: " + e.Message);
				}
			}

			public int Count { get { return t_kv.Count; } }

			private Dictionary<K, V> t_kv = new Dictionary<K, V>();		// for K to find V
			private Dictionary<V, K> t_vk = new Dictionary<V, K>();		// for V to find K
		}

		// used for picking idrecords in browser

		public class MyQueue<T>
		{
			private LinkedList<T> list = new LinkedList<T>();
			/// <summary>
			/// Read cursor shared by getFirst and getNext.
			/// </summary>
			IEnumerator<T> e;

			public void Clear()
			{
				list.Clear();
			}

			public T getFirst()
			{
				// A fresh enumerator restarts the cursor. getNext needs getFirst first, because e
				// is null until then. Changing the list after getFirst makes the next getNext
				// throw.
				e = list.GetEnumerator();
				e.Reset();
				if (e.MoveNext())
					return e.Current;
				else
					return default(T);
			}

			public T getNext()
			{
				if (e.MoveNext())
					return e.Current;
				else
					return default(T);
			}

			public void Enqueue(T t)
			{
				list.AddLast(t);
			}

			public T Dequeue()
			{
				// On an empty list First is null, so Dequeue and Peek throw.
				T t = list.First.Value;
				list.RemoveFirst();
				return t;
			}

			public T Peek()
			{
				return list.First.Value;
			}

			public bool Remove(T t)
			{
				// Removes only the first matching element and returns false when none is found.
				return list.Remove(t);
			}

			public int Count { get { return list.Count; } }
		}

		// used for navigating in browser(s)

		public class Navigator<T>
		{
			// navigator
			private ToolStripButton f;
			private ToolStripButton p;
			private ToolStripButton n;
			private ToolStripButton l;

			/// <summary>
			/// Maps each key to its position. The caller fills it, sets CurrentPos and then calls
			/// updateMove.
			/// </summary>
			public OneOne<T, int> key_pos = new OneOne<T,int>();
			public int CurrentPos = -1;

			public Navigator(ToolStripButton f, ToolStripButton p,
				ToolStripButton n, ToolStripButton l)
			{
				this.f = f; this.p = p; this.n = n; this.l = l;
			}

			public T CurrentKey
			{
				get
				{
					// A CurrentPos of -1 means no current entry. Any other position missing from
					// key_pos makes GetK throw.
					if (CurrentPos == -1)
						return default(T);
					else
						return key_pos.GetK(CurrentPos);
				}
			}

			public void updateMove()
			{
				// An empty map disables all four buttons and resets CurrentPos to -1.
				if (key_pos.Count == 0)
				{
					f.Enabled = false; p.Enabled = false; n.Enabled = false; l.Enabled = false;
					CurrentPos = -1; return;
				}

				// With Count 3: position 0 enables n and l but not f and p, position 1 enables all
				// four, and position 2 enables only f and p.
				if (CurrentPos < key_pos.Count - 1)
				{
					l.Enabled = true;
					n.Enabled = true;
				}
				else
				{
					l.Enabled = false;
					n.Enabled = false;
				}

				if (CurrentPos > 0)
				{
					f.Enabled = true;
					p.Enabled = true;
				}
				else
				{
					f.Enabled = false;
					p.Enabled = false;
				}
			}
		}
		#endregion
	}
}
