/*
 * Tests frmExit on the test thread the way its caller uses it. Helpers build the product table,
 * add rows, show the form without blocking and click buttons, pumping messages with
 * Application.DoEvents so the handlers run before the assertions. The tests cover the localized
 * texts under fa-IR, the Yes and No results, the backup panel, error numbering and
 * GetConnectionString. CollectionBehavior turns off parallel runs across the assembly, so no two
 * tests run at the same time.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DatabaseManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Framework.Tests
{
	/// <summary>
	/// Drives the real dialog as its caller does: a dtProductDetail, Show(), then its buttons.
	/// </summary>
	public class frmExitTests
	{
		#region Helpers 

		/// <summary>
		/// Same schema as the example program, with the two typed bool columns last.
		/// </summary>
		internal static DataTable ProductTable()
		{
			DataTable dt = new DataTable();
			foreach (string sColumn in new[] { "Product", "ProductText", "ProductTitle", "DatabaseName", "DataSource", "DataProvider",
				"ServerName", "UserName", "Password", "Status" })
			{
				dt.Columns.Add(sColumn);
			}
			dt.Columns.Add("Login", typeof(bool));
			dt.Columns.Add("UseWindowsAthentication", typeof(bool));
			return dt;
		}

		internal static DataRow AddProduct(DataTable dt, string sProduct, bool bLogin, string sServerName, string sPassword)
		{
			DataRow dr = dt.Rows.Add();
			dr["Product"] = sProduct;
			// Drops "Management", so PayManagement gives "Pay", which the log shows as "Pay
			// (dbPay)". DatabaseName and Status stay DBNull.
			dr["ProductText"] = sProduct.Replace("Management", "");
			dr["ProductTitle"] = sProduct;
			dr["Login"] = bLogin;
			dr["DataSource"] = "Microsoft SQL Server";
			dr["DataProvider"] = "Data Provider for SQL Server";
			dr["ServerName"] = sServerName;
			dr["UseWindowsAthentication"] = false;
			dr["UserName"] = "sa";
			dr["Password"] = sPassword;
			return dr;
		}

		internal static frmExit ShowExit(DataTable dt)
		{
			frmExit frm = new frmExit();
			frm.dtProductDetail = dt;
			// Show, unlike ShowDialog, returns at once and leaves the test in control; DoEvents
			// lets the pending load messages run.
			frm.Show();
			Application.DoEvents();
			return frm;
		}

		internal static T Find<T>(Form frm, string sName) where T : Control
		{
			// searchAllChildren true reaches controls inside panels and group boxes; [0] throws if
			// no control has the name.
			return (T)frm.Controls.Find(sName, true)[0];
		}

		internal static void Click(Form frm, string sName)
		{
			// PerformClick runs the handler, and DoEvents processes the messages it queued, such
			// as a close.
			Find<Button>(frm, sName).PerformClick();
			Application.DoEvents();
		}

		internal static string Text(string sKey)
		{
			return frmExit.rm.GetString(sKey);
		}

		#endregion Helpers 

		[Fact]
		public void ShowsResourceTextsImageAndRightToLeftUnderFarsi()
		{
			// Only construction and Show run under fa-IR; finally restores the culture before the
			// assertions, so a failing test cannot leave it set.
			CultureInfo ciOld = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fa-IR");
			frmExit frm;
			try
			{
				frm = ShowExit(ProductTable());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = ciOld;
			}

			Assert.Equal(Text("frmExit"), frm.Text);
			foreach (string sName in new[] { "lblExit", "btnYes", "btnNo", "btnBackUp", "grpBackUpPath", "btnCancel", "btnBackUpExit" })
			{
				Assert.NotEmpty(Text(sName));
				Assert.Equal(Text(sName), Find<Control>(frm, sName).Text);
			}
			Assert.NotNull(Find<PictureBox>(frm, "picMessage").Image);
			Assert.Equal(RightToLeft.Yes, frm.RightToLeft);
			// The form is right-to-left, but the path box stays left-to-right.
			Assert.Equal(RightToLeft.No, Find<TextBox>(frm, "txtPath").RightToLeft);
			frm.Close();
		}

		[Fact]
		public void YesAndNoCloseWithTheirResult()
		{
			frmExit frmYes = ShowExit(ProductTable());
			Click(frmYes, "btnYes");
			Assert.Equal(dialogRslt.Yes, frmYes.dlgResult);
			Assert.True(frmYes.IsDisposed);

			frmExit frmNo = ShowExit(ProductTable());
			Click(frmNo, "btnNo");
			Assert.Equal(dialogRslt.No, frmNo.dlgResult);
			Assert.True(frmNo.IsDisposed);

			// Closing without pressing a button leaves dlgResult at No.
			frmExit frmClosed = ShowExit(ProductTable());
			frmClosed.Close();
			Assert.Equal(dialogRslt.No, frmClosed.dlgResult);
		}

		[Fact]
		public void BackUpShowsThePanelWithTheDefaultFolderAndCancelGoesBack()
		{
			frmExit frm = ShowExit(ProductTable());
			Click(frm, "btnBackUp");
			Assert.Equal(dialogRslt.BackUp, frm.dlgResult);
			Assert.True(frm.panelBackUp.Visible);
			Assert.False(frm.panelExit.Visible);
			// The backup panel makes the form 300 high; Cancel returns it to 200.
			Assert.Equal(300, frm.Height);
			// Expected default folder: StartupPath with its last 19 characters cut off, plus the
			// Database Installation Wizard's Backup folder and a trailing backslash.
			Assert.Equal(Application.StartupPath.Substring(0, Application.StartupPath.Length - 19) + @"\Database Installation Wizard\Backup\",
				Find<TextBox>(frm, "txtPath").Text);

			Click(frm, "btnCancel");
			Assert.Equal(dialogRslt.Cancel, frm.dlgResult);
			Assert.True(frm.panelExit.Visible);
			Assert.False(frm.panelBackUp.Visible);
			Assert.Equal(200, frm.Height);
			frm.Close();
		}

		[Fact]
		public void BackUpAndExitLogsNumberedErrorsForAMissingFolderAndAnotherDataSource()
		{
			DataTable dt = ProductTable();
			DataRow dr = AddProduct(dt, "PayManagement", true, "127.0.0.1", "secret");
			// A data source other than SQL Server, so no connection is attempted.
			dr["DataSource"] = "Oracle";
			frmExit frm = ShowExit(dt);
			Click(frm, "btnBackUp");
			RichTextBox rtbLog = Find<RichTextBox>(frm, "rtbLogMessage");

			// A folder that does not exist fails the path check and logs error 1.
			Find<TextBox>(frm, "txtPath").Text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Click(frm, "btnBackUpExit");
			Assert.Contains(Text("msgError") + "(1) -- \n" + Text("msgBackUpPath"), rtbLog.Text);

			// An existing folder passes the path check; the connection string then fails, the
			// error counter goes on to 2, and Status records DataSourceIsNotValid.
			Find<TextBox>(frm, "txtPath").Text = Path.GetTempPath();
			Click(frm, "btnBackUpExit");
			Assert.Contains(Text("msgError") + "(2) -- \n" + Text("msgConnection"), rtbLog.Text);
			Assert.Equal(enDatabaseConnectionResponse.DataSourceIsNotValid.ToString(), dr["Status"].ToString());
			Assert.False(frm.IsDisposed);
			frm.Close();
		}

		[Fact]
		public void GetConnectionStringForSqlLoginWindowsAuthenticationAndAnUnknownProvider()
		{
			// Never shown: GetConnectionString works on the row alone.
			frmExit frm = new frmExit();
			DataRow dr = AddProduct(ProductTable(), "PayManagement", true, " srv\\SQL ", "secret");
			string sConnectionString = "";

			// A SQL login puts User and Password in the string with Integrated Security=False; the
			// server name is trimmed and Database is master.
			Assert.True(frm.GetConnectionString(dr, ref sConnectionString));
			Assert.Equal("Server=srv\\SQL;Database=master;User=sa;Password=secret;Integrated Security=False;Connect Timeout = 30;", sConnectionString);

			dr["UseWindowsAthentication"] = true;
			Assert.True(frm.GetConnectionString(dr, ref sConnectionString));
			Assert.Equal("Server=srv\\SQL;Database=master;Integrated Security=True;Connect Timeout = 30;", sConnectionString);

			// An unknown provider returns false, clears the ref string and records
			// ProviderIsNotValid in the row's Status.
			dr["DataProvider"] = "OLE DB";
			Assert.False(frm.GetConnectionString(dr, ref sConnectionString));
			Assert.Equal("", sConnectionString);
			Assert.Equal(enDatabaseConnectionResponse.ProviderIsNotValid.ToString(), dr["Status"].ToString());
			frm.Dispose();
		}
	}
}
