/*
 * A small fixed-size dialog that edits the three parts of a script name in separate text boxes.
 * The Namespace, Clazz and Method properties read and write the text boxes directly, so whatever a
 * caller sets before showing the form is what it reads back afterwards. OK and Cancel are the
 * form's AcceptButton and CancelButton and carry DialogResult values, so Enter or Esc closes the
 * dialog with that result and no click handlers are needed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace bradato.foundation.script
{
	/// <summary>
	/// Asks for the namespace, class and method of a script; frmScripts uses it for Add and Edit.
	/// </summary>
	public class frmScriptEdit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox edtNamespace;
		private System.Windows.Forms.TextBox edtClass;
		private System.Windows.Forms.TextBox edtMethod;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmScriptEdit()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released here; components stays null because
			// InitializeComponent adds no container components.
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
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.edtNamespace = new System.Windows.Forms.TextBox();
			this.edtClass = new System.Windows.Forms.TextBox();
			this.edtMethod = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Namespace :";
			// 
			// edtNamespace
			// 
			this.edtNamespace.Location = new System.Drawing.Point(88, 12);
			this.edtNamespace.Name = "edtNamespace";
			this.edtNamespace.Size = new System.Drawing.Size(240, 20);
			this.edtNamespace.TabIndex = 1;
			this.edtNamespace.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Class :";
			// 
			// edtClass
			// 
			this.edtClass.Location = new System.Drawing.Point(88, 40);
			this.edtClass.Name = "edtClass";
			this.edtClass.Size = new System.Drawing.Size(240, 20);
			this.edtClass.TabIndex = 3;
			this.edtClass.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Method :";
			// 
			// edtMethod
			// 
			this.edtMethod.Location = new System.Drawing.Point(88, 68);
			this.edtMethod.Name = "edtMethod";
			this.edtMethod.Size = new System.Drawing.Size(240, 20);
			this.edtMethod.TabIndex = 5;
			this.edtMethod.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(172, 100);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(252, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// frmScriptEdit
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 132);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.edtNamespace);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.edtClass);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.edtMethod);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmScriptEdit";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Script";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The full name "namespace.class.method" that viScriptMethod parses again.
		/// </summary>
		public string GetScriptName()
		{
			// The parts are joined without trimming or checking. Namespace "a.b", class "C" and
			// method "Run" give "a.b.C.Run", so the namespace may itself contain dots. Empty boxes
			// still give the dots, for example ".C.Run" when Namespace is empty.
			return Namespace+"."+Clazz+"."+Method;
		}

		/// <summary>
		/// The three properties have no backing fields: the value lives only in the text box.
		/// </summary>
		public string Namespace
		{
			get { return edtNamespace.Text;}
			set { edtNamespace.Text = value;}
		}
		public string Clazz
		{
			get { return edtClass.Text;}
			set { edtClass.Text = value;}
		}
		public string Method
		{
			get { return edtMethod.Text;}
			set { edtMethod.Text = value;}
		}
	}
}
