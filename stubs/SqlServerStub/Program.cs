// Stand-in for SQL Server, for running GenericPrincipalApp where no SQL Server can be had.
// A small TDS listener on 127.0.0.1:1433 that answers PRELOGIN (no encryption), LOGIN7 (any login)
// and the RPC calls CheckLogin and GetRoles by the rules of GenericPrincipalApp.sql, over the users
// in the file named by its argument: one line a user, "id<TAB>name<TAB>password<TAB>role,role".
// No SQL batches, no TLS, no other procedure: anything else closes the connection.
namespace SqlServerStub
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;

	public class Program
	{
		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private static string[][] _users;

		public static void Main(string[] args)
		{
			_users = File.ReadAllLines(args[0]).Select(line => line.Split('\t')).ToArray();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
			listener.Start();
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)).Start();
			}
		}

		private static void Serve(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				byte type;
				byte[] message;
				while ((message = Receive(stream, out type)) != null)
				{
					MemoryStream reply = new MemoryStream();
					BinaryWriter writer = new BinaryWriter(reply);
					if (type == 0x12)
						// PRELOGIN: VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported).
						writer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
					else if (type == 0x10)
					{
						// LOGIN7: ENVCHANGE (collation), LOGINACK (TDS 7.4), DONE.
						writer.Write((byte)0xE3); writer.Write((ushort)8); writer.Write((byte)7);
						writer.Write((byte)5); writer.Write(Collation); writer.Write((byte)0);
						writer.Write((byte)0xAD); writer.Write((ushort)(10 + 2 * "SqlServerStub".Length));
						writer.Write((byte)1); writer.Write(new byte[] { 0x74, 0, 0, 4 });
						WriteName(writer, "SqlServerStub"); writer.Write(new byte[] { 15, 0, 0, 0 });
						WriteDone(writer, 0xFD, 0, 0);
					}
					else if (type != 0x03 || !Call(message, writer))
						return;
					Send(stream, reply.ToArray());
				}
			}
		}

		// RPC: reads the procedure's name and its NVARCHAR parameters, then answers as the schema says.
		private static bool Call(byte[] message, BinaryWriter writer)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(message));
			reader.ReadBytes(reader.ReadInt32() - 4);
			string procedure = Encoding.Unicode.GetString(reader.ReadBytes(2 * reader.ReadUInt16()));
			reader.ReadUInt16();
			string userName = null, password = null;
			while (reader.BaseStream.Position < message.Length)
			{
				string name = Encoding.Unicode.GetString(reader.ReadBytes(2 * reader.ReadByte()));
				reader.ReadByte();
				if (reader.ReadByte() != 0xE7)
				{
					// INTN: size, then a length and that many bytes.
					reader.ReadByte();
					reader.ReadBytes(reader.ReadByte());
					continue;
				}
				reader.ReadBytes(7);
				int length = reader.ReadUInt16();
				string value = length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
				if (name == "@UserName")
					userName = value;
				else if (name == "@Password")
					password = value;
			}
			string[] user = _users.FirstOrDefault(fields => fields[1] == userName && fields[2] == password);

			if (procedure == "CheckLogin")
			{
				// RETURNVALUE @UserID, bigint: the user's id or -1.
				writer.Write((byte)0xAC); writer.Write((ushort)2); WriteName(writer, "@UserID");
				writer.Write((byte)1); writer.Write(0); writer.Write((ushort)1);
				writer.Write((byte)0x26); writer.Write((byte)8); writer.Write((byte)8);
				writer.Write(user == null ? -1L : long.Parse(user[0]));
			}
			else if (procedure == "GetRoles")
			{
				// COLMETADATA (RoleName nvarchar(50)), a ROW per role, DONEINPROC with the count.
				string[] roles = user == null ? new string[0] : user[3].Split(',');
				writer.Write((byte)0x81); writer.Write((ushort)1); writer.Write(0); writer.Write((ushort)1);
				writer.Write((byte)0xE7); writer.Write((ushort)100); writer.Write(Collation);
				WriteName(writer, "RoleName");
				foreach (string role in roles)
				{
					writer.Write((byte)0xD1); writer.Write((ushort)(2 * role.Length));
					writer.Write(Encoding.Unicode.GetBytes(role));
				}
				WriteDone(writer, 0xFF, 0x10, roles.Length);
			}
			else
				return false;
			WriteDone(writer, 0xFE, 0, 0);
			return true;
		}

		private static void WriteName(BinaryWriter writer, string name)
		{
			writer.Write((byte)name.Length);
			writer.Write(Encoding.Unicode.GetBytes(name));
		}

		private static void WriteDone(BinaryWriter writer, byte token, ushort status, long count)
		{
			writer.Write(token); writer.Write(status); writer.Write((ushort)0xC1); writer.Write(count);
		}

		// Reads one message (packets up to the one whose status marks its end); null when the client has gone.
		private static byte[] Receive(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header;
			do
			{
				header = ReadFully(stream, 8);
				byte[] data = header == null ? null : ReadFully(stream, (header[2] << 8 | header[3]) - 8);
				if (data == null)
				{
					type = 0;
					return null;
				}
				message.Write(data, 0, data.Length);
			} while ((header[1] & 0x01) == 0);
			type = header[0];
			return message.ToArray();
		}

		private static byte[] ReadFully(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			for (int offset = 0, read; offset < count; offset += read)
				if ((read = stream.Read(buffer, offset, count - offset)) == 0)
					return null;
			return buffer;
		}

		// Sends a reply as one tabular-result packet.
		private static void Send(Stream stream, byte[] data)
		{
			int length = data.Length + 8;
			stream.Write(new byte[] { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
			stream.Write(data, 0, data.Length);
		}
	}
}
