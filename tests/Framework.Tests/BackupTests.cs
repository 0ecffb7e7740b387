/*
 * Runs the exit dialog's Back Up And Exit against a real TDS server process on loopback and checks
 * both the files written and the log text. SqlServerFixture creates a temp folder holding two .mdf
 * files, picks a free port, starts SqlServer.exe under mono and waits until it accepts
 * connections. xUnit builds one fixture for the class and disposes it after the last test. Each
 * test builds rows with the frmExitTests helpers, drives the dialog through BackUpAndExit and
 * inspects the target folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Framework.Tests.frmExitTests;

namespace Framework.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with dbPay and dbCustomer.
	/// </summary>
	public sealed class SqlServerFixture : IDisposable
	{
		public readonly string sServerName;
		public readonly string sDatabases = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private readonly Process process;

		public SqlServerFixture()
		{
			Directory.CreateDirectory(sDatabases);
			// The server backs up database name by copying name.mdf byte for byte, so these texts
			// are what the tests later expect in the backup files.
			File.WriteAllText(Path.Combine(sDatabases, "dbPay.mdf"), "pay rows");
			File.WriteAllText(Path.Combine(sDatabases, "dbCustomer.mdf"), "customer rows");

			// Port 0 lets the OS choose a free port; the listener is stopped at once so the server
			// process can bind it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			sServerName = "127.0.0.1," + nPort;

			string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
			// Arguments follow the order the server's Main reads them: port, databases folder,
			// user, password; AddProduct rows use the same user.
			process = Process.Start(new ProcessStartInfo("mono", "\"" + sExe + "\" " + nPort + " \"" + sDatabases + "\" sa secret") { UseShellExecute = false });
			// Tries to connect up to 100 times, 100 ms apart (about 10 seconds); if none succeeds,
			// the constructor returns anyway.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", nPort).Close();
					return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		public void Dispose()
		{
			// Ends the server process, then removes the temp folder with its .mdf files.
			process.Kill();
			Directory.Delete(sDatabases, true);
		}
	}

	public class BackupTests : IClassFixture<SqlServerFixture>
	{
		private readonly SqlServerFixture server;

		public BackupTests(SqlServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// Back Up and Exit, then Back Up And Exit into sFolder; returns the log and the progress as the dialog closes
		/// (closing it here if the backup left it open).
		/// </summary>
		private static string BackUpAndExit(frmExit frm, string sFolder, out int nProgress, out bool bClosed)
		{
			string sLog = null;
			int nClosingProgress = 0;
			// FormClosing is the last point where the log and progress bar still exist; a dialog
			// closed by the backup is already disposed when Click returns.
			frm.FormClosing += (sender, e) =>
			{
				sLog = Find<RichTextBox>(frm, "rtbLogMessage").Text;
				nClosingProgress = Find<ProgressBar>(frm, "prgBackUp").Value;
			};
			// Back Up fills txtPath with the default folder, so the path must be set after this
			// click.
			Click(frm, "btnBackUp");
			Find<TextBox>(frm, "txtPath").Text = sFolder;
			Click(frm, "btnBackUpExit");
			// Tells whether Back Up And Exit closed the dialog itself; if it didn't, Close here
			// still raises FormClosing, so sLog and nProgress are filled either way.
			bClosed = frm.IsDisposed;
			if (!bClosed)
			{
				frm.Close();
			}
			nProgress = nClosingProgress;
			return sLog;
		}

		[Fact]
		public void BacksUpEachLoggedInProductsDatabaseThenCloses()
		{
			// Three logged-in products and one logged out; the assertions expect backups only for
			// PayManagement and CustomerManagement, whose databases have .mdf files.
			DataTable dt = ProductTable();
			AddProduct(dt, "PayManagement", true, server.sServerName, "secret");
			AddProduct(dt, "CustomerManagement", true, server.sServerName, "secret");
			AddProduct(dt, "CalviTroDevicesConsole", true, server.sServerName, "secret");
			AddProduct(dt, "PersonnelManagement", false, server.sServerName, "secret");
			string sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

			int nProgress;
			bool bClosed;
			string sLog = BackUpAndExit(ShowExit(dt), sFolder, out nProgress, out bClosed);

			Assert.True(bClosed);
			Assert.Equal(100, nProgress);
			// Sorting by name puts CustomerManagement first; each name is Product_Database_ then
			// eight digits, an underscore and six digits.
			string[] asFiles = Directory.GetFiles(sFolder).Select(Path.GetFileName).OrderBy(s => s).ToArray();
			Assert.Equal(2, asFiles.Length);
			Assert.Matches(@"^CustomerManagement_dbCustomer_\d{8}_\d{6}$", asFiles[0]);
			Assert.Matches(@"^PayManagement_dbPay_\d{8}_\d{6}$", asFiles[1]);
			// Contents equal to the fixture texts show that each backup came from the right
			// database file.
			Assert.Equal("customer rows", File.ReadAllText(Path.Combine(sFolder, asFiles[0])));
			Assert.Equal("pay rows", File.ReadAllText(Path.Combine(sFolder, asFiles[1])));
			Assert.Contains(Text("msgBackUp") + " Pay (dbPay) " + Text("msgDoneSuccessfully"), sLog);
			Assert.Contains(Text("msgBackUp") + " Customer (dbCustomer) " + Text("msgDoneSuccessfully"), sLog);
			Directory.Delete(sFolder, true);
		}

		public static IEnumerable<object[]> ErrorCases()
		{
			// Each case gives product, whether to target an unwritable folder, password and
			// expected log line: dbSecurityData has no .mdf, /proc refuses the copy, and a wrong
			// password fails the login.
			yield return new object[] { "AccessLevelManagement", false, "secret", Text("msgDatabase") + " AccessLevel (dbSecurityData) " + Text("msgNoExist") };
			yield return new object[] { "PayManagement", true, "secret", Text("msgPermission") };
			yield return new object[] { "PayManagement", false, "wrong", "Login failed for user 'sa'." };
		}

		[Theory]
		[MemberData(nameof(ErrorCases))]
		public void LogsTheServersErrorAndStaysOpen(string sProduct, bool bUnwritableFolder, string sPassword, string sExpected)
		{
			DataTable dt = ProductTable();
			AddProduct(dt, sProduct, true, server.sServerName, sPassword);
			// Even root can't create a file in /proc.
			string sFolder = bUnwritableFolder ? "/proc" : Path.GetTempPath();
			// A snapshot taken before the run; comparing it afterwards shows that no backup file
			// was left behind.
			string[] asBefore = Directory.GetFiles(sFolder);

			int nProgress;
			bool bClosed;
			string sLog = BackUpAndExit(ShowExit(dt), sFolder, out nProgress, out bClosed);

			Assert.False(bClosed);
			// The log numbers its errors from 1 and puts the message on the next line.
			Assert.Contains(Text("msgError") + "(1) -- \n" + sExpected, sLog);
			Assert.Equal(asBefore, Directory.GetFiles(sFolder));
		}
	}
}
