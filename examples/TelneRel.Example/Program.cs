// An example program that uses TelneRel: the normalised name and the year of each word given,
// or, with --sql, the rows of a query run on a SQL Server instance (or on stubs/SqlServer).
using System;
using System.Data;
using System.Data.SqlClient;
using TelneRel.se;

namespace TelneRel.Example
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "--sql")
				return sql(args);

			foreach (string w in args)
			{
				string y = JxB.GetYear(w);
				// The tab and the year are added only when GetYear returns a non-empty string.
				Console.WriteLine(JxB.normName(w) + (y.Length > 0 ? "\t" + y : string.Empty));
			}
			return 0;
		}

		static int sql(string[] args)		// --sql SERVER INSTANCE USER PASSWORD QUERY
		{
			// args[0] is --sql, so exactly five values must follow. Exit code 2 marks a usage
			// error, and 1 marks a failure while connecting or querying.
			if (args.Length != 6)
			{
				Console.Error.WriteLine("usage: TelneRel.Example.exe --sql SERVER INSTANCE USER PASSWORD QUERY");
				return 2;
			}
			try
			{
				JxB.Id = args[3];
				JxB.Password = args[4];
				using (SqlConnection con = JxB.getConntoMaster(args[1], args[2], false))
				{
					DataTable dt = JxB.doSqlCmd(args[5], con);
					foreach (DataRow dr in dt.Rows)
					{
						string[] cols = new string[dt.Columns.Count];
						for (int ix = 0; ix < cols.Length; ix++)
							cols[ix] = JxB.GetStrItem(ix, dr);
						Console.WriteLine(string.Join(" | ", cols));
					}
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}
	}
}
