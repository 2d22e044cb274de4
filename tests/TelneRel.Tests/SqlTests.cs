/*
 * Runs getConntoMaster and doSqlCmd over real SqlClient connections to the stubs/SqlServer
 * process. xUnit builds a new instance for each test, so each test starts its own server in the
 * constructor and kills it in Dispose.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using TelneRel.se;
using Xunit;

namespace TelneRel.Tests
{
	/// <summary>
	/// getConntoMaster and doSqlCmd against the SQL Server stand-in of stubs/SqlServer, started as the README starts it
	/// </summary>
	public class SqlTests : IDisposable
	{
		private Process srv;

		public SqlTests()
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
			srv = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" TestInst tester T3st;pw")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			// The server's first output line is printed once it listens, so waiting for it keeps
			// the test from connecting too early.
			srv.StandardOutput.ReadLine();		// listening
		}

		public void Dispose()
		{
			srv.Kill();
			srv.WaitForExit();
		}

		[Fact]
		public void connectAndQuery()
		{
			JxB.Id = "tester";
			// The semicolon in the password checks that it reaches the server intact.
			JxB.Password = "T3st;pw";
			using (SqlConnection con = JxB.getConntoMaster("127.0.0.1", "TestInst", false))
			{
				DataTable dt = JxB.doSqlCmd("create table t(id int, name text);"
					+ " insert into t values (1, ' Anna '), (2, 'Bo'); select id * 10 as id, name from t order by id", con);
				Assert.Equal(2, dt.Rows.Count);
				// The rows are ordered by the computed id, 10 then 20, so row 1 holds 20.
				Assert.Equal(20, JxB.GetIntItem("id", dt.Rows[1]));
				Assert.Equal("Anna", JxB.GetStrItem("name", dt.Rows[0]));

				Exception e = Assert.Throws<Exception>(() => JxB.doSqlCmd("selec 1", con));
				Assert.StartsWith("doSqlCmd:", e.Message);
				Assert.Contains("syntax error", e.Message);
			}

			JxB.Password = "wrong";
			// A failed login is turned into an Exception with this fixed message.
			Assert.Equal("Error when connecting to Master Db",
				Assert.Throws<Exception>(() => JxB.getConntoMaster("127.0.0.1", "TestInst", false)).Message);
		}
	}
}
