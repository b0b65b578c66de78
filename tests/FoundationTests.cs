/*
 * Exercises the foundation library: the config file, form layout and recent-files handlers, ini
 * and sequence files, registry settings, the console spinner, encoded file reading and writing,
 * add-in and plugin loading, the script engine and its dialog, and the Excel helper. UseNewConfig
 * points the static configuration path at a fresh temp file, so config tests start empty and do
 * not see each other's keys. Captured temporarily swaps Console.Out to collect what a call prints.
 * Compile builds small programs and libraries against a copy of the library, for behaviour that
 * needs its own process or plugin assemblies on disk.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using bradato.foundation;
using bradato.foundation.config;
using bradato.foundation.console;
using bradato.foundation.io;
using bradato.foundation.plugin;
using bradato.foundation.script;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace bradato.Tests
{
	/// <summary>
	/// Foundation library (bradato.foundation). One collection: the config path, the console and
	/// the WinForms thread are shared by the whole process. WinForms needs DISPLAY (.ci/run starts Xvfb).
	/// </summary>
	[Collection("foundation")]
	public class FoundationTests
	{
		static string UseNewConfig()
		{
			// The path is static and process-wide, so each config-based test must call this before
			// touching any handler.
			viConfigHandler.ConfigurationPath = Path.Combine(TestJobs.NewTempDir(), "App.Config");
			return viConfigHandler.ConfigurationPath;
		}

		static string Captured(Action action)
		{
			TextWriter old = Console.Out;
			StringWriter captured = new StringWriter();
			Console.SetOut(captured);
			// The finally restores the old writer even if the action throws, so later tests do not
			// keep writing into the captured buffer.
			try { action(); }
			finally { Console.SetOut(old); }
			return captured.ToString();
		}

		[Fact]
		public void ConfigKeysAreWrittenAndReadInAFileCreatedWhenMissing()
		{
			string file = UseNewConfig();
			// The file does not exist yet, so the read falls back to the default.
			Assert.Equal("none", viConfigHandler.ReadString("name", "none"));
			viConfigHandler.WriteString("name", "first");
			viConfigHandler.WriteInt("count", 7);
			viConfigHandler.WriteBool("on", true);
			viConfigHandler.WriteString("name", "second");
			Assert.Equal("second", viConfigHandler.ReadString("name", "none"));
			Assert.Equal(7, viConfigHandler.ReadInt("count", 0));
			Assert.True(viConfigHandler.ReadBool("on", false));
			Assert.Equal(3, viConfigHandler.ReadInt("missing", 3));
			// Writing "name" a second time replaces its entry rather than adding another, so the
			// key appears exactly once in the file.
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(file), "key=\"name\""));

			// The default App.Config stays where it was first used when the working directory changes.
			string dir = TestJobs.NewTempDir();
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			// The program runs in its own process, so its configuration path starts unset. It
			// writes from the folder given as its argument, then reads after moving into "sub".
			// Getting "v" back shows the path was fixed at first use and is not looked up again
			// relative to the new working directory.
			Compile(dir, "cfg.exe", @"class Cfg { static void Main(string[] a) { System.IO.Directory.SetCurrentDirectory(a[0]);
				bradato.foundation.config.viConfigHandler.WriteString(""k"", ""v""); System.IO.Directory.SetCurrentDirectory(""sub"");
				System.Console.Write(bradato.foundation.config.viConfigHandler.ReadString(""k"", ""none"")); } }");
			string output;
			TestJobs.RunProgram(Path.Combine(dir, "cfg.exe"), "\"" + dir + "\"", null, out output);
			Assert.Equal("v", output);
		}

		[Fact]
		public void FormLayoutIsSavedAndLoadedAgain()
		{
			UseNewConfig();
			using (Form form = new Form())
			using (Form other = new Form())
			{
				form.Name = other.Name = "frmLayout";
				other.SetBounds(1, 2, 300, 200);
				// Nothing is saved for "frmLayout" yet, so LoadLayout leaves the bounds it was
				// given.
				viFormConfigHandler.LoadLayout(other);
				Assert.Equal(new System.Drawing.Rectangle(1, 2, 300, 200), other.Bounds);
				form.SetBounds(30, 40, 350, 250);
				viFormConfigHandler.SaveLayout(form);
				// Layouts are stored by form Name, so the other form with the same name takes the
				// saved bounds.
				viFormConfigHandler.LoadLayout(other);
				Assert.Equal(form.Bounds, other.Bounds);
			}
		}

		static viMRUHandler NewMru(ToolStripMenuItem menu)
		{
			viMRUHandler mru = new viMRUHandler();
			mru.MruItem = menu;
			mru.MaxFiles = 3;
			// After EndInit the menu shows the files kept in config, as the reload at the end of
			// this test shows; with none kept, the menu starts disabled.
			mru.BeginInit();
			mru.EndInit();
			return mru;
		}

		static string[] Items(ToolStripMenuItem menu)
		{
			string[] texts = new string[menu.DropDownItems.Count];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = menu.DropDownItems[i].Text;
			return texts;
		}

		[Fact]
		public void RecentFilesMoveToTheTopAreCutAtMaxFilesAndSurviveAReload()
		{
			UseNewConfig();
			ToolStripMenuItem menu = new ToolStripMenuItem("Recent");
			viMRUHandler mru = NewMru(menu);
			Assert.False(menu.Enabled);
			foreach (string file in new[] { "/d/one", "/d/two", "/d/three", "/d/four", "/d/one" })
				mru.AddRecentlyUsedFile(file);
			// Trace with MaxFiles 3: after four adds only four, three and two remain. Re-adding
			// /d/one puts it on top and pushes two out. Items are numbered with an "&"
			// accelerator.
			Assert.Equal(new[] { "&1 /d/one", "&2 /d/four", "&3 /d/three" }, Items(menu));
			Assert.True(menu.Enabled);

			string clicked = null;
			mru.MRUItemClicked += delegate(object sender, viMRUHandler.MRUItemClickedEventArgs e) { clicked = e.File; };
			// Clicking the second item raises MRUItemClicked with that entry's full path.
			menu.DropDownItems[1].PerformClick();
			Assert.Equal("/d/four", clicked);

			mru.ShowShortItem = true;
			mru.DisplayLength = 20;
			mru.AddRecentlyUsedFile("/data/archive/2024/orders/file.txt");
			// With short items on and DisplayLength 20, the display keeps the start and the end of
			// the path joined by "...".
			Assert.Equal("&1 /data/arch...orders/file.txt", Items(menu)[0]);
			mru.Dispose();

			ToolStripMenuItem again = new ToolStripMenuItem("Recent");
			NewMru(again);
			// A new handler reads the list back with full paths, so shortening changes only the
			// menu text and not what is stored.
			Assert.Equal(new[] { "&1 /data/archive/2024/orders/file.txt", "&2 /d/one", "&3 /d/four" }, Items(again));
		}

		[Fact]
		public void IniFileAndSequencesKeepTheirValuesInTheFile()
		{
			string dir = TestJobs.NewTempDir();
			viIniFile ini = new viIniFile();
			ini["url"] = "a=b";
			ini.Write(Path.Combine(dir, "my.ini"));
			Assert.Equal("a=b", new viIniFile(Path.Combine(dir, "my.ini"))["url"]);
			File.WriteAllText(Path.Combine(dir, "twice.ini"), "k=1\r\nk=2\r\n");
			viIniFile twice = new viIniFile(Path.Combine(dir, "twice.ini"));
			// The same key given twice, and the file read a second time, both leave the last
			// value.
			twice.Read(Path.Combine(dir, "twice.ini"));
			Assert.Equal("2", twice["k"]);

			viSequence seq = new viSequence();
			seq.UseAssemblyPath = false;
			seq.SequenceFile = Path.Combine(dir, "sequences.txt");
			// The second argument pads the number with zeros to that width; a name that is new
			// starts at 1.
			Assert.Equal("0001", seq.GetNextValue("order", 4));
			Assert.Equal("0002", seq.GetNextValue("order", 4));
			Assert.Equal("1", seq.GetNextValue("invoice"));
			// A second instance on the same file carries on from the stored value. Width 1 gives
			// "3" with no padding.
			Assert.Equal("3", new viSequence { UseAssemblyPath = false, SequenceFile = seq.SequenceFile }.GetNextValue("order", 1));
			// The sequence file is an ini file that holds each sequence's last value under its
			// name.
			Assert.Equal("3", new viIniFile(seq.SequenceFile)["order"]);
		}

		[Fact]
		public void RegistryValuesAreSetFoundReadAndDeleted()
		{
			// A fresh random application name keeps runs apart; its key tree is removed at the
			// end.
			string app = Guid.NewGuid().ToString("N");
			viRegistrySettings reg = new viRegistrySettings("bradatoTests", app);
			Assert.False(reg.ValueExists("v"));
			Assert.Null(reg.GetValue("v"));
			reg.SetValue("v", "hello");
			reg.SetValue("n", 42);
			Assert.True(reg.ValueExists("v"));
			Assert.Equal("hello", reg.GetValue("v"));
			Assert.Equal(42, reg.GetValue("n"));
			reg.DeleteValue("v");
			// Deleting a value that is already gone does not throw.
			reg.DeleteValue("v");
			Assert.False(reg.ValueExists("v"));
			Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\bradatoTests\\" + app);
		}

		[Fact]
		public void ConsoleSpinerTurns()
		{
			viConsoleSpiner spiner = new viConsoleSpiner();
			// Four Turn calls print the four characters of the cycle in order; the captured text
			// holds only those characters.
			Assert.Equal("-\\|/", Captured(delegate { for (int i = 0; i < 4; i++) spiner.Turn(); }));
		}

		[Fact]
		public void FilesAreWrittenAndReadInEachEncodingAndFoundByPattern()
		{
			string dir = TestJobs.NewTempDir();
			string file = Path.Combine(dir, "a.txt");
			// ASCII writes "é" as "?", the European 8-bit encoding keeps it, and the Unicode
			// reader returns the byte-order mark as the first character. The append-mode write
			// adds no second mark.
			string[] expected = { "caf? x", "caf\u00e9 x", "\ufeffcaf\u00e9 x" };
			viEncoding[] encodings = { viEncoding.ASCII, viEncoding.European_8bit, viEncoding.Unicode };
			for (int i = 0; i < encodings.Length; i++)
			{
				using (viFileWriter writer = new viFileWriter(file, encodings[i], false))
					writer.Write("caf\u00e9 ");
				using (viFileWriter writer = new viFileWriter(file, encodings[i], true))
					writer.Write("x");
				using (viFileReader reader = new viFileReader(file, encodings[i], false))
					Assert.Equal(expected[i], reader.Read());
			}
			File.WriteAllText(Path.Combine(dir, "b.log"), "");
			// The pattern goes in as a path with a wildcard file name; b.log does not match *.txt.
			Assert.Equal(new[] { file }, viFileReader.GetFiles(dir + "/*.txt"));
		}

		[Fact]
		public void CompleteReaderWaitsUntilTheFileStopsChanging()
		{
			string file = Path.Combine(TestJobs.NewTempDir(), "growing.txt");
			File.WriteAllText(file, "a");
			Thread writer = new Thread(delegate() { Thread.Sleep(1500); File.AppendAllText(file, "b"); });
			writer.Start();
			Stopwatch watch = Stopwatch.StartNew();
			// The true flag makes the reader wait for the file to stop changing. The other thread
			// appends after 1.5 seconds, and the asserted 7.5 seconds shows the reader waits on
			// well past that last change before it reads "ab".
			using (viFileReader reader = new viFileReader(file, viEncoding.ASCII, true))
				Assert.Equal("ab", reader.Read());
			Assert.True(watch.Elapsed.TotalSeconds >= 7.5);
		}

		/// <summary>Compiles C# into the folder, against bradato.foundation.dll copied there.</summary>
		static void Compile(string dir, string output, string source)
		{
			// The library is copied beside the output, so a compiled program finds it in its own
			// folder when run.
			string foundation = Path.Combine(dir, "bradato.foundation.dll");
			if (!File.Exists(foundation))
				File.Copy(typeof(viIAddIn).Assembly.Location, foundation);
			CompilerParameters cp = new CompilerParameters(new[] { "System.dll", foundation }, Path.Combine(dir, output));
			// A ".exe" name builds a program, and any other name builds a library.
			cp.GenerateExecutable = output.EndsWith(".exe");
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(cp, source);
			// The first compiler error becomes the assertion message.
			Assert.False(results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : "");
		}

		/// <summary>
		/// In Tools, only the methods taking (int, string, string) are expected in plugin listings;
		/// Two has another signature. Greeter prints each stage it goes through, and Refuser
		/// returns false from Load.
		/// </summary>
		const string PlugSource = @"using System; using bradato.foundation.plugin;
namespace plug {
	public class Tools {
		public string Upper(int id, string data, string p) { return id + "":"" + data.ToUpper() + p; }
		public string Fail(int id, string data, string p) { throw new ArgumentException(""bad""); }
		public object Number(int id, string data, string p) { return 5; }
		public string Two(string a, string b) { return a; }
	}
	public class Greeter : viIAddIn {
		public string Id { get { return ""greeter""; } }
		public bool Load() { Console.WriteLine(""load""); return true; }
		public bool Run() { Console.WriteLine(""run""); return true; }
		public bool Unload() { Console.WriteLine(""unload""); return true; }
	}
	public class Refuser : viIAddIn {
		public string Id { get { return ""refuser""; } }
		public bool Load() { return false; }
		public bool Run() { Console.WriteLine(""refuser ran""); return true; }
		public bool Unload() { return true; }
	}
}";

		[Fact]
		public void AddInsRunAndPluginsAreListedAndCalled()
		{
			string dir = TestJobs.NewTempDir();
			Compile(dir, "Plug.dll", PlugSource);
			Compile(dir, "Plug2.dll", @"namespace plug { public class Tools { public string Upper(int id, string data, string p) { return ""two""; } } }");
			// native.dll is not a .NET assembly, so the add-in loading and the plugin search must
			// get past it.
			File.WriteAllText(Path.Combine(dir, "native.dll"), "not a .NET assembly");
			// The expected output shows Greeter loaded, run and unloaded. Refuser, whose Load
			// returned false, never ran, and Run after Unload printed nothing.
			Compile(dir, "host.exe", @"class Host { static void Main() {
				bradato.foundation.plugin.viAddInEngine e = new bradato.foundation.plugin.viAddInEngine();
				e.Load(); e.Run(""greeter""); e.Run(""refuser""); e.Unload(""greeter"", true); e.Run(""greeter""); } }");
			string output;
			Assert.Equal(0, TestJobs.RunProgram(Path.Combine(dir, "host.exe"), "", null, out output));
			Assert.Equal("load\nrun\nunload\n", output.Replace("\r", ""));

			// Entries take the form "assembly:type:method".
			string[] found = (string[])new viPluginInfo().SearchDir(dir).ToArray(typeof(string));
			Assert.Contains("Plug:plug.Tools:Upper", found);
			Assert.Contains("Plug:plug.Tools:Number", found);
			// The library copied into the folder lists its own viPluginCall.Execute.
			Assert.Contains("bradato.foundation:bradato.foundation.plugin.viPluginCall:Execute", found);
			Assert.DoesNotContain("Plug:plug.Tools:Two", found);
			string mixed = TestJobs.NewTempDir();
			Compile(mixed, "Dep.dll", "public class Dep { }");
			CompilerParameters cp = new CompilerParameters(new[] { Path.Combine(mixed, "Dep.dll") }, Path.Combine(mixed, "Mixed.dll"));
			// Mixed.dll holds a type whose base class lives in Dep.dll, which is deleted next, so
			// not all of Mixed.dll's types can load. The search of that folder must still list the
			// library copied there.
			Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(cp, "public class Bad : Dep { } public class Good { public string Upper(int i, string d, string p) { return d; } }").Errors.HasErrors);
			File.Delete(Path.Combine(mixed, "Dep.dll"));
			Assert.Contains("bradato.foundation:bradato.foundation.plugin.viPluginCall:Execute", new viPluginInfo().SearchDir(mixed).ToArray());

			viPluginEngine engine = new viPluginEngine(dir);
			Assert.Equal("7:ABC!", new viPluginCall(engine, "Plug:plug.Tools:Upper").Execute(7, "abc", "!"));
			// Plug2 defines the same type name, plug.Tools, yet the call goes to the assembly
			// named in the call string.
			Assert.Equal("two", new viPluginCall(engine, "Plug2:plug.Tools:Upper").Execute(7, "abc", "!"));
			viPluginRunException failed = Assert.Throws<viPluginRunException>(() => new viPluginCall(engine, "Plug:plug.Tools:Fail").Execute(1, "", ""));
			// The plugin's own exception sits two inner exceptions down.
			Assert.IsType<ArgumentException>(failed.InnerException.InnerException);
			// Number returns object rather than string, so the call is refused with a message
			// about the return type.
			Assert.Contains("return type", Assert.Throws<viPluginRunException>(() => new viPluginCall(engine, "Plug:plug.Tools:Number").Execute(1, "", "")).Message);
			Assert.Contains("not found", Assert.Throws<viPluginRunException>(() => new viPluginCall(engine, "Plug:plug.Tools:Nope").Execute(1, "", "")).Message);
			// A call string holding only an assembly name is rejected before any lookup.
			Assert.Contains("Assembly name", Assert.Throws<viPluginRunException>(() => new viPluginCall(engine, "Plug").Execute(1, "", "")).Message);
		}

		static viScriptDef Script(string name, string body)
		{
			string[] part = name.Split('.');
			// The script's body is wrapped in namespace, class and a static object method taking
			// (int Id, string strData). The static n field keeps its value between calls for as
			// long as the same compiled class is used.
			return new viScriptDef(name, "namespace " + part[0] + " { class " + part[1] + " { static int n;\r\n public static object "
				+ part[2] + "(int Id, string strData) {\r\n", body, "\r\n}}}");
		}

		[Fact]
		public void ScriptEngineCompilesOnceCallsAndReportsUnknownOrFailingScripts()
		{
			ArrayList scripts = new ArrayList();
			scripts.Add(Script("E.S.Count", "return strData + (++n);"));
			scripts.Add(Script("E.S.Throws", "throw new System.Exception(\"x\");"));
			scripts.Add(Script("E.S.Broken", "return nope;"));
			viScriptEngine engine = new viScriptEngine(scripts);
			Assert.Equal("a1", engine.Call("E.S.Count", 1, "a", false));
			// "a2" shows the second call reused the compiled script: n kept its count.
			Assert.Equal("a2", engine.Call("E.S.Count", 1, "a", false));
			// An unknown name fails with a message that includes the item's Id.
			Assert.Equal("Unable to load script \"E.S.None\" for item with Id=3", Assert.Throws<Exception>(() => engine.Call("E.S.None", 3, "", false)).Message);
			// A script that does not compile is also reported as unable to load.
			Assert.StartsWith("Unable to load script", Assert.Throws<Exception>(() => engine.Call("E.S.Broken", 1, "", false)).Message);
			Assert.StartsWith("Unable to run script", Assert.Throws<Exception>(() => engine.Call("E.S.Throws", 1, "", false)).Message);
			// With the last argument true, a failing script returns null instead of throwing.
			Assert.Null(engine.Call("E.S.Throws", 1, "", true));
		}

		[Fact]
		public void ScriptDialogAddsEditsTestsDeletesAndHandsTheListBack()
		{
			ArrayList scripts = new ArrayList();
			scripts.Add(Script("A.B.M", "return strData + \"!\";"));
			frmScripts form = new frmScripts(scripts);
			Func<string, Control> c = name => form.Controls.Find(name, true)[0];
			string[] names = null;
			string prefilled = null, box = null;
			Exception failure = null;
			// Answers the dialogs that frmScripts opens: frmScriptEdit gets the names, a message box OK.
			System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
			// ShowDialog blocks this thread, so a timer on the same message loop polls the open
			// forms and answers each dialog. Setting names to null makes the edit dialog's answer
			// happen only once per request.
			answer.Interval = 100;
			answer.Tick += delegate
			{
				// The open forms are copied first because closing a dialog changes
				// Application.OpenForms during the loop.
				foreach (Form open in new ArrayList(Application.OpenForms))
				{
					frmScriptEdit edit = open as frmScriptEdit;
					if (edit != null && names != null)
					{
						prefilled = edit.GetScriptName();
						edit.Namespace = names[0];
						edit.Clazz = names[1];
						edit.Method = names[2];
						names = null;
						edit.DialogResult = DialogResult.OK;
					}
					else if (open != form && edit == null)
					{
						box = open.Text;
						open.DialogResult = DialogResult.OK;
					}
				}
			};
			// The steps run once the modal form is shown. A failure is kept and the form closed,
			// so ShowDialog returns and the failure is thrown afterwards.
			form.Shown += delegate
			{
				try
				{
					answer.Start();
					ComboBox cmb = (ComboBox)c("cmbScript");
					Assert.Equal(new object[] { scripts[0] }, new ArrayList(cmb.Items).ToArray());
					c("edtTest").Text = "abc";
					((Button)c("btnRun")).PerformClick();
					Assert.Equal("Compile Successful. Result = abc!", c("edtOutput").Text);

					names = new[] { "N", "C", "Add" };
					((Button)c("btnAdd")).PerformClick();
					Assert.Equal("N.C.Add", cmb.Text);
					// A new script starts with a body that returns strData unchanged.
					Assert.Contains("return strData;", c("edtCode2").Text);
					((Button)c("btnRun")).PerformClick();
					Assert.Equal("Compile Successful. Result = abc", c("edtOutput").Text);
					c("edtCode2").Text = "return nope;";
					((Button)c("btnRun")).PerformClick();
					Assert.StartsWith("Compiler Errors", c("edtOutput").Text);

					c("edtCode2").Text = "return strData.ToUpper();";
					names = new[] { "N2", "C2", "Up" };
					((Button)c("btnEdit")).PerformClick();
					// The edit dialog opens filled with the current script name.
					Assert.Equal("N.C.Add", prefilled);
					Assert.Equal("N2.C2.Up", cmb.Text);
					Assert.Contains("namespace N2", c("lblCode1").Text);
					// Renaming keeps the body typed before the edit.
					Assert.Equal("return strData.ToUpper();", c("edtCode2").Text);
					((Button)c("btnRun")).PerformClick();
					Assert.Equal("Compile Successful. Result = ABC", c("edtOutput").Text);

					cmb.SelectedIndex = 0;
					((Button)c("btnDelete")).PerformClick();
					// Deleting asks for confirmation in a box, which the timer answers with OK.
					Assert.Equal("Confirm Delete", box);
					// After the first entry is deleted, the remaining renamed script is selected.
					Assert.Equal("N2.C2.Up", cmb.Text);
					((Button)c("btnOK")).PerformClick();
				}
				catch (Exception e)
				{
					failure = e;
					form.Close();
				}
			};
			DialogResult result = form.ShowDialog();
			answer.Dispose();
			if (failure != null)
				throw failure;
			Assert.Equal(DialogResult.OK, result);
			// OK hands back the same list, now holding only the renamed script with its edited
			// body.
			Assert.Single(scripts);
			Assert.Equal("N2.C2.Up", ((viScriptDef)scripts[0]).Name);
			Assert.Contains("ToUpper", ((viScriptDef)scripts[0]).Code);
		}

		[Fact]
		public void ExcelInsertUpdateAndSelectRunOnTheWorkbookThroughTheStandIn()
		{
			string book = Path.Combine(Environment.CurrentDirectory, "Book1.xls");
			// viExcel works on Book1.xls in the current directory. The file is written as a
			// "[Cities]" sheet line followed by tab-separated rows, which the provider registered
			// below reads and writes.
			File.WriteAllText(book, "[Cities]\nID\tCity\tState\n1\tMiami\tFlorida\n2\tOrlando\tFlorida\n");
			try
			{
				OleDbStandIn.OleDbStandInFactory.Register();
				viExcel excel = new viExcel();
				excel.Insert();
				excel.Update();
				// Insert adds Tampa with ID 4, Update renames row 1 to Venice, and Select prints
				// the IDs one per line; the file afterwards shows all three.
				Assert.Equal("1\n2\n4\n", Captured(excel.Select).Replace("\r", ""));
				Assert.Equal(new[] { "[Cities]", "ID\tCity\tState", "1\tVenice\tFlorida", "2\tOrlando\tFlorida", "4\tTampa\tFlorida" },
					File.ReadAllLines(book));
			}
			finally
			{
				// The workbook is in the shared current directory, so it is removed even when an
				// assertion fails.
				File.Delete(book);
			}
		}
	}
}
