using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace bradato.iotasks
{
	/// <summary>
	/// FTP client of the FTP tasks, on the framework's FtpWebRequest: one request per call. With
	/// UseSSL it speaks explicit FTPS (AUTH TLS, control and data channel); a server certificate
	/// that no trusted authority signed is accepted during the calls of a client whose
	/// CertificateFile holds it.
	/// </summary>
	internal class viFtpSslClient
	{
		private static readonly List<string> _trustedCertificates = new List<string>();

		private string _server;
		private int _port = 21;
		private int _timeout = 60;
		private string _path;
		private string _userName;
		private string _password;
		private bool _passiveMode = false;
		private bool _keepAlive = false;
		private bool _binaryMode = true;
		private bool _useSSL = false;
		private string _certificateFile;
		private bool _standardFTP = true;

		public string Server
		{
			get { return _server; }
			set { _server = value; }
		}

		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		/// <summary>
		/// Time-out of each request in seconds.
		/// </summary>
		public int Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		/// <summary>
		/// Remote directory, relative to the login directory; empty for the login directory.
		/// </summary>
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public bool PassiveMode
		{
			get { return _passiveMode; }
			set { _passiveMode = value; }
		}

		public bool KeepAlive
		{
			get { return _keepAlive; }
			set { _keepAlive = value; }
		}

		public bool BinaryMode
		{
			get { return _binaryMode; }
			set { _binaryMode = value; }
		}

		public bool UseSSL
		{
			get { return _useSSL; }
			set { _useSSL = value; }
		}

		/// <summary>
		/// X509 certificate file (DER or PEM) of the server, trusted for FTPS even when it is
		/// self-signed.
		/// </summary>
		public string CertificateFile
		{
			get { return _certificateFile; }
			set { _certificateFile = value; }
		}

		/// <summary>
		/// True lists names with NLST; false reads the long listing (LIST) of servers that do not
		/// answer NLST properly and takes the file names from it.
		/// </summary>
		public bool StandardFTP
		{
			get { return _standardFTP; }
			set { _standardFTP = value; }
		}

		/// <summary>
		/// Names of the files in Path that match the pattern (* and ?, case ignored).
		/// </summary>
		public string[] GetFileList(string pattern)
		{
			Regex match = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
			List<string> files = new List<string>();
			FtpWebRequest request = CreateRequest("", _standardFTP ? WebRequestMethods.Ftp.ListDirectory : WebRequestMethods.Ftp.ListDirectoryDetails);
			Trust(true);
			try
			{
				using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						string name = _standardFTP ? line : NameFromDetails(line);
						if (name == null)
							continue;
						name = name.Substring(name.LastIndexOf('/') + 1);
						if (name.Length > 0 && match.IsMatch(name))
							files.Add(name);
					}
				}
			}
			finally
			{
				Trust(false);
			}
			return files.ToArray();
		}

		public void Download(string name, viByteBuffer data)
		{
			FtpWebRequest request = CreateRequest(name, WebRequestMethods.Ftp.DownloadFile);
			Trust(true);
			try
			{
				using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
				using (Stream stream = response.GetResponseStream())
				{
					byte[] bytes = new byte[8192];
					int count;
					while ((count = stream.Read(bytes, 0, bytes.Length)) > 0)
						data.Append(bytes, count);
				}
			}
			finally
			{
				Trust(false);
			}
		}

		public void Upload(string name, viBuffer data)
		{
			FtpWebRequest request = CreateRequest(name, WebRequestMethods.Ftp.UploadFile);
			byte[] bytes = data.ToBytes();
			request.ContentLength = bytes.Length;
			Trust(true);
			try
			{
				using (Stream stream = request.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);
				request.GetResponse().Close();
			}
			finally
			{
				Trust(false);
			}
		}

		public void DeleteRemoteFile(string name)
		{
			FtpWebRequest request = CreateRequest(name, WebRequestMethods.Ftp.DeleteFile);
			Trust(true);
			try
			{
				request.GetResponse().Close();
			}
			finally
			{
				Trust(false);
			}
		}

		private FtpWebRequest CreateRequest(string name, string method)
		{
			string dir = (_path == null) ? "" : _path.Trim('/', '\\');
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + _server + ":" + _port + "/" + (dir.Length > 0 ? dir + "/" : "") + name);
			request.Method = method;
			request.Credentials = new NetworkCredential(_userName, _password);
			request.UsePassive = _passiveMode;
			request.KeepAlive = _keepAlive;
			request.UseBinary = _binaryMode;
			request.Timeout = _timeout * 1000;
			request.EnableSsl = _useSSL;
			return request;
		}

		/// <summary>
		/// Trusts the certificate of CertificateFile while a request of this client runs: the
		/// framework asks one callback for every TLS connection of the process.
		/// </summary>
		private void Trust(bool on)
		{
			if (!_useSSL || string.IsNullOrEmpty(_certificateFile))
				return;
			string hash = X509Certificate.CreateFromCertFile(_certificateFile).GetCertHashString();
			lock (_trustedCertificates)
			{
				if (on)
					_trustedCertificates.Add(hash);
				else
					_trustedCertificates.Remove(hash);
			}
			ServicePointManager.ServerCertificateValidationCallback = AcceptTrusted;
		}

		private static bool AcceptTrusted(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			lock (_trustedCertificates)
				return errors == SslPolicyErrors.None || _trustedCertificates.Contains(certificate.GetCertHashString());
		}

		/// <summary>
		/// File name of a LIST line in Unix form ("-rw-r--r-- 1 user group 3 Jan 01 12:00 a.txt");
		/// null for directories and other lines.
		/// </summary>
		private static string NameFromDetails(string line)
		{
			Match unix = Regex.Match(line, @"^([-dl])\S*(\s+\S+){7}\s(.+)$");
			return (unix.Success && unix.Groups[1].Value != "d") ? unix.Groups[3].Value.TrimStart() : null;
		}
	}
}
