/*
 * Provides a dialog for managing a list of C# scripts: a drop-down picks a script, its generated
 * header and closing are shown read-only, only its body can be edited, and the script can be
 * compiled and run against test text. The dialog receives the caller's list, fills the drop-down
 * with those same objects on Load, and writes the body text back into the selected object through
 * PostChanges before any selection change, edit, test or confirm. Add and Edit build a script from
 * a namespace, class and method name; OK rebuilds the caller's list from the drop-down.
 * viScriptConverter offers a static list of scripts as editable standard values.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace bradato.foundation.script
{
	/// <summary>
	/// Dialog for editing and testing map scripts.
	/// </summary>
	public class frmScripts : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnRun;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.ComboBox cmbScript;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.TextBox edtTest;
		private System.Windows.Forms.TextBox edtOutput;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblCode3;
		private System.Windows.Forms.Label lblCode1;
		private System.Windows.Forms.TextBox edtCode2;
		/// <summary>
		/// The caller's list. It is read once on Load, and cleared and refilled in place on OK, so
		/// the caller sees the result in the same list object.
		/// </summary>
		private ArrayList m_arrScripts=null;
		/// <summary>
		/// The script whose parts are shown in the editor, or null when nothing is selected. It is
		/// the same object as the drop-down item, so PostChanges writes the body straight into that
		/// item.
		/// </summary>
		private viScriptDef m_selScript=null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The list is kept by reference; the drop-down is not filled until the form's Load event.
		/// </summary>
		public frmScripts(ArrayList arrScripts)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_arrScripts = arrScripts;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lblCode3 = new System.Windows.Forms.Label();
			this.lblCode1 = new System.Windows.Forms.Label();
			this.edtCode2 = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.edtOutput = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.edtTest = new System.Windows.Forms.TextBox();
			this.btnRun = new System.Windows.Forms.Button();
			this.cmbScript = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(372, 476);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(452, 476);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(520, 460);
			this.tabControl1.TabIndex = 2;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.groupBox1);
			this.tabPage1.Controls.Add(this.groupBox2);
			this.tabPage1.Controls.Add(this.cmbScript);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(512, 434);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Scripts";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.lblCode3);
			this.groupBox2.Controls.Add(this.lblCode1);
			this.groupBox2.Controls.Add(this.edtCode2);
			this.groupBox2.Location = new System.Drawing.Point(8, 40);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(496, 264);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Script";
			// 
			// lblCode3
			// 
			this.lblCode3.BackColor = System.Drawing.SystemColors.Window;
			this.lblCode3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblCode3.Location = new System.Drawing.Point(8, 212);
			this.lblCode3.Name = "lblCode3";
			this.lblCode3.Size = new System.Drawing.Size(480, 44);
			this.lblCode3.TabIndex = 11;
			// 
			// lblCode1
			// 
			this.lblCode1.BackColor = System.Drawing.SystemColors.Window;
			this.lblCode1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblCode1.Location = new System.Drawing.Point(8, 16);
			this.lblCode1.Name = "lblCode1";
			this.lblCode1.Size = new System.Drawing.Size(480, 100);
			this.lblCode1.TabIndex = 10;
			// 
			// edtCode2
			//
			this.edtCode2.AcceptsReturn = true;
			this.edtCode2.AcceptsTab = true;
			this.edtCode2.Location = new System.Drawing.Point(8, 120);
			this.edtCode2.Multiline = true;
			this.edtCode2.Name = "edtCode2";
			this.edtCode2.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtCode2.Size = new System.Drawing.Size(480, 88);
			this.edtCode2.TabIndex = 9;
			this.edtCode2.Text = "";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.edtOutput);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.edtTest);
			this.groupBox1.Controls.Add(this.btnRun);
			this.groupBox1.Location = new System.Drawing.Point(8, 308);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(496, 120);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Testing";
			// 
			// edtOutput
			//
			this.edtOutput.Location = new System.Drawing.Point(8, 56);
			this.edtOutput.Multiline = true;
			this.edtOutput.Name = "edtOutput";
			this.edtOutput.ReadOnly = true;
			this.edtOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtOutput.Size = new System.Drawing.Size(480, 53);
			this.edtOutput.TabIndex = 9;
			this.edtOutput.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(15, 28);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(61, 18);
			this.label2.TabIndex = 8;
			this.label2.Text = "Test data :";
			// 
			// edtTest
			// 
			this.edtTest.Location = new System.Drawing.Point(80, 26);
			this.edtTest.Name = "edtTest";
			this.edtTest.Size = new System.Drawing.Size(328, 20);
			this.edtTest.TabIndex = 7;
			this.edtTest.Text = "";
			// 
			// btnRun
			// 
			this.btnRun.Location = new System.Drawing.Point(411, 25);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(75, 23);
			this.btnRun.TabIndex = 6;
			this.btnRun.Text = "Test";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// cmbScript
			// 
			this.cmbScript.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbScript.Location = new System.Drawing.Point(120, 12);
			this.cmbScript.Name = "cmbScript";
			this.cmbScript.Size = new System.Drawing.Size(300, 21);
			this.cmbScript.TabIndex = 1;
			this.cmbScript.SelectedIndexChanged += new System.EventHandler(this.cmbScript_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Selected script :";
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(8, 476);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 3;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.Location = new System.Drawing.Point(88, 476);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(75, 23);
			this.btnEdit.TabIndex = 4;
			this.btnEdit.Text = "Edit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(168, 476);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(75, 23);
			this.btnDelete.TabIndex = 5;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// frmScripts
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(538, 508);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmScripts";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map Scripts";
			this.Load += new System.EventHandler(this.frmScripts_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Saves the edited body first so the test uses the text on screen. Compile errors go to
		/// the output box instead of a message box. The script then runs with Id 0 and the test
		/// text, with errors not suppressed, so any failure ends in the catch below.
		/// </summary>
		private void btnRun_Click(object sender, System.EventArgs e)
		{
			PostChanges();
			try
			{
				viScriptMethod method = new viScriptMethod(m_selScript.Name);
				if(!method.Compile(m_selScript.Code1+m_selScript.Code2+m_selScript.Code3))
				{
					this.edtOutput.Text = method.Output;
					return;
				}
				this.edtOutput.Text = "Compile Successful. ";
				string strResult = (string)method.Call(0,this.edtTest.Text, false);
				this.edtOutput.Text += "Result = "+ strResult;				
			}
			catch(Exception err)
			{
				MessageBox.Show(this, "Error: " + err.Message, "Extreme Translator Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Searches the drop-down items in order and acts on the first script whose Name matches.
		/// With delete set, the match is removed and null is returned, so the result only tells
		/// whether a script was found when delete is false.
		/// </summary>
		public viScriptDef FindScriptByName(string name, bool delete)
		{
			for(int i=0; i < cmbScript.Items.Count; i++) 
			{
				viScriptDef script = (viScriptDef)cmbScript.Items[i];
				if(script.Name == name)
				{
					if(delete)
					{
						cmbScript.Items.RemoveAt(i);
						return null;
					}
					return script;
				}
			}
			return null;
		}

		private void FillDropDown(ArrayList arrScripts)
		{
			// selected stays 0, so the first script is selected when the list has items, and the
			// selection is -1 when it is empty.
			int selected=0;
			foreach(viScriptDef script in arrScripts)
			{
				cmbScript.Items.Add(script);
			}

			if(selected >= cmbScript.Items.Count || selected==-1)
				cmbScript.SelectedIndex=-1;
			else
				cmbScript.SelectedIndex=selected;

			EnableDisable();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			PostChanges();
			frmScriptEdit  dlg = new frmScriptEdit();
			if(dlg.ShowDialog()==DialogResult.OK)
			{
				// A new script gets the default body (source is ignored because adding is true)
				// and is selected as the last item.
				viScriptDef script = CreateScript(dlg.GetScriptName(), dlg.Namespace, dlg.Clazz, dlg.Method, "", true);
				cmbScript.Items.Add(script);
				cmbScript.SelectedIndex = cmbScript.Items.Count-1;
				SelectionChanged();
			}
		}

		/// <summary>
		/// Shows the selected script's three parts, or clears them when nothing is selected. Run is
		/// disabled here, and EnableDisable enables it again only when a script is selected.
		/// </summary>
		private void SelectionChanged()
		{
			btnRun.Enabled = false;
			if (cmbScript.SelectedIndex != -1)
			{
				m_selScript = (viScriptDef)cmbScript.Items[cmbScript.SelectedIndex];
				lblCode1.Text = m_selScript.Code1;
				edtCode2.Text = m_selScript.Code2;
				lblCode3.Text = m_selScript.Code3;
			}
			else
			{
				lblCode1.Text = "";
				edtCode2.Text = "";
				lblCode3.Text = "";
				m_selScript = null;
			}
			edtOutput.Text = "";
			EnableDisable();
		}

		private void cmbScript_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// PostChanges must run before SelectionChanged: m_selScript still points at the
			// previous script, so its body is saved before the text box is overwritten.
			PostChanges();
			SelectionChanged();
		}

		/// <summary>
		/// Wraps a body in a header and closing. For namespace N, class C and method M the result
		/// is "namespace N { class C { public static object M(int Id, string strData) { body } }
		/// }", and Id and strData match the two arguments viScriptMethod.Call passes.
		/// </summary>
		private viScriptDef CreateScript(string scriptName, string nameSpace, string clazz, string method, string source, bool adding)
		{
			string preamble = "using System; using System.Collections; using System.IO; \r\n";
			preamble += "using System.Xml; using System.Data; \r\n";
			preamble += "namespace "+nameSpace+"\r\n";
			preamble += "{\r\n";
			preamble += "  class "+clazz+"\r\n";
			preamble += "  {\r\n";
			preamble += "    public static object "+method+"(int Id, string strData)\r\n";
			preamble += "    {\r\n";
			string src = source;
			if (adding) 
			{
				src = " // perform some processing here and return result to translator as string\r\n\r\n\r\n";
				src += " return strData;  // this will return same data that is coming in\r\n";
			}
			string trailer = "    }\r\n"; 
			trailer += "  }\r\n";
			trailer += "}\r\n";
			return new viScriptDef(scriptName,preamble,src,trailer);
		}

		/// <summary>
		/// The dialog is pre-filled by parsing the script name as namespace.class.method.
		/// </summary>
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			PostChanges();
			frmScriptEdit  dlg = new frmScriptEdit();
			string scriptName = m_selScript.Name;
			try 
			{
				viScriptMethod method = new viScriptMethod(m_selScript.Name);
				dlg.Namespace = method.Namespace;
				dlg.Clazz = method.Clazz;
				dlg.Method = method.Method;
			}
			catch(Exception)
			{
				// After this error the dialog still opens, with the three name fields not set from
				// the script.
				MessageBox.Show(this, "Unable to parse namespace, class or method name", "Extreme Translator Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if(dlg.ShowDialog()==DialogResult.OK)
			{
				// The lookup uses the name from before the dialog, which may have changed it. The
				// header and closing are rebuilt from the new names, while the body is kept from
				// the stored script.
				viScriptDef lastValueScript = FindScriptByName(scriptName, false);
				viScriptDef script = CreateScript(dlg.GetScriptName(), dlg.Namespace, dlg.Clazz, dlg.Method, lastValueScript.Code2, false);
				cmbScript.Items[cmbScript.SelectedIndex] = script;
				SelectionChanged();
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if(MessageBox.Show(this, "Do you want to delete the item?", "Confirm Delete", MessageBoxButtons.OKCancel)==DialogResult.Cancel)
				return;

			FindScriptByName(m_selScript.Name, true);
			// If removing the item left nothing selected, the first remaining script is selected.
			if(cmbScript.SelectedIndex == -1 && cmbScript.Items.Count>0)
				cmbScript.SelectedIndex = 0;
			SelectionChanged();
		}

		private void frmScripts_Load(object sender, System.EventArgs e)
		{
			FillDropDown(m_arrScripts);
		}

		private void EnableDisable()
		{
			btnEdit.Enabled = (m_selScript!=null);
			btnDelete.Enabled = (m_selScript!=null);
			edtCode2.Enabled = (m_selScript!=null);
			btnRun.Enabled = (m_selScript!=null);
			edtTest.Enabled = (m_selScript!=null);
		}

		/// <summary>
		/// Rebuilds the caller's list from copies of the drop-down items, in drop-down order. The
		/// button's DialogResult closes the form.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			PostChanges();
			m_arrScripts.Clear();
			foreach(viScriptDef script in cmbScript.Items)
			{
				m_arrScripts.Add(new viScriptDef(script));
			}
		}

		private void PostChanges()
		{
			if(m_selScript != null)
				m_selScript.Code2 = edtCode2.Text;
		}

		private void edtCode2_TextChanged(object sender, System.EventArgs e)
		{

		}

	}

	#region viScriptConverter class
	public class viScriptConverter : StringConverter
	{
		/// <summary>
		/// Static, so every converter instance and every property using it share one list. Because
		/// GetStandardValuesExclusive returns false, values outside this list can also be typed.
		/// </summary>
		public static ArrayList m_arrScripts=new ArrayList();
		public viScriptConverter()
		{
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
		// Return the standard list.
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
		// Return the standard list.
			return new StandardValuesCollection(m_arrScripts);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
		//return Exclusive or non-exclusive
			return false;
		}

		/// <summary>
		/// The setter replaces the shared list for all converters.
		/// </summary>
		static public ArrayList Scripts 
		{
			get { return m_arrScripts;}
			set { m_arrScripts = value;}
		}
	}
	#endregion

}
