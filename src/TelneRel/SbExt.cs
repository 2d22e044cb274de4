using System.Text;

namespace TelneRel.se
{
	/// <summary>
	/// Extentsion methods for StringBuilder
	/// </summary>
	public static class SbExt
	{
		/// <summary>
		/// Returns disired number of newLine strings.
		/// </summary>
		/// <param name="sb">StringBuilder to extend</param>
		/// <param name="emp">number of empty lines</param>
		/// <returns>string of desires number of newLine characters</returns>
		public static string newLine(this StringBuilder sb, int emp)
		{
			if (emp == 0)
			{
				return string.Empty;
			}

			int a = 0;
			string s = sb.ToString();
			string br = "<br />";
			while (s.EndsWith(br))
			{
				a++;
				br += "<br />";
			}

			string r = string.Empty;
			for(int n = 0; n < emp - a; n++)
				r += "<br />";

			return r;
		}

	}
}
