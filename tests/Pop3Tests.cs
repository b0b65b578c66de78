/*
 * Checks readpop3 and ifpop3exist against a POP3 server started for each test. The constructor
 * picks a free loopback port, writes a config, a password file and an empty maildir into a temp
 * folder, starts the server and waits until it accepts connections. Tests drop mail files straight
 * into the maildir with Mail, run a job with Run, and use MailCount to see whether the task
 * deleted any mail. xUnit makes a new instance for each test, so each gets its own server, which
 * Dispose stops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using bradato.iotasks;
using Xunit;

namespace bradato.Tests
{
	/// <summary>
	/// readpop3 and ifpop3exist against a Dovecot POP3 server of each test's own (free port on
	/// 127.0.0.1, config, user bob and maildir in a temp folder), stopped again at the end.
	/// </summary>
	public class Pop3Tests : IDisposable
	{
		/// <summary>
		/// A mail with no MIME headers. readpop3 queues its whole body as one buffer named after
		/// its subject.
		/// </summary>
		const string Plain = "From: a@example.org\nTo: bob@example.org\nSubject: Plain order\n\nLine one\nLine two\n";
		/// <summary>
		/// Two parts split by boundary XyZ: a text part, and a base64 attachment decoding to five
		/// bytes. The header lines starting with a space continue the line above them.
		/// </summary>
		const string Multipart = "From: a@example.org\nTo: bob@example.org\nSubject: Order with file\nMIME-Version: 1.0\n"
			+ "Content-Type: multipart/mixed;\n boundary=\"XyZ\"\n\nThis is a multi-part message in MIME format.\n"
			+ "--XyZ\nContent-Type: text/plain; charset=utf-8\nContent-Transfer-Encoding: 7bit\n\nSee the file.\nThanks\n"
			+ "--XyZ\nContent-Type: application/octet-stream;\n name=\"data.bin\"\nContent-Transfer-Encoding: base64\n"
			+ "Content-Disposition: attachment;\n filename=\"data.bin\"\n\nAAECA/8=\n--XyZ--\n";

		readonly string _dir = TestJobs.NewTempDir();
		readonly string _server;
		readonly Process _dovecot;

		public Pop3Tests()
		{
			// Port 0 lets the OS choose a port, which is released again before the server binds
			// it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			foreach (string sub in new[] { "new", "cur", "tmp" })
				Directory.CreateDirectory(Path.Combine(_dir, "mail", sub));
			File.WriteAllText(Path.Combine(_dir, "passwd"), "bob:secret\n");
			// {{ and }} are literal braces in string.Format. {0} is the temp folder and {1} the
			// port, and port 0 turns off the pop3s listener.
			File.WriteAllText(Path.Combine(_dir, "dovecot.conf"), string.Format(
				"base_dir = {0}/run\nstate_dir = {0}/run\nlog_path = {0}/log\nprotocols = pop3\nssl = no\nauth_failure_delay = 0\n"
				+ "first_valid_uid = 1\nmail_location = maildir:{0}/mail\npassdb {{\n driver = passwd-file\n args = scheme=PLAIN {0}/passwd\n}}\n"
				+ "userdb {{\n driver = static\n args = uid=dovecot gid=dovecot\n}}\n"
				+ "service pop3-login {{\n inet_listener pop3 {{\n address = 127.0.0.1\n port = {1}\n }}\n inet_listener pop3s {{\n port = 0\n }}\n}}\n",
				_dir, port));
			// Dovecot starts as root and serves the mail as its user dovecot, which gets the maildir.
			_dovecot = Process.Start(new ProcessStartInfo("/bin/sh", string.Format(
				"-c \"chmod -R a+rwX '{0}/mail' && exec /usr/sbin/dovecot -F -c '{0}/dovecot.conf'\"", _dir)) { UseShellExecute = false });
			// Waits up to about 10 s for the server to accept a TCP connection.
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); break; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			// Shared by every task element. The password is added per task so the failure test can
			// change it.
			_server = " server='127.0.0.1' port='" + port + "' username='bob'";
		}

		public void Dispose()
		{
			// The stop command reads the same config, so it reaches this test's server. The wait
			// afterwards is capped at 10 s.
			Process.Start(new ProcessStartInfo("/usr/sbin/dovecot", "-c '" + _dir + "/dovecot.conf' stop") { UseShellExecute = false }).WaitForExit();
			_dovecot.WaitForExit(10000);
		}

		void Mail(string name, string text)
		{
			File.WriteAllText(Path.Combine(_dir, "mail", "new", name), text);
		}

		int MailCount()
		{
			// Counts both new and cur, because the server may move mail it has served from new to
			// cur. Only deletion lowers this count.
			return Directory.GetFiles(Path.Combine(_dir, "mail", "new")).Length + Directory.GetFiles(Path.Combine(_dir, "mail", "cur")).Length;
		}

		static string[] Run(string tasks)
		{
			TestJobs echo = new TestJobs();
			echo.Run("<job verbose='false'>" + tasks + "</job>");
			return echo.Lines.ToArray();
		}

		[Fact]
		public void ReadPop3QueuesPlainBodiesTextPartsAndBase64AttachmentsAndKeepsTheMail()
		{
			Mail("1", Plain);
			Mail("2", Multipart);
			string outDir = TestJobs.NewTempDir();
			string[] lines = Run("<readpop3" + _server + " password='secret'><echo message='read'/></readpop3>"
				+ "<writefiles dir='" + outDir + "' pattern='%source%'/>");
			// The nested echo runs once for the whole read, not once per mail.
			Assert.Equal(new[] { "read" }, lines);
			// The plain mail gives "Plain order" from its subject. The multipart mail gives "body"
			// for its text part and "data.bin" for its attachment.
			Assert.Equal(new[] { "Plain order", "body", "data.bin" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
			// Line breaks in a plain body are dropped, while the text part keeps its lines, ending
			// in CRLF.
			Assert.Equal("Line oneLine two", File.ReadAllText(Path.Combine(outDir, "Plain order")));
			Assert.Equal("See the file.\r\nThanks\r\n", File.ReadAllText(Path.Combine(outDir, "body")));
			Assert.Equal(new byte[] { 0, 1, 2, 3, 255 }, File.ReadAllBytes(Path.Combine(outDir, "data.bin")));
			// With the default read-only mode, both mails stay on the server.
			Assert.Equal(2, MailCount());
		}

		[Fact]
		public void ReadPop3FiltersBySubjectKeepsOnlyAttachmentsAndDeletesWhatItKept()
		{
			Mail("1", Plain);
			Mail("2", Multipart);
			Mail("3", "From: a@example.org\nTo: bob@example.org\n\nNo subject\n");
			string outDir = TestJobs.NewTempDir();
			// subjectcontains='file' selects only the multipart mail. attachmentsonly queues just
			// data.bin, and readonlymode='false' deletes that mail, leaving two of three.
			string[] lines = Run("<readpop3" + _server + " password='secret' subjectcontains='file' attachmentsonly='true' readonlymode='false'>"
				+ "<echo message='read'/></readpop3><writefiles dir='" + outDir + "' pattern='%source%'/>");
			Assert.Equal(new[] { "read" }, lines);
			Assert.Equal(new[] { "data.bin" }, Directory.GetFiles(outDir).Select(Path.GetFileName));
			Assert.Equal(2, MailCount());

			// The mails left have no attachment: nothing is queued and no nested task runs, but the mails go.
			lines = Run("<clearq/><readpop3" + _server + " password='secret' attachmentsonly='true' readonlymode='false'>"
				+ "<echo message='read'/></readpop3><ifqnotempty><echo message='queued'/></ifqnotempty>");
			Assert.Empty(lines);
			Assert.Equal(0, MailCount());
		}

		[Fact]
		public void IfPop3ExistRunsNestedTasksOnlyWhenTheMailboxHoldsMail()
		{
			string job = "<ifpop3exist" + _server + " password='secret'><echo message='mail'/></ifpop3exist>";
			// With an empty mailbox, the nested echo is skipped.
			Assert.Empty(Run(job));
			Mail("1", Plain);
			Assert.Equal(new[] { "mail" }, Run(job));
		}

		[Fact]
		public void WrongPasswordAndMissingBoundaryFailTheTask()
		{
			Mail("1", Plain);
			foreach (string task in new[] { "readpop3", "ifpop3exist" })
			{
				// The server's error line becomes the exception message, for both tasks alike.
				viPop3Exception error = Assert.Throws<viPop3Exception>(() => Run("<" + task + _server + " password='wrong'><echo message='run'/></" + task + ">"));
				Assert.Equal("-ERR [AUTH] Authentication failed.", error.Message);
			}

			// Renaming the part delimiters leaves the header's boundary XyZ without a matching
			// line, which fails the read.
			Mail("2", Multipart.Replace("--XyZ\n", "--Other\n"));
			Assert.Equal("Missing multipart boundary: XyZ",
				Assert.Throws<viPop3Exception>(() => Run("<readpop3" + _server + " password='secret'/>")).Message);
		}
	}
}
