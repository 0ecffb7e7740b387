/*
 * Builds the product table the exit dialog reads and fills it with four products on the server
 * named by the first argument. It then shows the dialog modally and prints the dialog's result and
 * each row's database name and status as the dialog left them.
 */
using System;
using System.Data;
using Framework;

namespace ExitDialog
{
	/// <summary>
	/// The caller's part: the logged-in products in dtProductDetail, the exit dialog, then its result.
	/// Usage: ExitDialog.exe serverName (the SQL Server, or its stand-in, that holds the databases)
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			DataTable dtProductDetail = new DataTable();
			// Rows.Add below fills values in column order, so the ten string columns must come
			// first and the two bool columns last.
			foreach (string sColumn in new[] { "Product", "ProductText", "ProductTitle", "DatabaseName", "DataSource", "DataProvider",
				"ServerName", "UserName", "Password", "Status" })
			{
				dtProductDetail.Columns.Add(sColumn);
			}
			dtProductDetail.Columns.Add("Login", typeof(bool));
			dtProductDetail.Columns.Add("UseWindowsAthentication", typeof(bool));

			// Every row needs args[0]; with no argument this line throws IndexOutOfRangeException.
			// DatabaseName and Status start empty.
			dtProductDetail.Rows.Add("PayManagement", "Pay", "Pay Management", "", "Microsoft SQL Server", "Data Provider for SQL Server", args[0], "sa", "secret", "", true, false);
			dtProductDetail.Rows.Add("CustomerManagement", "Customer", "Customer Management", "", "Microsoft SQL Server", "Data Provider for SQL Server", args[0], "sa", "secret", "", true, false);
			dtProductDetail.Rows.Add("CalviTroDevicesConsole", "Devices Console", "Devices Console", "", "Microsoft SQL Server", "Data Provider for SQL Server", args[0], "sa", "secret", "", true, false);
			// Login false marks a product that is not logged in; in BackupTests such a row gets no
			// backup.
			dtProductDetail.Rows.Add("PersonnelManagement", "Personnel", "Personnel Management", "", "Microsoft SQL Server", "Data Provider for SQL Server", args[0], "sa", "secret", "", false, false);

			frmExit frm = new frmExit();
			frm.dtProductDetail = dtProductDetail;
			// ShowDialog blocks until the dialog closes, so the lines after it read its final
			// dlgResult and rows.
			frm.ShowDialog();

			Console.WriteLine("dlgResult: " + frm.dlgResult);
			foreach (DataRow dr in dtProductDetail.Rows)
			{
				Console.WriteLine(dr["Product"] + " | " + dr["DatabaseName"] + " | " + dr["Status"]);
			}
		}
	}
}
