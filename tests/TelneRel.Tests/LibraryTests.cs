/*
 * Checks the TelneRel.se helpers through their public results alone: bit flags, string splitting
 * and conversion, name and path normalisation, image loading, DataRow readers, a two-way
 * dictionary, a walkable queue, a toolstrip navigator and an HTML line-break helper. Each fact
 * builds its own inputs, so the tests share no state and can run in any order.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TelneRel.se;
using Xunit;

namespace TelneRel.Tests
{
	/// <summary>
	/// Tests of the library's helpers, with the error paths that the code checks
	/// </summary>
	public class LibraryTests
	{
		[Fact]
		public void flagsInBitPattern()
		{
			// Starting from 1, setB(4) gives 1|4 = 5 and set(2, true) gives 5|2 = 7, so the
			// argument acts as a mask, not a bit index. Each call returns the new value and also
			// keeps it, as Data equal to 2 after remB(4) shows.
			BitState bs = new BitState(1);
			Assert.Equal(5u, bs.setB(4));
			Assert.Equal(7u, bs.set(2, true));
			Assert.Equal(6u, bs.set(1, false));
			Assert.Equal(2u, bs.remB(4));
			Assert.Equal(2u, bs.Data);
			Assert.Equal(uint.MaxValue, bs.setAll());
			Assert.Equal(0u, bs.reset());
		}

		[Fact]
		public void splitAndPickItem()
		{
			Assert.Equal("b", JxB.GetItem("a~b~c", JxB.TilSep, 1));
			Assert.Equal("y", JxB.GetItem("x" + JxB.DELIM + "y", JxB.ArrSep, 1));
			// SpaComSep splits on both the space and the comma, so "c" is item 2, and an index
			// past the last item gives the empty string rather than an exception.
			Assert.Equal("c", JxB.GetItem("a b,c", JxB.SpaComSep, 2));
			Assert.Equal(string.Empty, JxB.GetItem("a~b", JxB.TilSep, 2));
			Assert.Equal(JxB.RN + JxB.RN, JxB.RN2);
			Assert.Matches(JxB.YMD, "2024-05-01");
			Assert.Matches(JxB.YM, "2024-05");
			Assert.Matches(JxB.Y, "2024");
			Assert.DoesNotMatch(JxB.YMD, "2024-05");
		}

		[Fact]
		public void numbersBooleansText()
		{
			Assert.Equal("1", JxB.bItm(true));
			Assert.Equal(0, JxB.btoi(false));
			Assert.Equal("-12", JxB.itoa(-12));
			Assert.Equal("4000000000", JxB.itoa(4000000000u));
			Assert.Equal("-5000000000", JxB.itoa(-5000000000L));
			Assert.Equal(-12, JxB.atoi("-12"));
			Assert.Equal(4000000000u, JxB.atou("4000000000"));
			Assert.Equal(-5000000000L, JxB.atol("-5000000000"));
			// The parsers return 0 for empty, null and malformed text rather than throwing.
			foreach (string bad in new[] { "", null, "1x" })
			{
				Assert.Equal(0, JxB.atoi(bad));
				Assert.Equal(0u, JxB.atou(bad));
				Assert.Equal(0L, JxB.atol(bad));
			}
		}

		[Fact]
		public void normalisePaths()
		{
			char s = Path.DirectorySeparatorChar;
			Assert.Equal("Dir" + s + "Sub" + s + "F.txt", JxB.stdPath(" Dir/Sub/F.txt "));
			Assert.Equal("dir" + s + "sub" + s + "f.txt", JxB.normPath(" Dir/Sub/F.txt "));
		}

		[Fact]
		public void normaliseNames()
		{
			// normName lowers case, drops the accents and the soft hyphen, and maps Ł to L.
			// diak2latin keeps the soft hyphen, diak2lat_hyp removes it, both keep the case (Ø to
			// O), and null gives the empty string.
			Assert.Equal("arviztuko lodz", JxB.normName("Árvíz\u00ADtűkö Łódź"));
			Assert.Equal("Árviz", JxB.remSofthyphen("Ár\u00ADviz"));
			Assert.Equal("Arvi\u00ADz Lodz", JxB.diak2latin("Árví\u00ADz Łódź"));
			Assert.Equal("Arviz Lodz Soren", JxB.diak2lat_hyp("Árví\u00ADz Łódź Søren"));
			Assert.Equal("Soren SOREN", JxB.diak2latin("Søren SØREN"));
			Assert.Equal(string.Empty, JxB.diak2latin(null));
		}

		[Fact]
		public void nthOccurrence()
		{
			// The count starts at 1: the second comma of "a,b,c" is at index 3, while 0 or a count
			// above the number of commas gives -1.
			Assert.Equal(3, JxB.IndexOfNthChar("a,b,c", ',', 2));
			Assert.Equal(-1, JxB.IndexOfNthChar("a,b,c", ',', 0));
			Assert.Equal(-1, JxB.IndexOfNthChar("a,b,c", ',', 3));
		}

		[Fact]
		public void yearAndDot()
		{
			Assert.Equal("1975", JxB.GetYear("born 1975-03-02"));
			Assert.Equal(string.Empty, JxB.GetYear("no year"));
			Assert.Equal("End.", JxB.dotIt("End"));
			// dotIt adds a full stop only when the text does not already end in one.
			Assert.Equal("End.", JxB.dotIt("End."));
		}

		[Fact]
		public void loadImage()
		{
			string file = Path.GetTempFileName();
			using (Bitmap bmp = new Bitmap(3, 2))
				bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);

			PictureBox pb = new PictureBox();
			JxB.setImg(pb, file);
			Assert.Equal(new Size(3, 2), pb.Image.Size);
			Assert.Equal(new Size(3, 2), JxB.setImg(file).Size);

			// Once the file is gone, both overloads give a null image instead of throwing.
			File.Delete(file);
			JxB.setImg(pb, file);
			Assert.Null(pb.Image);
			Assert.Null(JxB.setImg(file));
		}

		[Fact]
		public void computerAndUser()
		{
			Assert.Equal(Environment.MachineName, JxB.getSrvName());
			// Only the end is checked, so a prefix before the user name is allowed.
			Assert.EndsWith(Environment.UserName, JxB.getUserName());
		}

		[Fact]
		public void centreOnScreen()
		{
			Rectangle r = Screen.PrimaryScreen.WorkingArea;
			Point p = JxB.getCentr(new Size(200, 100));
			// The expected point uses only the working area's size, not its origin: on a 1920 by
			// 1040 area it is (860, 470).
			Assert.Equal(new Point((r.Width - 200) / 2, (r.Height - 100) / 2), p);
		}

		[Fact]
		public void readDataRow()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("id", typeof(int));
			dt.Columns.Add("name", typeof(string));
			dt.Rows.Add(7, " Anna ");
			dt.Rows.Add(8, "Bo");
			DataRow dr = dt.Rows[1];
			Assert.Equal(7, JxB.GetIntItem("id", dt.Rows[0]));
			// GetStrItem trims " Anna " to "Anna", and GetIntItem gives 0 for a column the table
			// lacks.
			Assert.Equal("Anna", JxB.GetStrItem("name", dt.Rows[0]));
			Assert.Equal("Bo", JxB.GetStrItem(1, dr));
			Assert.Equal(0, JxB.GetIntItem("missing", dr));
		}

		[Fact]
		public void twoWayDictionary()
		{
			JxB.OneOne<string, int> oo = new JxB.OneOne<string, int>();
			oo.Add("a", 1);
			oo.Add("b", 2);
			Assert.Equal(2, oo.GetV("b"));
			Assert.Equal("a", oo.GetK(1));
			Assert.True(oo.ContK("a") && oo.ContV(2) && !oo.ContV(3));
			Assert.Equal(2, oo.Count);
			// Failures come as plain Exception, with the method name as the start of the message;
			// adding a key that is already present throws as well.
			Assert.StartsWith("OneOne.GetV:", Assert.Throws<Exception>(() => oo.GetV("c")).Message);
			Assert.StartsWith("OneOne.Add:", Assert.Throws<Exception>(() => oo.Add("a", 3)).Message);
		}

		[Fact]
		public void queueAndWalk()
		{
			JxB.MyQueue<int> q = new JxB.MyQueue<int>();
			q.Enqueue(10);
			q.Enqueue(20);
			q.Enqueue(30);
			// getFirst and getNext walk the queue without removing items, and a step past the end
			// gives default(int), 0.
			Assert.Equal(10, q.getFirst());
			Assert.Equal(20, q.getNext());
			Assert.Equal(30, q.getNext());
			Assert.Equal(0, q.getNext());
			Assert.True(q.Remove(20));
			Assert.Equal(10, q.Dequeue());
			Assert.Equal(30, q.Peek());
			Assert.Equal(1, q.Count);
		}

		[Fact]
		public void navigateToolstrip()
		{
			ToolStripButton f = new ToolStripButton(), p = new ToolStripButton(),
				n = new ToolStripButton(), l = new ToolStripButton();
			ToolStrip ts = new ToolStrip();
			ts.Items.AddRange(new ToolStripItem[] { f, p, n, l });
			JxB.Navigator<string> nav = new JxB.Navigator<string>(f, p, n, l);

			// With no keys, every button is disabled and the position is -1; at position 0 of 3
			// only the last two are enabled, at position 2 only the first two, and CurrentKey maps
			// the position back to its key.
			nav.updateMove();
			Assert.False(f.Enabled || p.Enabled || n.Enabled || l.Enabled);
			Assert.Equal(-1, nav.CurrentPos);

			nav.key_pos.Add("x", 0);
			nav.key_pos.Add("y", 1);
			nav.key_pos.Add("z", 2);
			nav.CurrentPos = 0;
			nav.updateMove();
			Assert.True(!f.Enabled && !p.Enabled && n.Enabled && l.Enabled);
			nav.CurrentPos = 2;
			nav.updateMove();
			Assert.True(f.Enabled && p.Enabled && !n.Enabled && !l.Enabled);
			Assert.Equal("z", nav.CurrentKey);
		}

		[Fact]
		public void htmlLineBreaks()
		{
			StringBuilder sb = new StringBuilder("text<br />");
			// With one break already at the end of the builder, asking for 3 returns two more, and
			// asking for 0 returns the empty string.
			Assert.Equal("<br /><br />", sb.newLine(3));
			Assert.Equal(string.Empty, sb.newLine(0));
		}
	}
}
