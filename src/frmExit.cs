/*
 * Shows a log-off confirmation dialog that can also back up product databases on SQL Server before
 * it closes. The form holds two panels in the same area: the Yes/No/Back Up panel shows first, and
 * the backup panel replaces it when Back Up is clicked. A backup first fills each product row's
 * database name, then builds a connection string per row and runs a BACKUP DATABASE command for
 * each row that is logged in, writing progress and errors to the log box. The button the user
 * picked is stored in dlgResult for the caller to read once the form has closed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.IO;

using DatabaseManager;

namespace Framework
{
	/// <summary>
	/// Summary description for frmExit.
	/// </summary>
	public class frmExit : System.Windows.Forms.Form
	{
    #region Fields 

		private byte[] KeyA = new byte[16];

		private byte[] KeyB = new byte[16];

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated fields 
    
    private System.Windows.Forms.Panel pnlExit;
    private System.Windows.Forms.TableLayoutPanel tlpExit;
    private System.Windows.Forms.Label lblExit;
    private System.Windows.Forms.TableLayoutPanel tlpButtons;
    private System.Windows.Forms.Button btnYes;
    private System.Windows.Forms.Button btnNo;
    private System.Windows.Forms.Button btnBackUp;
    private System.Windows.Forms.TableLayoutPanel tlpMessage;
    private System.Windows.Forms.PictureBox picMessage;
    private System.Windows.Forms.Panel pnlBackUp;
    private System.Windows.Forms.TableLayoutPanel tlpBackUp;
    private System.Windows.Forms.TableLayoutPanel tlpBackUpButtons;
    private System.Windows.Forms.Button btnBackUpExit;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.GroupBox grpBackUpPath;
    private System.Windows.Forms.TableLayoutPanel tlpPath;
    private System.Windows.Forms.TextBox txtPath;
    private System.Windows.Forms.Button btnPath;
    private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
    private System.Windows.Forms.ProgressBar prgBackUp;
    private System.Windows.Forms.RichTextBox rtbLogMessage;

    #endregion Windows Form Designer generated fields 
    
		/// <summary>
		/// Starts as No, so a form closed any other way reports No. Cancel sets Cancel but leaves
		/// the form open.
		/// </summary>
		public dialogRslt dlgResult = dialogRslt.No;

		/// <summary>
		/// Each row is read by column: Product, DatabaseName, Login, ProductText, ProductTitle and
		/// the connection columns. It must be set before a backup starts.
		/// </summary>
		public DataTable dtProductDetail;
		private DataTable dtConnection;
		/// <summary>
		/// Only ever incremented, so error numbers in the log keep counting across repeated backup
		/// attempts on one form.
		/// </summary>
		private int nErrorCounter;

		/// <summary>
		/// Control captions and log messages are looked up by key. The keys for captions are the
		/// controls' Name values.
		/// </summary>
		public static ResourceManager rm = new ResourceManager("Framework.Properties.Framework", Assembly.GetExecutingAssembly());

    #endregion Fields 

    #region Constructors (1) 

    public frmExit()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			UpdateLayoutResource();

			// Right-to-left cultures mirror the whole form. The path box is kept left-to-right so
			// folder paths read correctly.
			if (Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft)
			{
				this.RightToLeft = RightToLeft.Yes;
			}
			txtPath.RightToLeft = RightToLeft.No;
		}

    #endregion Constructors 

    #region Destructors (1) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
    }

    #endregion Destructors 

    #region Methods 

		#region Database Methods 

		/// <summary>
		/// Returns true only when the loop over all rows finishes. A missing folder, an empty
		/// connection string for the first row, or any exception stops the run with false and
		/// leaves the form open.
		/// </summary>
		private bool DoBackupDatabases()
		{
			if (!Directory.Exists(txtPath.Text))
			{
				LogError(rm.GetObject("msgBackUpPath").ToString() + "\n");
				return false;
			}

			rtbLogMessage.Text = "";
			prgBackUp.Value = 0;
			LogMessage(rm.GetObject("msgBackUpStart").ToString() + "\n");
			ProgressIncrement(10);

			string sConnectionString = "";

			// The first row is used only to check that a connection string can be built at all.
			// Each row builds its own string again inside the loop.
			dtConnection = dtProductDetail;
			GetConnectionString(dtConnection.Rows[0], ref sConnectionString);

			Application.DoEvents();

			if (sConnectionString.Length <= 0)
			{
				LogError(rm.GetObject("msgConnection").ToString() + "\n");
				return false;
			}

			SqlConnection myConnection = new SqlConnection(sConnectionString);

			try
			{
				string sQuery;
				string sFile;
				SqlCommand mySqlCmd;

				foreach (DataRow dr in dtProductDetail.Rows)
				{
					if ((bool)dr["Login"] && dr["DatabaseName"] != "")
					{
						// Names the file Product_DatabaseName_ followed by the date and then the
						// time, each part zero-padded. For example 9:05:07 gives the suffix
						// 090507. No extension is added.
						sFile = dr["Product"] + "_" + dr["DatabaseName"] + "_" + DateTime.Now.Year.ToString().PadLeft(4, '0') +
							DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0') + "_" +
							DateTime.Now.Hour.ToString().PadLeft(2, '0') + DateTime.Now.Minute.ToString().PadLeft(2, '0') + DateTime.Now.Second.ToString().PadLeft(2, '0');

						Application.DoEvents();
						bool bExecuted = false;
						// The loop ends as soon as bExecuted is set. Success sets it, and every
						// SqlException branch also sets it and then returns false.
						for (int i = 0; i < 30 && !bExecuted; i++)
						{
							// Spreads 90 of the bar's default 100 over the rows, the first 10
							// being used at the start. With 4 rows each step is 90 / 4 = 22 by
							// integer division. Steps that would pass Maximum are skipped.
							ProgressIncrement((prgBackUp.Maximum - 10) / dtProductDetail.Rows.Count);
							Application.DoEvents();

							try
							{
								GetConnectionString(dr, ref sConnectionString);
								myConnection.ConnectionString = sConnectionString;
								myConnection.Open();
								Application.DoEvents();
								// A ']' in the name is doubled so it stays inside the bracketed
								// identifier. The target file goes in as a parameter. WITH INIT
								// overwrites any backup sets already in that file.
								sQuery = "BACKUP DATABASE [" + dr["DatabaseName"].ToString().Replace("]", "]]") + "] to disk = @disk with init";
								mySqlCmd = myConnection.CreateCommand();
								mySqlCmd.CommandText = sQuery;
								mySqlCmd.Parameters.AddWithValue("@disk", txtPath.Text + @"\" + sFile);
								// Zero means no command timeout, so a large database is not cut
								// off mid-backup.
								mySqlCmd.CommandTimeout = 0;
								mySqlCmd.ExecuteNonQuery();
								myConnection.Close();

								Application.DoEvents();

								LogMessage(rm.GetObject("msgBackUp").ToString() + " " + dr["ProductText"].ToString() + " (" +
									dr["DatabaseName"].ToString() + ") " + rm.GetObject("msgDoneSuccessfully").ToString());
								bExecuted = true;
							}
							catch (SqlException sqlE)
							{
								// Errors 911 and 3201 get their own localized text. Any other
								// error shows the server's message. All three end the whole run.
								switch (sqlE.Number)
								{
									case 911:
										LogError(rm.GetObject("msgDatabase").ToString() + " " + dr["ProductText"].ToString() + " (" +
											dr["DatabaseName"].ToString() + ") " + rm.GetObject("msgNoExist").ToString());
										bExecuted = true;
										break;
									case 3201:
										LogError(rm.GetObject("msgPermission").ToString());
										bExecuted = true;
										break;
									default:
										LogError(sqlE.Message);
										bExecuted = true;
										break;
								}
								if (myConnection.State != ConnectionState.Closed)
								{
									myConnection.Close();
									Application.DoEvents();
								}

								return false;
							}

							Application.DoEvents();
						}

						if (!bExecuted)
						{
							LogError("Can not backup " + dr["ProductTitle"] + " (" + dr["DatabaseName"] + "), Please try again.");
						}
					}
				}

				// Set directly, because the skipped increments can leave the bar short of full.
				prgBackUp.Value = 100;
				LogMessage("\n" + rm.GetObject("msgBackUpEnd").ToString());
				// Keeps the finished log on screen for two seconds before the caller closes the
				// form.
				Thread.Sleep(2000);
				return true;
			}
			catch (Exception e)
			{
				LogError(e.Message);
				if (myConnection.State != ConnectionState.Closed)
				{
					myConnection.Close();
					Application.DoEvents();
				}
				return false;
			}

		}

		/// <summary>
		/// Fills the string only for the "Microsoft SQL Server" source with the "Data Provider for
		/// SQL Server" provider. The string always targets master, uses SQL or Windows login
		/// according to the row, and sets a 30-second connect timeout. Other values clear the
		/// string and write the reason into the row's Status. Exceptions are swallowed and give
		/// false.
		/// </summary>
		public bool GetConnectionString(DataRow drData, ref string sConnectionString)
		{
			bool bGetConnectionString = false;

			try
			{
				switch (drData["DataSource"].ToString().Trim())
				{
					case "Microsoft SQL Server":
						switch (drData["DataProvider"].ToString().Trim())
						{
							case "Data Provider for SQL Server":
								sConnectionString = "Server=" + drData["ServerName"].ToString().Trim() + ";Database=master;";
								if (!(bool)drData["UseWindowsAthentication"])
								{
									sConnectionString += "User=" + drData["UserName"].ToString().Trim() + ";Password=" +
										drData["Password"].ToString().Trim() + ";";
									sConnectionString += "Integrated Security=False;";
								}
								else
								{
									sConnectionString += "Integrated Security=True;";
								}
								sConnectionString += "Connect Timeout = 30;";
								bGetConnectionString = true;
								break;
							default:
								bGetConnectionString = false;
								sConnectionString = "";
								drData["Status"] = enDatabaseConnectionResponse.ProviderIsNotValid;
								break;
						}
						break;
					default:
						bGetConnectionString = false;
						sConnectionString = "";
						drData["Status"] = enDatabaseConnectionResponse.DataSourceIsNotValid;
						break;
				}
			}
			catch
			{
			}

			return bGetConnectionString;
		}

		/// <summary>
		/// Sets DatabaseName from the Product value. Products not listed keep whatever name the row
		/// already has, and CalviTroDevicesConsole gets an empty name.
		/// </summary>
		private void DatabasesList()
		{
			foreach (DataRow dr in dtProductDetail.Rows)
			{
				switch (dr["Product"].ToString().Trim())
				{
					case "AccessLevelManagement":
						dr["DatabaseName"] = "dbSecurityData";
						break;
					case "BaseInformationManagement":
						dr["DatabaseName"] = "dbGeneralData";
						break;
					case "CustomerManagement":
						dr["DatabaseName"] = "dbCustomer";
						break;
					case "InOutControlManagement":
						dr["DatabaseName"] = "dbInOutControlManagement";
						break;
					case "GuardAndPatrolManagement":
						dr["DatabaseName"] = "dbGuardAndPatrol";
						break;
					case "CalviTroDevicesConsole":
						dr["DatabaseName"] = "";
						break;
					case "PayManagement":
						dr["DatabaseName"] = "dbPay";
						break;
					case "PersonnelManagement":
						dr["DatabaseName"] = "dbPersonnel";
						break;
				}
			}
		}

		#endregion Database Methods 

		#region LogError (1) 

		/// <summary>
		/// Wraps each error in rules of # signs with a running number, scrolls the log to it, and
		/// pumps messages so it shows during a long backup.
		/// </summary>
		private void LogError(string sMessage)
		{
			nErrorCounter++;
			rtbLogMessage.AppendText("###############################################\n");
			rtbLogMessage.AppendText(rm.GetObject("msgError").ToString() + "(" + nErrorCounter.ToString() + ") -- \n");
			rtbLogMessage.AppendText(sMessage);
			rtbLogMessage.AppendText("\n###############################################\n");
			rtbLogMessage.ScrollToCaret();
			Application.DoEvents();
		}

		#endregion LogError 

		#region LogMessage (1) 

		private void LogMessage(string sMessage)
		{
			rtbLogMessage.AppendText(sMessage);
			rtbLogMessage.AppendText("\n");
			rtbLogMessage.ScrollToCaret();
			Application.DoEvents();
		}

		#endregion LogMessage 

		#region Progress 

		private void InitializeProgress(int nMaximum)
		{
			prgBackUp.Minimum = 0;
			prgBackUp.Maximum = nMaximum;
			prgBackUp.Value = 0;
		}

		/// <summary>
		/// Adds to the current value but never past Maximum. A step that would overflow is dropped
		/// whole instead of being clamped.
		/// </summary>
		private void ProgressIncrement(int value)
		{
			if (prgBackUp.Value + value <= prgBackUp.Maximum)
			{
				prgBackUp.Value += value;
			}
			Application.DoEvents();
		}

		private void Progress1Message(string sMessage)
		{
		}

		/// <summary>
		/// Same reset as InitializeProgress: range 0 to nMaximum and value 0.
		/// </summary>
		private void Progress1Init(int nMaximum)
		{
			prgBackUp.Minimum = 0;
			prgBackUp.Maximum = nMaximum;
			prgBackUp.Value = 0;
		}

		#endregion Progress 

		#region UpdateLayoutResource (1) 

		/// <summary>
		/// Keys must match control names exactly, because case matching is turned off. If one
		/// lookup throws, the remaining controls keep their designer text.
		/// </summary>
		private void UpdateLayoutResource()
		{
			rm.IgnoreCase = false;
			try
			{
				this.Text = rm.GetString(this.Name);
				lblExit.Text = rm.GetString(lblExit.Name);
				btnYes.Text = rm.GetString(btnYes.Name);
				btnNo.Text = rm.GetString(btnNo.Name);
				btnBackUp.Text = rm.GetString(btnBackUp.Name);
				grpBackUpPath.Text = rm.GetString(grpBackUpPath.Name);
				btnCancel.Text = rm.GetString(btnCancel.Name);
				btnBackUpExit.Text = rm.GetString(btnBackUpExit.Name);
			}
			catch
			{
			}
		}

		#endregion UpdateLayoutResource 

		#region ProgressIncrement 

		private void Progress1Increment()
		{
			if (prgBackUp.Value + 1 <= prgBackUp.Maximum)
			{
				prgBackUp.Value += 1;
			}
			Application.DoEvents();
		}

		/// <summary>
		/// Sets an absolute value rather than adding one. Values above Maximum are ignored.
		/// </summary>
		private void Progress1Increment(int nValue)
		{
			if (nValue <= prgBackUp.Maximum)
			{
				prgBackUp.Value = nValue;
			}
			Application.DoEvents();
		}

		#endregion ProgressIncrement 

		#region Windows Form Designer generated methods 

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
    {
			this.pnlExit = new System.Windows.Forms.Panel();
			this.tlpExit = new System.Windows.Forms.TableLayoutPanel();
			this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
			this.btnBackUp = new System.Windows.Forms.Button();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.tlpMessage = new System.Windows.Forms.TableLayoutPanel();
			this.lblExit = new System.Windows.Forms.Label();
			this.picMessage = new System.Windows.Forms.PictureBox();
			this.pnlBackUp = new System.Windows.Forms.Panel();
			this.tlpBackUp = new System.Windows.Forms.TableLayoutPanel();
			this.tlpBackUpButtons = new System.Windows.Forms.TableLayoutPanel();
			this.btnBackUpExit = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpBackUpPath = new System.Windows.Forms.GroupBox();
			this.tlpPath = new System.Windows.Forms.TableLayoutPanel();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.btnPath = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.prgBackUp = new System.Windows.Forms.ProgressBar();
			this.rtbLogMessage = new System.Windows.Forms.RichTextBox();
			this.pnlExit.SuspendLayout();
			this.tlpExit.SuspendLayout();
			this.tlpButtons.SuspendLayout();
			this.tlpMessage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picMessage)).BeginInit();
			this.pnlBackUp.SuspendLayout();
			this.tlpBackUp.SuspendLayout();
			this.tlpBackUpButtons.SuspendLayout();
			this.grpBackUpPath.SuspendLayout();
			this.tlpPath.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlExit
			// 
			this.pnlExit.Controls.Add(this.tlpExit);
			this.pnlExit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlExit.Location = new System.Drawing.Point(0, 0);
			this.pnlExit.Name = "pnlExit";
			this.pnlExit.Size = new System.Drawing.Size(412, 162);
			this.pnlExit.TabIndex = 0;
			// 
			// tlpExit
			// 
			this.tlpExit.ColumnCount = 3;
			this.tlpExit.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpExit.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpExit.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tlpExit.Controls.Add(this.tlpButtons, 1, 1);
			this.tlpExit.Controls.Add(this.tlpMessage, 1, 0);
			this.tlpExit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpExit.Location = new System.Drawing.Point(0, 0);
			this.tlpExit.Name = "tlpExit";
			this.tlpExit.RowCount = 2;
			this.tlpExit.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 56.70732F));
			this.tlpExit.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 43.29268F));
			this.tlpExit.Size = new System.Drawing.Size(412, 162);
			this.tlpExit.TabIndex = 0;
			// 
			// tlpButtons
			// 
			this.tlpButtons.ColumnCount = 5;
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpButtons.Controls.Add(this.btnBackUp, 4, 1);
			this.tlpButtons.Controls.Add(this.btnYes, 0, 1);
			this.tlpButtons.Controls.Add(this.btnNo, 2, 1);
			this.tlpButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpButtons.Location = new System.Drawing.Point(23, 94);
			this.tlpButtons.Name = "tlpButtons";
			this.tlpButtons.RowCount = 3;
			this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.tlpButtons.Size = new System.Drawing.Size(376, 65);
			this.tlpButtons.TabIndex = 1;
			// 
			// btnBackUp
			// 
			this.btnBackUp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnBackUp.Location = new System.Drawing.Point(211, 32);
			this.btnBackUp.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.btnBackUp.Name = "btnBackUp";
			this.btnBackUp.Size = new System.Drawing.Size(162, 26);
			this.btnBackUp.TabIndex = 0;
			this.btnBackUp.Text = "Back Up and Exit";
			this.btnBackUp.UseVisualStyleBackColor = true;
			this.btnBackUp.Click += new System.EventHandler(this.btnBackUp_Click);
			// 
			// btnYes
			// 
			this.btnYes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnYes.Location = new System.Drawing.Point(3, 32);
			this.btnYes.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(78, 26);
			this.btnYes.TabIndex = 1;
			this.btnYes.Text = "Yes";
			this.btnYes.UseVisualStyleBackColor = true;
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			// 
			// btnNo
			// 
			this.btnNo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnNo.Location = new System.Drawing.Point(107, 32);
			this.btnNo.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(78, 26);
			this.btnNo.TabIndex = 2;
			this.btnNo.Text = "No";
			this.btnNo.UseVisualStyleBackColor = true;
			this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
			// 
			// tlpMessage
			// 
			this.tlpMessage.ColumnCount = 2;
			this.tlpMessage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
			this.tlpMessage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
			this.tlpMessage.Controls.Add(this.lblExit, 0, 1);
			this.tlpMessage.Controls.Add(this.picMessage, 1, 1);
			this.tlpMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpMessage.Location = new System.Drawing.Point(23, 3);
			this.tlpMessage.Name = "tlpMessage";
			this.tlpMessage.RowCount = 2;
			this.tlpMessage.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 17F));
			this.tlpMessage.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpMessage.Size = new System.Drawing.Size(376, 85);
			this.tlpMessage.TabIndex = 2;
			// 
			// lblExit
			// 
			this.lblExit.AutoSize = true;
			this.lblExit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblExit.Location = new System.Drawing.Point(3, 17);
			this.lblExit.Name = "lblExit";
			this.lblExit.Size = new System.Drawing.Size(238, 68);
			this.lblExit.TabIndex = 0;
			this.lblExit.Text = "Are you sure you want to log off?";
			this.lblExit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// picMessage
			// 
			this.picMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picMessage.Image = global::Framework.Properties.Resources.question13;
			this.picMessage.Location = new System.Drawing.Point(252, 25);
			this.picMessage.Margin = new System.Windows.Forms.Padding(8);
			this.picMessage.Name = "picMessage";
			this.picMessage.Size = new System.Drawing.Size(116, 52);
			this.picMessage.TabIndex = 1;
			this.picMessage.TabStop = false;
			// 
			// pnlBackUp
			// 
			this.pnlBackUp.Controls.Add(this.tlpBackUp);
			this.pnlBackUp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBackUp.Location = new System.Drawing.Point(0, 0);
			this.pnlBackUp.Name = "pnlBackUp";
			this.pnlBackUp.Size = new System.Drawing.Size(412, 162);
			this.pnlBackUp.TabIndex = 1;
			this.pnlBackUp.Visible = false;
			// 
			// tlpBackUp
			// 
			this.tlpBackUp.ColumnCount = 3;
			this.tlpBackUp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpBackUp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpBackUp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpBackUp.Controls.Add(this.tlpBackUpButtons, 1, 6);
			this.tlpBackUp.Controls.Add(this.grpBackUpPath, 1, 0);
			this.tlpBackUp.Controls.Add(this.prgBackUp, 1, 2);
			this.tlpBackUp.Controls.Add(this.rtbLogMessage, 1, 4);
			this.tlpBackUp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpBackUp.Location = new System.Drawing.Point(0, 0);
			this.tlpBackUp.Name = "tlpBackUp";
			this.tlpBackUp.RowCount = 7;
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.tlpBackUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38F));
			this.tlpBackUp.Size = new System.Drawing.Size(412, 162);
			this.tlpBackUp.TabIndex = 0;
			// 
			// tlpBackUpButtons
			// 
			this.tlpBackUpButtons.ColumnCount = 3;
			this.tlpBackUpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpBackUpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpBackUpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tlpBackUpButtons.Controls.Add(this.btnBackUpExit, 0, 0);
			this.tlpBackUpButtons.Controls.Add(this.btnCancel, 2, 0);
			this.tlpBackUpButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpBackUpButtons.Location = new System.Drawing.Point(23, 127);
			this.tlpBackUpButtons.Name = "tlpBackUpButtons";
			this.tlpBackUpButtons.RowCount = 2;
			this.tlpBackUpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpBackUpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.tlpBackUpButtons.Size = new System.Drawing.Size(366, 32);
			this.tlpBackUpButtons.TabIndex = 1;
			// 
			// btnBackUpExit
			// 
			this.btnBackUpExit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnBackUpExit.Location = new System.Drawing.Point(3, 1);
			this.btnBackUpExit.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
			this.btnBackUpExit.Name = "btnBackUpExit";
			this.btnBackUpExit.Size = new System.Drawing.Size(167, 25);
			this.btnBackUpExit.TabIndex = 1;
			this.btnBackUpExit.Text = "Back Up And Exit";
			this.btnBackUpExit.UseVisualStyleBackColor = true;
			this.btnBackUpExit.Click += new System.EventHandler(this.btnBackUpExit_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnCancel.Location = new System.Drawing.Point(196, 1);
			this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(167, 25);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// grpBackUpPath
			// 
			this.grpBackUpPath.Controls.Add(this.tlpPath);
			this.grpBackUpPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpBackUpPath.Location = new System.Drawing.Point(23, 3);
			this.grpBackUpPath.Name = "grpBackUpPath";
			this.grpBackUpPath.Size = new System.Drawing.Size(366, 44);
			this.grpBackUpPath.TabIndex = 2;
			this.grpBackUpPath.TabStop = false;
			this.grpBackUpPath.Text = "BackUp Path";
			// 
			// tlpPath
			// 
			this.tlpPath.ColumnCount = 2;
			this.tlpPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tlpPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpPath.Controls.Add(this.txtPath, 0, 0);
			this.tlpPath.Controls.Add(this.btnPath, 1, 0);
			this.tlpPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpPath.Location = new System.Drawing.Point(3, 16);
			this.tlpPath.Name = "tlpPath";
			this.tlpPath.RowCount = 1;
			this.tlpPath.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 55.55556F));
			this.tlpPath.Size = new System.Drawing.Size(360, 25);
			this.tlpPath.TabIndex = 0;
			// 
			// txtPath
			// 
			this.txtPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtPath.Enabled = false;
			this.txtPath.Location = new System.Drawing.Point(3, 0);
			this.txtPath.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.txtPath.Name = "txtPath";
			this.txtPath.Size = new System.Drawing.Size(324, 20);
			this.txtPath.TabIndex = 3;
			this.txtPath.TabStop = false;
			// 
			// btnPath
			// 
			this.btnPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnPath.Location = new System.Drawing.Point(330, 0);
			this.btnPath.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.btnPath.Name = "btnPath";
			this.btnPath.Size = new System.Drawing.Size(30, 22);
			this.btnPath.TabIndex = 2;
			this.btnPath.Text = "...";
			this.btnPath.UseVisualStyleBackColor = true;
			this.btnPath.Click += new System.EventHandler(this.btnPath_Click);
			// 
			// prgBackUp
			// 
			this.prgBackUp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.prgBackUp.Location = new System.Drawing.Point(23, 58);
			this.prgBackUp.Name = "prgBackUp";
			this.prgBackUp.Size = new System.Drawing.Size(366, 24);
			this.prgBackUp.TabIndex = 3;
			// 
			// rtbLogMessage
			// 
			this.rtbLogMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtbLogMessage.Enabled = false;
			this.rtbLogMessage.Location = new System.Drawing.Point(23, 93);
			this.rtbLogMessage.Name = "rtbLogMessage";
			this.rtbLogMessage.Size = new System.Drawing.Size(366, 23);
			this.rtbLogMessage.TabIndex = 4;
			this.rtbLogMessage.TabStop = false;
			this.rtbLogMessage.Text = "";
			// 
			// frmExit
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(412, 162);
			this.Controls.Add(this.pnlBackUp);
			this.Controls.Add(this.pnlExit);
			this.Location = new System.Drawing.Point(350, 350);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmExit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Exit";
			this.pnlExit.ResumeLayout(false);
			this.tlpExit.ResumeLayout(false);
			this.tlpButtons.ResumeLayout(false);
			this.tlpMessage.ResumeLayout(false);
			this.tlpMessage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picMessage)).EndInit();
			this.pnlBackUp.ResumeLayout(false);
			this.tlpBackUp.ResumeLayout(false);
			this.tlpBackUpButtons.ResumeLayout(false);
			this.grpBackUpPath.ResumeLayout(false);
			this.tlpPath.ResumeLayout(false);
			this.tlpPath.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion Windows Form Designer generated methods 

    #endregion Methods 

    #region Events handlers 

    /// <summary>
    /// Switches to the backup panel and proposes a default folder: the startup path with its last
    /// 19 characters removed, followed by the Backup folder. StartupPath must be at least 19
    /// characters long or Substring throws.
    /// </summary>
    private void btnBackUp_Click(object sender, System.EventArgs e)
		{
			this.Height = 300;
			dlgResult = dialogRslt.BackUp;
			txtPath.Text = System.Windows.Forms.Application.StartupPath.Substring(0, Application.StartupPath.Length - 19)
				+ "\\Database Installation Wizard\\Backup\\";
			rtbLogMessage.Text = "";
			prgBackUp.Value = 0;
			pnlExit.Visible = false;
			pnlBackUp.Visible = true;
			btnBackUpExit.Focus();
		}

		private void btnBackUpExit_Click(object sender, System.EventArgs e)
		{
			// The backup calls DoEvents, so its buttons stay disabled until it ends.
			tlpBackUpButtons.Enabled = false;
			// Must run first, because the backup reads DatabaseName from each row.
			DatabasesList();
			if (DoBackupDatabases())
			{
				// The form closes only after a successful backup. On failure the buttons come back
				// so the user can change the folder and retry.
				this.Close();
			}
			else
			{
				tlpBackUpButtons.Enabled = true;
			}
		}

		/// <summary>
		/// Returns to the first panel without closing. dlgResult stays Cancel unless another button
		/// is pressed later.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Height = 200;
			dlgResult = dialogRslt.Cancel;
			pnlBackUp.Visible = false;
			pnlExit.Visible = true;
		}

		private void btnNo_Click(object sender, System.EventArgs e)
		{
			dlgResult = dialogRslt.No;
			this.Close();
		}

		private void btnPath_Click(object sender, System.EventArgs e)
		{
			// Starts the folder dialog at the current path and changes the path only on OK,
			// because the path box itself is disabled.
			folderBrowserDialog1.SelectedPath = txtPath.Text;
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				txtPath.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		private void btnYes_Click(object sender, System.EventArgs e)
		{
			dlgResult = dialogRslt.Yes;
			this.Close();
		}

    #endregion Events handlers 

    #region Properties (2)
        /// <summary>
        /// Gives callers the two panels so they can show or hide either one.
        /// </summary>
        public Panel panelBackUp
        {
            get { return pnlBackUp; }
        }

        public Panel panelExit
        {
            get { return pnlExit; }
        }

    #endregion Properties 
  
	}
}
