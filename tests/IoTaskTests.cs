/*
 * Runs I/O job tasks end to end: each test builds a job from XML task elements, runs it through
 * TestJobs and checks what it leaves behind, such as files, echoed lines, HTTP requests, mails or
 * queue messages. Files fills a temp folder from name and text pairs, and Text reads a file back.
 * Names lists a folder in ordinal order, so comparisons don't depend on the file system. The
 * network tests reserve a loopback port with FreePort and start a server on it before the job
 * runs. The X12 and EDIFACT constants give the split and filter tasks known segment boundaries to
 * cut on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using bradato.xproc;
using Xunit;

namespace bradato.Tests
{
	public class IoTaskTests
	{
		/// <summary>
		/// Two X12 interchanges with their own control numbers. Isa1 holds two ST/SE transactions
		/// in one GS group and Isa2 holds one. Splitting Isa1+Isa2 by interchange gives two pieces,
		/// and splitting Isa1 by transaction also gives two.
		/// </summary>
		const string Isa1 = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*U*00401*000000001*0*P*>~\r\n"
			+ "GS*PO*S*R*20240101*1200*1*X*004010~ST*850*0001~BEG*00*SA*1~SE*3*0001~ST*850*0002~BEG*00*SA*2~SE*3*0002~GE*2*1~IEA*1*000000001~";
		const string Isa2 = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*U*00401*000000002*0*P*>~\r\n"
			+ "GS*PO*S*R*20240101*1200*2*X*004010~ST*850*0003~BEG*00*SA*3~SE*3*0003~GE*1*2~IEA*1*000000002~";
		/// <summary>
		/// One EDIFACT interchange, with a UNA line and two UNH/UNT messages. As edifact_message it
		/// stays one UNB..UNZ piece. As edifact_transaction it becomes two pieces.
		/// </summary>
		const string Edifact = "UNA:+.? 'UNB+UNOC:3+S+R+240101:1200+1'UNH+1+ORDERS:D:96A:UN'BGM+220+1'UNT+3+1'\r\n"
			+ "UNH+2+ORDERS:D:96A:UN'BGM+220+2'UNT+3+2'UNZ+2+1'";
		// Free text holding "ISA" (in VISA) with more than 105 chars after it.
		const string EdifactVisa = "UNA:+.? 'UNB+UNOC:3+S+R+240101:1200+1'UNH+1+ORDERS:D:96A:UN'BGM+220+1'FTX+AAI+++PAID BY VISA'UNT+4+1'\r\n"
			+ "UNH+2+ORDERS:D:96A:UN'BGM+220+2'FTX+AAI+++SECOND ORDER, SAME TERMS AS THE FIRST'UNT+4+2'UNZ+2+1'";

		/// <summary>
		/// Arguments come in name and text pairs, read two at a time. The folder is returned so the
		/// test can point a task at it.
		/// </summary>
		static string Files(params string[] nameAndText)
		{
			string dir = TestJobs.NewTempDir();
			for (int i = 0; i < nameAndText.Length; i += 2)
				File.WriteAllText(Path.Combine(dir, nameAndText[i]), nameAndText[i + 1]);
			return dir;
		}

		static string[] Names(string dir, string pattern = "*")
		{
			// The ordinal sort fixes the order whatever the file system returns, so part0.x12
			// comes before part1.x12. Pattern takes Directory.GetFiles wildcards, where '?'
			// matches exactly one character.
			return Directory.GetFiles(dir, pattern).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		static string Text(string dir, string name)
		{
			return File.ReadAllText(Path.Combine(dir, name));
		}

		/// <summary>
		/// verbose='false' keeps the job's own progress lines out of Lines. The assertions can then
		/// compare just the echo messages.
		/// </summary>
		static TestJobs Run(string tasks)
		{
			TestJobs echo = new TestJobs();
			echo.Run("<job verbose='false'>" + tasks + "</job>");
			return echo;
		}

		/// <summary>
		/// Binding port 0 lets the OS pick an unused loopback port, which is released right away.
		/// The port is only known to be free at the moment it is read, so the caller binds it again
		/// at once.
		/// </summary>
		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void ReadFilesSplitQueueWriteFilesMakesOneFilePerInterchange()
		{
			// readonlymode='false' lets readfiles delete its inputs, as the empty inDir check
			// below shows. %count% numbers the written buffers from 0 in queue order, which gives
			// part0 and part1.
			string inDir = Files("in.x12", Isa1 + "\r\n" + Isa2 + "\r\n"), outDir = TestJobs.NewTempDir();
			Run("<readfiles dir='" + inDir + "' pattern='*.x12' readonlymode='false' complete='true'/>"
				+ "<splitq pattern='x'/><writefiles dir='" + outDir + "' pattern='part%count%.x12'/>");
			Assert.Empty(Names(inDir));
			Assert.Equal(new[] { "part0.x12", "part1.x12" }, Names(outDir));
			// Each part equals its constant exactly. The CRLF inside each ISA line is kept, but
			// the CRLF placed between the interchanges ends up in neither part.
			Assert.Equal(Isa1, Text(outDir, "part0.x12"));
			Assert.Equal(Isa2, Text(outDir, "part1.x12"));

			// A file that can't be read fails the task before any file is deleted.
			string lockedDir = Files("a.txt", "A", "b.txt", "B");
			// FileShare.None holds b.txt open exclusively, so reading it throws. a.txt sorts first
			// and is read first, yet it still exists afterwards, so deletion only happens once
			// every file has been read.
			using (File.Open(Path.Combine(lockedDir, "b.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
				Assert.Throws<IOException>(() => Run("<readfiles dir='" + lockedDir + "' pattern='*.txt' sortorder='Ascending' readonlymode='false'/>"));
			Assert.Equal(new[] { "a.txt", "b.txt" }, Names(lockedDir));
		}

		/// <summary>
		/// Each row gives the boundary kind, the input, the text the first piece starts with, the
		/// text the last piece ends with, and the piece count. For example, Isa1+Isa2 by
		/// interchange gives 2 pieces, starting "ISA*" and ending with Isa2's IEA.
		/// </summary>
		[Theory]
		[InlineData("x12_interchange", Isa1 + Isa2, "ISA*", "IEA*1*000000002~", 2)]
		[InlineData("x12_transaction", Isa1, "ST*850*0001~", "SE*3*0002~", 2)]
		[InlineData("edifact_message", Edifact, "UNB+", "UNZ+2+1'", 1)]
		[InlineData("edifact_transaction", Edifact, "UNH+1", "UNT+3+2'", 2)]
		[InlineData("edifact_transaction", EdifactVisa, "UNH+1", "UNT+4+2'", 2)]
		public void SplitQueueCutsOnEachBoundary(string boundary, string input, string first, string last, int count)
		{
			string inDir = Files("in.edi", input), outDir = TestJobs.NewTempDir();
			Run("<readfiles dir='" + inDir + "' pattern='*'/><splitq boundary='" + boundary + "' pattern='%source%'/>"
				+ "<writefiles dir='" + outDir + "' pattern='%count%.edi'/>");
			// Names sorts ordinally. With fewer than ten pieces, names[0] is therefore piece 0 and
			// names[count - 1] is the last piece.
			string[] names = Names(outDir);
			Assert.Equal(count, names.Length);
			Assert.StartsWith(first, Text(outDir, names[0]));
			Assert.EndsWith(last, Text(outDir, names[count - 1]));
		}

		[Fact]
		public void ReadFilesSortsKeepsFilesAndRunsNestedTasksWriteFilesExpandsMacrosAndAppendsLogFileNamesLogsEachBuffer()
		{
			// The files are created b then a. The ascending sortorder, not the order of creation,
			// puts a.txt first in the queue.
			string inDir = Files("b.txt", "B", "a.txt", "A"), outDir = TestJobs.NewTempDir();
			string log = Path.Combine(outDir, "names.log");
			// The trailing '/' on dir checks that the log still records the path as
			// Path.Combine(inDir, "a.txt"), with no doubled separator.
			TestJobs echo = Run("<readfiles dir='" + inDir + "/' pattern='*.txt' sortorder='Ascending'><echo message='read'/></readfiles>"
				+ "<writefiles dir='" + outDir + "' pattern='all.txt' append='true'/>"
				+ "<writefiles dir='" + outDir + "' pattern='%SOURCE%-%count%-%date%-%time%.out'/>"
				+ "<logfilenames file='" + log + "' message='Processed'/>");
			// The nested echo runs once for the whole read, not once for each of the two files.
			Assert.Equal(new[] { "read" }, echo.Lines);
			// Without readonlymode='false' the input files stay in place.
			Assert.Equal(new[] { "a.txt", "b.txt" }, Names(inDir));
			// append='true' with a fixed name writes every buffer into one file, in queue order,
			// so the result is "AB".
			Assert.Equal("AB", Text(outDir, "all.txt"));
			// %date% expands to yy-MM-dd, and %time% to three two-digit parts matched by '?'
			// wildcards. %SOURCE% in capitals expands like %source%, and %count% gives 0 and 1.
			string date = DateTime.Now.ToString("yy-MM-dd");
			Assert.Single(Names(outDir, "a.txt-0-" + date + "-??-??-??.out"));
			Assert.Single(Names(outDir, "b.txt-1-" + date + "-??-??-??.out"));
			string[] lines = File.ReadAllLines(log);
			Assert.Equal(2, lines.Length);
			// Each log line ends with ", <message> <full source path>". Whatever comes before the
			// comma is not checked.
			Assert.EndsWith(", Processed " + Path.Combine(inDir, "a.txt"), lines[0]);

			// The folder is empty, so readfiles queues nothing and skips its nested echo.
			// writefiles with an empty queue then creates no file and skips its echo as well.
			echo = Run("<readfiles dir='" + TestJobs.NewTempDir() + "' pattern='*'><echo message='read'/></readfiles>"
				+ "<writefiles dir='" + outDir + "' pattern='none.txt'><echo message='written'/></writefiles>");
			Assert.Empty(echo.Lines);
			Assert.False(File.Exists(Path.Combine(outDir, "none.txt")));

			// Unicode and European_8bit write and read the text in that encoding.
			string textDir = Files("t.txt", "Gr\u00fc\u00dfe");
			// clearq empties the queue between the two reads. That way l1.txt is written only from
			// the text read back out of u16.txt.
			Run("<readfiles dir='" + textDir + "' pattern='t.txt'/><writefiles dir='" + textDir + "' pattern='u16.txt' encoding='Unicode'/><clearq/>"
				+ "<readfiles dir='" + textDir + "' pattern='u16.txt' encoding='Unicode'/><writefiles dir='" + textDir + "' pattern='l1.txt' encoding='European_8bit'/>");
			// Unicode output is UTF-16 little-endian, with its byte order mark written before the
			// text.
			Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("Gr\u00fc\u00dfe")), File.ReadAllBytes(Path.Combine(textDir, "u16.txt")));
			// European_8bit writes one byte per character and no preamble, which gives five bytes
			// for the five characters.
			Assert.Equal(new byte[] { 0x47, 0x72, 0xfc, 0xdf, 0x65 }, File.ReadAllBytes(Path.Combine(textDir, "l1.txt")));
		}

		[Fact]
		public void MoveFilesCopiesOrMovesAndOverwritesOnlyWhenAsked()
		{
			string src = Files("a.txt", "new", "b.txt", "b", "c.dat", "c"), dst = Files("a.txt", "old");
			// With overwrite='false' and an a.txt already in dst, the task throws IOException and
			// the existing file keeps its text.
			Assert.Throws<IOException>(() => Run("<movefiles sourcedir='" + src + "' destinationdir='" + dst + "' pattern='*.txt' overwrite='false'/>"));
			Assert.Equal("old", Text(dst, "a.txt"));
			// By default the files are copied and existing ones overwritten. a.txt is replaced,
			// and the source still holds all three files.
			Run("<movefiles sourcedir='" + src + "' destinationdir='" + dst + "' pattern='*.txt'/>");
			Assert.Equal("new", Text(dst, "a.txt"));
			Assert.Equal(3, Names(src).Length);
			// copy='false' moves the matching files out of src, leaving only c.dat, which the
			// pattern doesn't match. The trailing '/' on destinationdir is accepted.
			Run("<movefiles sourcedir='" + src + "' destinationdir='" + dst + "/' pattern='*.txt' copy='false'/>");
			Assert.Equal(new[] { "c.dat" }, Names(src));
			Assert.Equal(new[] { "a.txt", "b.txt" }, Names(dst));
		}

		[Fact]
		public void MoveFilesOneByOneRunsNestedTasksPerFileUpToMaxFileCountAndDeleteFilesAndIfFilesExistFollow()
		{
			string src = Files("a.txt", "a", "b.txt", "b", "c.txt", "c"), dst = TestJobs.NewTempDir();
			// maxfilecount='2' stops after two of the three files. The nested iffilesexist runs
			// after each move and sees the moved file, so "moved" is echoed twice.
			TestJobs echo = Run("<movefilesonebyone sourcedir='" + src + "' destinationdir='" + dst + "' pattern='*.txt' copy='false' maxfilecount='2'>"
				+ "<iffilesexist dir='" + dst + "' include='*.txt'><echo message='moved'/></iffilesexist></movefilesonebyone>");
			Assert.Equal(new[] { "moved", "moved" }, echo.Lines);
			Assert.Equal(2, Names(dst).Length);
			Assert.Single(Names(src));

			// A name that matches both include and exclude counts as absent, so "excluded" is
			// never echoed.
			echo = Run("<iffilesexist dir='" + dst + "' include='*.txt' exclude='*.txt'><echo message='excluded'/></iffilesexist>"
				+ "<iffilesexist dir='" + src + "' include='*.txt'><echo message='left'/></iffilesexist>"
				+ "<deletefiles dir='" + src + "' pattern='*.txt'/>"
				+ "<iffilesexist dir='" + src + "' include='*.txt'><echo message='not deleted'/></iffilesexist>");
			// Only "left" is echoed, because the last check runs after deletefiles has removed the
			// one remaining file.
			Assert.Equal(new[] { "left" }, echo.Lines);
			Assert.Empty(Names(src));
		}

		[Fact]
		public void FileWatchRunsNestedTasksAfterAChangeInDir()
		{
			// Mono's inotify watcher raises events but never ends WaitForChanged; its managed one does
			// (README, I/O tasks).
			Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "1");
			string dir = TestJobs.NewTempDir();
			TestJobs echo = new TestJobs();
			Exception error = null;
			// filewatch blocks until a change happens, so the job runs on its own thread. Any
			// exception is carried back in error and checked after the join.
			Thread job = new Thread(() =>
			{
				try { echo.Run("<job verbose='false'><filewatch dir='" + dir + "' pattern='*.trg'><echo message='changed'/></filewatch></job>"); }
				catch (Exception ex) { error = ex; }
			});
			job.Start();
			// go.trg is rewritten every 200 ms until the job ends, for at most 100 tries, about 20
			// s. Repeating the write also covers writes made before the watcher started.
			for (int i = 0; i < 100 && job.IsAlive; i++)
			{
				Thread.Sleep(200);
				File.WriteAllText(Path.Combine(dir, "go.trg"), i.ToString());
			}
			// Join gives up after 5 s and fails the test if the job never returned.
			Assert.True(job.Join(5000));
			Assert.Null(error);
			// A single "changed" line shows the nested tasks ran once before filewatch let the job
			// end.
			Assert.Equal(new[] { "changed" }, echo.Lines);
		}

		[Fact]
		public void FilterAndKeepQueueDropBuffersByRulesAndTheQueueTestsFollow()
		{
			// a.txt looks like an X12 envelope, b.txt like an EDIFACT one, and c.txt like neither,
			// so the start and end rules can tell them apart.
			string inDir = Files("a.txt", "ISA one IEA", "b.txt", "UNB two UNZ", "c.txt", "plain one"), out1 = TestJobs.NewTempDir(), out2 = TestJobs.NewTempDir();
			// A bare filterq drops nothing, and filterq endswith='UNZ' drops b.txt. keepq then
			// keeps only buffers whose window from ISA to IEA contains "one". That is a.txt,
			// because c.txt holds "one" but has no such window.
			TestJobs echo = Run("<readfiles dir='" + inDir + "' pattern='*.txt' sortorder='Ascending'/>"
				+ "<filterq/><filterq endswith='UNZ'/><writefiles dir='" + out1 + "' pattern='%source%'/>"
				+ "<keepq contains='one' from='ISA' to='IEA'/><writefiles dir='" + out2 + "' pattern='%source%'/>"
				+ "<ifqnotempty><echo message='notempty'/></ifqnotempty><ifqempty><echo message='empty'/></ifqempty>"
				+ "<keepq/><ifqnotempty><echo message='notempty2'/></ifqnotempty><ifqempty><echo message='empty2'/></ifqempty>"
				+ "<clearq/><ifqempty><echo message='empty3'/></ifqempty><qproperties qname='other'/>");
			Assert.Equal(new[] { "a.txt", "c.txt" }, Names(out1));
			Assert.Equal(new[] { "a.txt" }, Names(out2));
			// After keepq, a.txt remains, so "notempty" is echoed. A bare keepq keeps nothing,
			// which empties the queue and gives "empty2".
			Assert.Equal(new[] { "notempty", "empty2" }, echo.Lines);

			string out3 = TestJobs.NewTempDir();
			// As the result shows, a buffer that matches any one rule is dropped by filterq or
			// kept by keepq. b.txt starts with UNB and c.txt contains "plain", so both go. a.txt
			// starts with ISA and is kept, even though it doesn't end with "one".
			Run("<readfiles dir='" + inDir + "' pattern='*.txt'/><filterq startswith='UNB' contains='plain' to='one'/>"
				+ "<keepq startswith='ISA' endswith='one'/><writefiles dir='" + out3 + "' pattern='%source%'/>");
			Assert.Equal(new[] { "a.txt" }, Names(out3));

			// The window runs from after from to the next to.
			string bigDir = Files("d.txt", "BIG*20250301*INV1~", "e.txt", "BIG*20250302*INV2~"), out4 = TestJobs.NewTempDir(), out5 = TestJobs.NewTempDir();
			// With from='BIG*' and to='*', the window is the field right after "BIG*". Only
			// d.txt's field matches the value, so keepq keeps d.txt and filterq with the same
			// rules leaves only e.txt.
			Run("<readfiles dir='" + bigDir + "' pattern='*.txt'/><keepq contains='20250301' from='BIG*' to='*'/><writefiles dir='" + out4 + "' pattern='%source%'/>"
				+ "<clearq/><readfiles dir='" + bigDir + "' pattern='*.txt'/><filterq contains='20250301' from='BIG*' to='*'/><writefiles dir='" + out5 + "' pattern='%source%'/>");
			Assert.Equal(new[] { "d.txt" }, Names(out4));
			Assert.Equal(new[] { "e.txt" }, Names(out5));
		}

		[Fact]
		public void ReadHttpQueuesBinaryAndTextResponsesAndWriteHttpSendsEachBuffer()
		{
			string prefix = "http://127.0.0.1:" + FreePort() + "/";
			// All 256 byte values are used, so any text decoding of the binary response would
			// change the bytes written to 0-bin.dat.
			byte[] binary = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
			List<string> received = new List<string>();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			// The server answers every request until listener.Close makes GetContext throw, and
			// the empty catch then ends the loop. /bin.dat gets the bytes, and every other path
			// gets the two-line text.
			Thread server = new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = listener.GetContext();
						HttpListenerRequest request = context.Request;
						byte[] body = request.Url.LocalPath == "/bin.dat" ? binary : Encoding.UTF8.GetBytes("line1\r\nline2\r\n");
						// Only requests with a body, the PUTs, are recorded. The lock guards the
						// list shared with the test thread.
						if (request.HasEntityBody)
							lock (received)
								received.Add(request.HttpMethod + " " + request.ContentType + " " + new StreamReader(request.InputStream).ReadToEnd());
						context.Response.ContentLength64 = body.Length;
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				}
				catch (Exception) { }
			});
			// As a background thread, the server cannot keep the test process alive.
			server.IsBackground = true;
			server.Start();
			try
			{
				string outDir = TestJobs.NewTempDir();
				// The first readhttp echoes "got" once. writefiles names the three buffers
				// 0-bin.dat, 1-text.txt and 2-text.txt. After clearq, those files are read back in
				// ascending order and each is sent in its own PUT.
				TestJobs echo = Run("<readhttp server='" + prefix + "bin.dat'><echo message='got'/></readhttp>"
					+ "<readhttp server='" + prefix + "text.txt' binary='false'/><readhttp server='" + prefix + "text.txt' binary='false'/>"
					+ "<writefiles dir='" + outDir + "' pattern='%count%-%source%'/><clearq/>"
					+ "<readfiles dir='" + outDir + "' pattern='*' sortorder='Ascending'/>"
					+ "<writehttp server='" + prefix + "in' method='PUT' contenttype='text/plain'/>");
				Assert.Equal(new[] { "got" }, echo.Lines);
				Assert.Equal(binary, File.ReadAllBytes(Path.Combine(outDir, "0-bin.dat")));
				Assert.Equal("line1\r\nline2\r\n", Text(outDir, "1-text.txt"));
				// Three files give three PUTs. The first one carries the binary bytes, so only the
				// last two are compared as text.
				Assert.Equal(3, received.Count);
				Assert.Equal(new[] { "PUT text/plain line1\r\nline2\r\n", "PUT text/plain line1\r\nline2\r\n" }, received.Skip(1));
			}
			finally
			{
				// Closing the listener also ends the server thread's loop.
				listener.Close();
			}
		}

		[Fact]
		public void SmtpTasksMailNoticesQueueBuffersAndCaughtErrors()
		{
			int port = FreePort();
			string maildir = Path.Combine(TestJobs.NewTempDir(), "mail");
			// A local SMTP server from Python's aiosmtpd stores each mail it receives as a file in
			// a maildir under maildir.
			Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				"-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + maildir) { UseShellExecute = false });
			try
			{
				// Polls for up to about 10 s until the server accepts a TCP connection, so the job
				// doesn't start before the server is listening.
				for (int i = 0; i < 100; i++)
				{
					try { new TcpClient("127.0.0.1", port).Close(); break; }
					catch (SocketException) { Thread.Sleep(100); }
				}
				string inDir = Files("a.txt", "first file", "b.txt", "second file");
				string mail = " server='127.0.0.1' port='" + port + "' from='job@example.org' to='ops@example.org'";
				// Without body, each task sends an empty body.
				TestJobs echo = Run("<notifysmtp" + mail + " subject='Notice'/>"
					+ "<readfiles dir='" + inDir + "' pattern='*.txt' sortorder='Ascending'/>"
					+ "<writesmtp" + mail + " subject='Files %source%' pattern='att-%source%'><echo message='sent'/></writesmtp>"
					+ "<writesmtp" + mail + " subject='Body' pattern='x' useattachments='false' body='Data: '/>"
					+ "<onerrorsmtp" + mail + " subject='Failed' body='see below' senderror='true'><fail message='disk full'/></onerrorsmtp>"
					+ "<onerrorsmtp" + mail + " subject='Alarm'><fail message='no body'/></onerrorsmtp>"
					+ "<echo message='after'/>"
					// The second message has lost its only buffer: no mail for it.
					+ "<clearq/><readfiles dir='" + inDir + "' pattern='a.txt'/><readfiles dir='" + inDir + "' pattern='b.txt'/><filterq contains='second'/>"
					+ "<writesmtp" + mail + " subject='Only %source%' pattern='x'/>");
				// Each onerrorsmtp catches the failure of its nested fail task, echoes the caught
				// error and lets the job go on to "after". writesmtp echoes "sent" once for both
				// buffers.
				Assert.Equal(new[] { "sent", "ERROR caught: disk full. Processing continues.", "ERROR caught: no body. Processing continues.", "after" }, echo.Lines);

				string newDir = Path.Combine(maildir, "new");
				string[] mails = new string[0];
				// Waits up to about 10 s for six mails: Notice, Files, Body, Failed, Alarm and
				// Only a.txt. The extra sleep afterwards gives any unexpected seventh mail time to
				// arrive before the count is checked.
				for (int i = 0; i < 100 && mails.Length < 6; i++)
				{
					Thread.Sleep(100);
					if (Directory.Exists(newDir))
						mails = Directory.GetFiles(newDir).Select(File.ReadAllText).ToArray();
				}
				Thread.Sleep(500);
				Assert.Equal(6, Directory.GetFiles(newDir).Length);
				// Finds the one mail whose subject line is exactly this text, with either LF or
				// CRLF after it. Single throws if none or several match.
				Func<string, string> bySubject = s => mails.Single(m => m.Contains("Subject: " + s + "\n") || m.Contains("Subject: " + s + "\r\n"));
				Assert.DoesNotContain("see below", bySubject("Notice") + bySubject("Alarm"));
				// The subject's %source% takes the name of the last buffer, b.txt. Both
				// attachments still arrive in this one mail, each named by the pattern from its
				// own buffer.
				string files = bySubject("Files b.txt");
				Assert.Contains("att-a.txt", files);
				Assert.Contains("att-b.txt", files);
				// Attachments are base64 encoded, so the content is searched for in that form.
				Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("second file")), files);
				// useattachments='false' puts the body text into the mail body, followed by every
				// buffer's text in queue order.
				Assert.Contains("Data: first filesecond file", bySubject("Body"));
				// Only a.txt's buffer is left after filterq, so the subject names a.txt and the
				// attachment holds its text.
				Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("first file")), bySubject("Only a.txt"));
				string failed = bySubject("Failed");
				Assert.Contains("see below", failed);
				// senderror='true' adds the caught error text to the mail, next to its own body.
				Assert.Contains("ERROR: disk full", failed);
			}
			finally
			{
				// Killing the server and waiting for it to exit releases the port and the maildir.
				smtp.Kill();
				smtp.WaitForExit();
			}
		}

		[Fact]
		public void WriteMsmqThenReadMsmqRoundTripsAndReadMsmqEndsWhenTheQueueIsEmpty()
		{
			// The .\private$\ form names a private queue on the local machine. The GUID in the
			// name keeps each run's queue apart.
			string msmq = ".\\private$\\q" + Guid.NewGuid().ToString("N");
			string inDir = Files("a.txt", "first", "b.txt", "second"), outDir = TestJobs.NewTempDir();
			// readmsmq with seconds='1' stops once no message arrives within a second. The second
			// readmsmq finds the queue empty and skips its nested task, so "again" is never
			// echoed.
			TestJobs echo = Run("<readfiles dir='" + inDir + "' pattern='*.txt' sortorder='Ascending'/>"
				+ "<writemsmq msmqname='" + msmq + "'><echo message='sent'/></writemsmq><clearq/>"
				+ "<readmsmq msmqname='" + msmq + "' seconds='1'><echo message='received'/></readmsmq>"
				+ "<writefiles dir='" + outDir + "' pattern='%count%.txt'/><clearq/>"
				+ "<readmsmq msmqname='" + msmq + "' seconds='1'><echo message='again'/></readmsmq>");
			Assert.Equal(new[] { "sent", "received" }, echo.Lines);
			// Messages come back in the order they were sent, so %count% 0 holds "first".
			Assert.Equal("first", Text(outDir, "0.txt"));
			Assert.Equal("second", Text(outDir, "1.txt"));
		}
	}
}
