// A stand-in for SQL Server, where none can be had: it answers the instance lookup (UDP 1434) and
// the TDS protocol on loopback for one instance and one SQL login, as far as TelneRel's
// JxB.getConntoMaster and JxB.doSqlCmd need, and hands each batch to one shared in-memory
// SQLite database through Mono.Data.Sqlite.
// usage: mono SqlServer.exe INSTANCE USER PASSWORD
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace TelneRel.Stubs
{
	static class SqlServer
	{
		static string inst, user, password;
		static int port;
		static SqliteConnection db = new SqliteConnection("Data Source=:memory:");

		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: mono SqlServer.exe INSTANCE USER PASSWORD");
				return 2;
			}
			inst = args[0]; user = args[1]; password = args[2];
			db.Open();
			TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
			new Thread(() => browse(udp)) { IsBackground = true }.Start();
			Console.WriteLine("SQL Server stand-in: instance {0} on 127.0.0.1, tcp port {1}", inst, port);
			while (true)
			{
				TcpClient c = tcp.AcceptTcpClient();
				new Thread(() => serve(c)) { IsBackground = true }.Start();
			}
		}

		#region --- instance lookup: 0x04 name 0x00 -> 0x05 length text
		static void browse(UdpClient udp)
		{
			while (true)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] q = udp.Receive(ref from);
				// Only the single-instance query (byte 4) for its own name is answered, on
				// loopback alone; a real SQL Server Browser also answers the broadcast and list
				// queries (bytes 2 and 3).
				if (q.Length < 2 || q[0] != 4 || !string.Equals(Encoding.ASCII.GetString(q, 1, q.Length - 1).TrimEnd('\0'),
					inst, StringComparison.OrdinalIgnoreCase))
					continue;

				byte[] t = Encoding.ASCII.GetBytes(string.Format(
					"ServerName;{0};InstanceName;{1};IsClustered;No;Version;15.0.2000.5;tcp;{2};;", Environment.MachineName, inst, port));
				byte[] r = new byte[t.Length + 3];
				r[0] = 5; r[1] = (byte)t.Length; r[2] = (byte)(t.Length >> 8);
				t.CopyTo(r, 3);
				udp.Send(r, r.Length, from);
			}
		}
		#endregion

		#region --- TDS
		static void serve(TcpClient c)
		{
			using (c)
			using (NetworkStream s = c.GetStream())
			{
				try
				{
					byte type;
					byte[] msg;
					bool loggedIn = false;
					while ((msg = readMessage(s, out type)) != null)
					{
						MemoryStream o = new MemoryStream();
						BinaryWriter w = new BinaryWriter(o);
						if (type == 0x12)			// PRELOGIN: version 15.0, encryption not supported
							w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
						else if (type == 0x10)		// LOGIN7
							loggedIn = login(msg, w);
						else if (type == 0x01 && loggedIn)
							batch(msg, w);
						else
							error(w, 50000, 16, "Not supported by the SQL Server stand-in: packet type " + type);
						writeMessage(s, o.ToArray());
						if (!loggedIn && type == 0x10)
							break;
					}
				}
				catch (IOException) { }
			}
		}

		static byte[] readMessage(Stream s, out byte type)
		{
			MemoryStream m = new MemoryStream();
			byte[] h = new byte[8];
			type = 0;
			do
			{
				if (!readAll(s, h))
					return null;
				byte[] b = new byte[(h[2] << 8 | h[3]) - 8];
				if (!readAll(s, b))
					return null;
				m.Write(b, 0, b.Length);
			} while ((h[1] & 1) == 0);
			type = h[0];
			return m.ToArray();
		}

		static bool readAll(Stream s, byte[] b)
		{
			for (int r, at = 0; at < b.Length; at += r)
				if ((r = s.Read(b, at, b.Length - at)) <= 0)
					return false;
			return true;
		}

		static void writeMessage(Stream s, byte[] d)		// packets of at most 4096 bytes
		{
			int at = 0;
			do
			{
				int n = Math.Min(4088, d.Length - at);
				byte[] h = { 4, (byte)(at + n == d.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 };
				s.Write(h, 0, 8);
				s.Write(d, at, n);
				at += n;
			} while (at < d.Length);
		}

		static bool login(byte[] m, BinaryWriter w)
		{
			string u = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 40), 2 * BitConverter.ToUInt16(m, 42));
			byte[] p = new byte[2 * BitConverter.ToUInt16(m, 46)];
			for (int ix = 0; ix < p.Length; ix++)
			{
				int b = m[BitConverter.ToUInt16(m, 44) + ix] ^ 0xA5;
				p[ix] = (byte)(b << 4 | b >> 4);
			}
			if (u != user || Encoding.Unicode.GetString(p) != password)
			{
				error(w, 18456, 14, "Login failed for user '" + u + "'.");
				return false;
			}

			// Only the one login from the command line is accepted, and it answers with LOGINACK
			// and DONE alone, where SQL Server also sends ENVCHANGE tokens.
			token(w, 0xAD, t =>		// LOGINACK
			{
				t.Write((byte)1);
				t.Write(new byte[] { 0x74, 0, 0, 4 });
				text(t, "SQL Server stand-in", false);
				t.Write(new byte[] { 15, 0, 0, 0 });
			});
			done(w, 0, 0);
			return true;
		}

		static void batch(byte[] m, BinaryWriter w)
		{
			int skip = BitConverter.ToInt32(m, 0);		// ALL_HEADERS
			try
			{
				// Batches run as SQLite SQL in one shared database, not as T-SQL, so syntax and
				// error texts are SQLite's, and every error is sent as number 50000, severity 16.
				lock (db)
					using (SqliteCommand cmd = new SqliteCommand(Encoding.Unicode.GetString(m, skip, m.Length - skip), db))
					using (SqliteDataReader r = cmd.ExecuteReader())
					{
						do
						{
							if (r.FieldCount > 0)
								resultSet(r, w);
						} while (r.NextResult());
					}
				done(w, 0, 0);
			}
			catch (Exception e)
			{
				w.BaseStream.SetLength(0);		// no partial results before the error
				error(w, 50000, 16, e.Message);
			}
		}

		static void resultSet(SqliteDataReader r, BinaryWriter w)
		{
			int[] k = new int[r.FieldCount];		// kind of column: 0 integer, 1 real, 2 text
			for (int c = 0; c < k.Length; c++)
				k[c] = kind(r.GetFieldType(c));		// the declared type, if any
			List<object[]> rows = new List<object[]>();
			while (r.Read())
			{
				object[] v = new object[k.Length];
				r.GetValues(v);
				rows.Add(v);
				for (int c = 0; c < k.Length; c++)
					k[c] = Math.Max(k[c], kind(v[c].GetType()));
			}

			// Every column is sent as int, float or nvarchar(8000), chosen from the values, not
			// the declared type that SQL Server reports.
			w.Write((byte)0x81);		// COLMETADATA
			w.Write((ushort)k.Length);
			for (int c = 0; c < k.Length; c++)
			{
				w.Write(0);
				w.Write((ushort)1);		// nullable
				if (k[c] == 2)
				{
					w.Write((byte)0xE7);
					w.Write((ushort)8000);
					w.Write(new byte[] { 9, 4, 0xD0, 0, 0x34 });		// collation
				}
				else
					w.Write(k[c] == 0 ? new byte[] { 0x26, 4 } : new byte[] { 0x6D, 8 });
				text(w, r.GetName(c), false);
			}

			foreach (object[] v in rows)
			{
				w.Write((byte)0xD1);		// ROW
				for (int c = 0; c < k.Length; c++)
				{
					if (k[c] == 2)
					{
						if (v[c] is DBNull)
							w.Write(ushort.MaxValue);
						else
						{
							byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v[c], CultureInfo.InvariantCulture));
							w.Write((ushort)b.Length);
							w.Write(b);
						}
					}
					else if (v[c] is DBNull)
						w.Write((byte)0);
					else if (k[c] == 0)
					{
						w.Write((byte)4);
						w.Write(Convert.ToInt32(v[c]));
					}
					else
					{
						w.Write((byte)8);
						w.Write(Convert.ToDouble(v[c]));
					}
				}
			}
			done(w, 0x11, rows.Count);
		}

		static int kind(Type t)		// unknown, null, boolean and integers: 0
		{
			TypeCode c = Type.GetTypeCode(t);
			if (c >= TypeCode.Single && c <= TypeCode.Decimal)
				return 1;
			return c == TypeCode.Char || c >= TypeCode.DateTime ? 2 : 0;
		}

		static void error(BinaryWriter w, int nb, byte cls, string msg)
		{
			token(w, 0xAA, t =>
			{
				t.Write(nb);
				t.Write((byte)1);
				t.Write(cls);
				text(t, msg, true);
				text(t, inst, false);
				text(t, string.Empty, false);
				t.Write(1);
			});
			done(w, 2, 0);
		}

		static void token(BinaryWriter w, byte tok, Action<BinaryWriter> body)
		{
			MemoryStream m = new MemoryStream();
			body(new BinaryWriter(m));
			w.Write(tok);
			w.Write((ushort)m.Length);
			w.Write(m.ToArray());
		}

		static void text(BinaryWriter w, string s, bool us)		// B_VARCHAR, or US_VARCHAR when us
		{
			if (us)
				w.Write((ushort)s.Length);
			else
				w.Write((byte)s.Length);
			w.Write(Encoding.Unicode.GetBytes(s));
		}

		static void done(BinaryWriter w, ushort status, long rows)
		{
			w.Write((byte)0xFD);
			w.Write(status);
			w.Write((ushort)0);
			w.Write(rows);
		}
		#endregion
	}
}
