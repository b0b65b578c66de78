/*
 * Runs the job tasks ifftpexist, readftp and writeftp against a real FTP server started for each
 * test as a separate Python process. Each test then checks the echoed lines and the server's
 * folder straight on disk. FtpServer starts the process, reads the port it prints, builds login
 * attributes for each mode and reads and writes files in the served folder; Dispose kills the
 * process. Run wraps tasks in a job with verbose off, so only the tasks' own echoes appear.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using Xunit;

namespace bradato.Tests
{
	public class FtpTests
	{
		/// <summary>
		/// tests/data/ftp/server.py (pyftpdlib) on a free port of 127.0.0.1, serving its own temp
		/// folder to user bradato, password secret; stopped on Dispose.
		/// </summary>
		sealed class FtpServer : IDisposable
		{
			public readonly string Home, Certificate;
			public readonly int Port;
			readonly Process _process;

			/// <summary>
			/// The mode is passed to the server script, which serves Home with only the folders
			/// listed in dirs created beforehand.
			/// </summary>
			public FtpServer(string mode, params string[] dirs)
			{
				string root = TestJobs.NewTempDir();
				Home = Path.Combine(root, "home");
				Certificate = Path.Combine(root, "server.cer");
				Directory.CreateDirectory(Home);
				foreach (string dir in dirs)
					Directory.CreateDirectory(Path.Combine(Home, dir));
				ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", string.Format("\"{0}\" \"{1}\" bradato secret {2}",
					Path.Combine(TestJobs.Dir, "data", "ftp", "server.py"), Home, mode));
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				_process = Process.Start(info);
				// This blocks until the server prints its first line, which must be the port it
				// chose.
				Port = int.Parse(_process.StandardOutput.ReadLine());
			}

			public string Login(string mode)
			{
				// The string starts with a space so it can follow a task name directly. The
				// certificate file is given only in tls mode, so the client can accept the
				// server's own certificate.
				return " server='127.0.0.1' port='" + Port + "' username='bradato' password='secret'"
					+ (mode == "passive" ? " passive='true'" : "")
					+ (mode == "tls" ? " ssl='true' certificatefile='" + Certificate + "'" : "");
			}

			public void Put(string name, string text)
			{
				File.WriteAllText(Path.Combine(Home, name), text);
			}

			public string[] Names(string dir)
			{
				// Names are sorted by ordinal, so uppercase "b.EDI" sorts in a fixed place.
				return Directory.GetFileSystemEntries(Path.Combine(Home, dir)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			}

			public string Text(string name)
			{
				return File.ReadAllText(Path.Combine(Home, name));
			}

			public void Dispose()
			{
				_process.Kill();
				// Waiting after Kill makes sure the server has ended before the test moves on.
				_process.WaitForExit();
			}
		}

		static TestJobs Run(string tasks)
		{
			TestJobs echo = new TestJobs();
			echo.Run("<job verbose='false'>" + tasks + "</job>");
			return echo;
		}

		// active: the server refuses PASV, passive: it refuses PORT, tls: it refuses anything but FTPS.
		[Theory]
		[InlineData("active")]
		[InlineData("passive")]
		[InlineData("tls")]
		public void ReadFtpWriteFtpIfFtpExistMoveFilesThroughTheServer(string mode)
		{
			using (FtpServer ftp = new FtpServer(mode, "in", "out"))
			{
				ftp.Put("in/a.edi", "ISA*1~\r\nGS*1~\n");
				ftp.Put("in/b.EDI", "ISA*2~");
				ftp.Put("in/c.txt", "text");
				string login = ftp.Login(mode);
				TestJobs echo = Run("<ifftpexist" + login + " dir='in' pattern='*.txt'><echo message='txt there'/></ifftpexist>"
					+ "<ifftpexist" + login + " dir='in' pattern='*.xml'><echo message='xml there'/></ifftpexist>"
					+ "<readftp" + login + " dir='in' pattern='c.tx?' qname='kept'><echo message='kept'/></readftp>"
					+ "<readftp" + login + " dir='/in/' pattern='*.edi' readonlymode='false'><echo message='read'/></readftp>"
					+ "<writeftp" + login + " dir='out' pattern='%source%.copy'><echo message='written'/></writeftp>"
					+ "<readftp" + login + " dir='in' pattern='*.edi' qname='empty'><echo message='nothing'/></readftp>");
				// Trace: *.txt exists and echoes, *.xml does not. c.tx? reads c.txt into queue
				// "kept" and leaves it in place. *.edi matches a.edi and b.EDI regardless of case
				// and deletes them, because readonlymode is false. writeftp writes only the
				// default queue's files. The last read finds nothing, so its nested echo never
				// runs.
				Assert.Equal(new[] { "txt there", "kept", "read", "written" }, echo.Lines);
				Assert.Equal(new[] { "c.txt" }, ftp.Names("in"));
				Assert.Equal(new[] { "a.edi.copy", "b.EDI.copy" }, ftp.Names("out"));
				// The copy matches the original byte for byte, mixed line endings included.
				Assert.Equal("ISA*1~\r\nGS*1~\n", ftp.Text("out/a.edi.copy"));
				Assert.Equal("ISA*2~", ftp.Text("out/b.EDI.copy"));
			}
		}

		[Fact]
		public void ReadFtpWithoutStandardFtpTakesFileNamesFromTheLongListingAndSkipsDirectories()
		{
			// The folder "sub.edi" also matches *.edi.
			using (FtpServer ftp = new FtpServer("active", "sub.edi", "out"))
			{
				ftp.Put("a b.edi", "first");
				ftp.Put("c.edi", "second");
				string login = ftp.Login("active");
				// With standardftp false, names come from the long listing, so the name with a
				// space is read whole and the folder is left out.
				Run("<readftp" + login + " pattern='*.edi' standardftp='false'/><writeftp" + login + " dir='out' pattern='%source%'/>");
				Assert.Equal(new[] { "a b.edi", "c.edi" }, ftp.Names("out"));
				Assert.Equal("first", ftp.Text("out/a b.edi"));
				// NLST lists the folder too: its download fails, after the files, and none of them is deleted.
				Assert.Throws<WebException>(() => Run("<readftp" + login + " pattern='*.edi' readonlymode='false'/>"));
				// The failed run deleted nothing, even though the files were read before the
				// folder.
				Assert.Equal(new[] { "a b.edi", "c.edi", "out", "sub.edi" }, ftp.Names(""));
			}
		}

		[Fact]
		public void FtpTasksFailWithTheServersAnswer()
		{
			using (FtpServer ftp = new FtpServer("tls"))
			{
				ftp.Put("a.txt", "x");
				string login = ftp.Login("tls");
				WebException wrongPassword = Assert.Throws<WebException>(() => Run("<ifftpexist" + login.Replace("'secret'", "'wrong'")
					+ " pattern='*'><echo message='exists'/></ifftpexist>"));
				// The exception message carries the server's reply.
				Assert.Contains("530 Authentication failed", wrongPassword.Message);
				// Without the certificate file the self-signed server certificate is refused.
				Assert.Throws<AuthenticationException>(() => Run("<readftp" + login.Replace(ftp.Certificate, "") + " pattern='*'/>"));
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The port is taken from a listener and the listener is stopped again, so nothing
			// answers on it and the connection is refused.
			int closed = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			WebException wrongPort = Assert.Throws<WebException>(() => Run("<readftp server='127.0.0.1' port='" + closed
				+ "' username='bradato' password='secret' pattern='*'/>"));
			Assert.Equal(WebExceptionStatus.ConnectFailure, wrongPort.Status);
		}
	}
}
