// A stand-in for SQL Server, not the engine: it listens on 127.0.0.1 and speaks just enough TDS for
// Mono's System.Data.SqlClient (PRELOGIN without encryption, LOGIN7 with one SQL login, a SQL batch
// and the RPC call of sp_executesql) to run one statement, BACKUP DATABASE [name] TO DISK = @disk
// WITH INIT, which copies the database's file (name.mdf in the databases folder) to the disk path.
// Usage: SqlServer.exe port databasesFolder user password
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
	internal static class Program
	{
		#region Fields 

		private const byte PRELOGIN = 0x12, LOGIN7 = 0x10, SQLBATCH = 0x01, RPC = 0x03, TABULARRESULT = 0x04;
		private const ushort DONE_ERROR = 0x02;

		private static string sFolder;
		private static string sUser;
		private static string sPassword;

		#endregion Fields 

		#region Methods 

		private static void Main(string[] args)
		{
			sFolder = args[1];
			sUser = args[2];
			sPassword = args[3];

			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0] + ", databases in " + sFolder);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		private static void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					byte nType;
					byte[] abData;
					bool bLoggedIn = false;
					while ((abData = ReadMessage(stream, out nType)) != null)
					{
						if (nType == PRELOGIN)
						{
							// VERSION, ENCRYPTION (ENCRYPT_NOT_SUP: nothing is wrapped in TLS), INSTOPT, MARS.
							WriteMessage(stream, new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
								15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
						}
						else if (nType == LOGIN7)
						{
							bLoggedIn = Login(stream, abData);
							if (!bLoggedIn)
							{
								return;
							}
						}
						else if (bLoggedIn && (nType == SQLBATCH || nType == RPC))
						{
							// Both start with ALL_HEADERS, whose first DWORD is its own length.
							int nPos = BitConverter.ToInt32(abData, 0);
							MemoryStream msReply = new MemoryStream();
							BinaryWriter bw = new BinaryWriter(msReply);
							if (nType == SQLBATCH)
							{
								WriteDone(bw, 0xFD, Execute(bw, Encoding.Unicode.GetString(abData, nPos, abData.Length - nPos), new Dictionary<string, string>()));
							}
							else
							{
								WriteDone(bw, 0xFE, ExecuteRpc(bw, abData, nPos));
							}
							WriteMessage(stream, msReply.ToArray());
						}
					}
				}
				catch (IOException)
				{
				}
			}
		}

		private static bool Login(NetworkStream stream, byte[] abData)
		{
			string sLoginUser = LoginField(abData, 40);
			byte[] abPassword = new byte[BitConverter.ToUInt16(abData, 46) * 2];
			Array.Copy(abData, BitConverter.ToUInt16(abData, 44), abPassword, 0, abPassword.Length);
			// LOGIN7 sends each password byte with its nibbles swapped and XORed with 0xA5.
			for (int i = 0; i < abPassword.Length; i++)
			{
				int n = abPassword[i] ^ 0xA5;
				abPassword[i] = (byte)((n << 4) | (n >> 4));
			}
			string sDatabase = LoginField(abData, 68);
			if (sDatabase == "")
			{
				sDatabase = "master";
			}

			MemoryStream msReply = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(msReply);
			bool bLoggedIn = sLoginUser == sUser && Encoding.Unicode.GetString(abPassword) == sPassword;
			if (bLoggedIn)
			{
				MemoryStream msToken = new MemoryStream();
				BinaryWriter bwToken = new BinaryWriter(msToken);
				// LOGINACK: SQL_TSQL, TDS 7.4 (sent big-endian), the program's name and version.
				bwToken.Write(new byte[] { 1, 0x74, 0, 0, 4 });
				WriteBVarChar(bwToken, "SQL Server stand-in");
				bwToken.Write(new byte[] { 15, 0, 0x07, 0xD0 });
				WriteToken(bw, 0xAD, msToken.ToArray());
				msToken.SetLength(0);
				// ENVCHANGE: the database, then the default collation (Latin1_General, CI_AS).
				bwToken.Write((byte)1);
				WriteBVarChar(bwToken, sDatabase);
				WriteBVarChar(bwToken, "master");
				WriteToken(bw, 0xE3, msToken.ToArray());
				WriteToken(bw, 0xE3, new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
				WriteDone(bw, 0xFD, 0);
			}
			else
			{
				WriteError(bw, 18456, 14, "Login failed for user '" + sLoginUser + "'.");
				WriteDone(bw, 0xFD, DONE_ERROR);
			}
			WriteMessage(stream, msReply.ToArray());
			return bLoggedIn;
		}

		private static string LoginField(byte[] abData, int nOffset)
		{
			return Encoding.Unicode.GetString(abData, BitConverter.ToUInt16(abData, nOffset), BitConverter.ToUInt16(abData, nOffset + 2) * 2);
		}

		/// <summary>
		/// The RPC call of sp_executesql: @stmt, @params and the statement's own parameters, all NVARCHAR.
		/// </summary>
		private static ushort ExecuteRpc(BinaryWriter bw, byte[] abData, int nPos)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(abData, nPos, abData.Length - nPos));
			int nNameLength = br.ReadUInt16();
			// 10 is the procedure id of sp_executesql.
			bool bExecuteSql = nNameLength == 0xFFFF ? br.ReadUInt16() == 10
				: Encoding.Unicode.GetString(br.ReadBytes(nNameLength * 2)) == "sp_executesql";
			br.ReadUInt16();

			List<string> lstValues = new List<string>();
			Dictionary<string, string> dicParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			while (br.BaseStream.Position < br.BaseStream.Length)
			{
				string sName = Encoding.Unicode.GetString(br.ReadBytes(br.ReadByte() * 2));
				br.ReadByte();
				if (br.ReadByte() != 0xE7)
				{
					WriteError(bw, 8016, 16, "The stand-in takes NVARCHAR parameters only.");
					return DONE_ERROR;
				}
				int nMaxLength = br.ReadUInt16();
				br.ReadBytes(5);
				MemoryStream msValue = new MemoryStream();
				if (nMaxLength == 0xFFFF)
				{
					// NVARCHAR(MAX) comes in chunks, ended by one of length 0.
					if (br.ReadUInt64() != ulong.MaxValue)
					{
						for (int nChunk = br.ReadInt32(); nChunk > 0; nChunk = br.ReadInt32())
						{
							msValue.Write(br.ReadBytes(nChunk), 0, nChunk);
						}
					}
				}
				else
				{
					int nLength = br.ReadUInt16();
					if (nLength != 0xFFFF)
					{
						msValue.Write(br.ReadBytes(nLength), 0, nLength);
					}
				}
				string sValue = Encoding.Unicode.GetString(msValue.ToArray());
				lstValues.Add(sValue);
				dicParameters[sName] = sValue;
			}

			if (!bExecuteSql || lstValues.Count == 0)
			{
				WriteError(bw, 2812, 16, "The stand-in runs sp_executesql only.");
				return DONE_ERROR;
			}
			return Execute(bw, lstValues[0], dicParameters);
		}

		/// <summary>
		/// Runs BACKUP DATABASE [name] TO DISK = @disk (or a quoted path) WITH INIT; writes its errors
		/// and returns the status of the DONE token that ends the reply.
		/// </summary>
		private static ushort Execute(BinaryWriter bw, string sStatement, Dictionary<string, string> dicParameters)
		{
			Match match = Regex.Match(sStatement, @"^\s*BACKUP\s+DATABASE\s+\[((?:[^\]]|\]\])+)\]\s+TO\s+DISK\s*=\s*(?:(@\w+)|N?'((?:[^']|'')*)')\s+WITH\s+INIT\s*;?\s*$",
				RegexOptions.IgnoreCase);
			if (!match.Success)
			{
				WriteError(bw, 102, 15, "Incorrect syntax near '" + sStatement.Trim().Split(' ')[0] + "'.");
				return DONE_ERROR;
			}
			string sDatabase = match.Groups[1].Value.Replace("]]", "]");
			string sDisk = match.Groups[3].Value.Replace("''", "'");
			if (match.Groups[2].Success && !dicParameters.TryGetValue(match.Groups[2].Value, out sDisk))
			{
				WriteError(bw, 137, 15, "Must declare the scalar variable \"" + match.Groups[2].Value + "\".");
				return DONE_ERROR;
			}

			string sFile = Path.Combine(sFolder, sDatabase + ".mdf");
			if (!File.Exists(sFile))
			{
				WriteError(bw, 911, 16, "Database '" + sDatabase + "' does not exist. Make sure that the name is entered correctly.");
				return DONE_ERROR;
			}
			try
			{
				// As on the Windows server, "\" separates the folders of the backup device's path.
				File.Copy(sFile, sDisk.Replace('\\', '/'), true);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				WriteError(bw, 3201, 16, "Cannot open backup device '" + sDisk + "'. Operating system error (" + e.Message + ").");
				return DONE_ERROR;
			}
			return 0;
		}

		#endregion Methods 

		#region TDS 

		private static byte[] ReadMessage(Stream stream, out byte nType)
		{
			MemoryStream msMessage = new MemoryStream();
			byte[] abHeader = new byte[8];
			do
			{
				if (!ReadFully(stream, abHeader))
				{
					nType = 0;
					return null;
				}
				byte[] abPacket = new byte[((abHeader[2] << 8) | abHeader[3]) - 8];
				if (!ReadFully(stream, abPacket))
				{
					nType = 0;
					return null;
				}
				msMessage.Write(abPacket, 0, abPacket.Length);
			}
			while ((abHeader[1] & 0x01) == 0);
			nType = abHeader[0];
			return msMessage.ToArray();
		}

		private static bool ReadFully(Stream stream, byte[] abBuffer)
		{
			for (int nRead = 0, n; nRead < abBuffer.Length; nRead += n)
			{
				if ((n = stream.Read(abBuffer, nRead, abBuffer.Length - nRead)) <= 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sends a reply in packets of at most 4096 bytes (the size before any is agreed), the last marked EOM.
		/// </summary>
		private static void WriteMessage(Stream stream, byte[] abData)
		{
			byte nPacket = 1;
			for (int nPos = 0; nPos == 0 || nPos < abData.Length; nPos += 4088, nPacket++)
			{
				int nLength = Math.Min(4088, abData.Length - nPos);
				byte[] abPacket = new byte[nLength + 8];
				abPacket[0] = TABULARRESULT;
				abPacket[1] = (byte)(nPos + nLength >= abData.Length ? 0x01 : 0x00);
				abPacket[2] = (byte)((nLength + 8) >> 8);
				abPacket[3] = (byte)(nLength + 8);
				abPacket[6] = nPacket;
				Array.Copy(abData, nPos, abPacket, 8, nLength);
				stream.Write(abPacket, 0, abPacket.Length);
			}
		}

		private static void WriteToken(BinaryWriter bw, byte nToken, byte[] abBody)
		{
			bw.Write(nToken);
			bw.Write((ushort)abBody.Length);
			bw.Write(abBody);
		}

		private static void WriteBVarChar(BinaryWriter bw, string sValue)
		{
			bw.Write((byte)sValue.Length);
			bw.Write(Encoding.Unicode.GetBytes(sValue));
		}

		private static void WriteError(BinaryWriter bw, int nNumber, byte nClass, string sMessage)
		{
			MemoryStream msToken = new MemoryStream();
			BinaryWriter bwToken = new BinaryWriter(msToken);
			bwToken.Write(nNumber);
			bwToken.Write((byte)1);
			bwToken.Write(nClass);
			bwToken.Write((ushort)sMessage.Length);
			bwToken.Write(Encoding.Unicode.GetBytes(sMessage));
			WriteBVarChar(bwToken, "127.0.0.1");
			WriteBVarChar(bwToken, "");
			bwToken.Write(1);
			WriteToken(bw, 0xAA, msToken.ToArray());
		}

		/// <summary>
		/// DONE (0xFD) ends a batch or the login, DONEPROC (0xFE) an RPC call.
		/// </summary>
		private static void WriteDone(BinaryWriter bw, byte nToken, ushort nStatus)
		{
			bw.Write(nToken);
			bw.Write(nStatus);
			bw.Write((ushort)0);
			bw.Write(0UL);
		}

		#endregion TDS 
	}
}
