// CHDU device stand-in (a device can't be had here): answers the driver's 8-byte commands on
// standard input and output, behind a pseudo-terminal made by socat. Blocks are kept in
// DIR/memory.bin, so they survive a restart; printed data is appended to DIR/printer.bin.
// Numbers in commands and replies are big-endian, as in BConvert.
// Usage: mono ChduDevice.exe DIR SERIAL
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal static class ChduDevice
{
    private const int FirmwareVersion = 101;
    private static readonly List<KeyValuePair<uint, byte[]>> Blocks = new List<KeyValuePair<uint, byte[]>>();

    private static int Main(string[] args)
    {
        string dir = args[0];
        uint serial = uint.Parse(args[1]);
        string memory = Path.Combine(dir, "memory.bin");
        if (File.Exists(memory))
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(memory)))
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                    Blocks.Add(new KeyValuePair<uint, byte[]>(reader.ReadUInt32(), reader.ReadBytes(reader.ReadUInt16())));
        }
        File.WriteAllText(Path.Combine(dir, "ready"), string.Empty);

        Stream input = Console.OpenStandardInput();
        Stream output = Console.OpenStandardOutput();
        byte[] command;
        while ((command = Read(input, 8)) != null)
        {
            string name = Encoding.ASCII.GetString(command, 0, 2);
            long position = Number(command, 4, 4);
            byte[] reply = new byte[8];
            byte[] data = new byte[0];
            switch (name)
            {
                case "TR":
                    Put(reply, 0, '+', '1');
                    Put(reply, 2, 2, FirmwareVersion);
                    Put(reply, 4, 4, Blocks.Count);
                    break;
                case "Tr":
                    Put(reply, 0, 'T', 'r');
                    Put(reply, 4, 4, serial);
                    break;
                case "RI":
                case "RD":
                    if (position >= Blocks.Count)
                    {
                        Put(reply, 0, 'E', 'R');
                        break;
                    }
                    Put(reply, 0, name[0], name[1]);
                    if (name == "RI")
                    {
                        Put(reply, 4, 4, Blocks[(int)position].Key);
                    }
                    else
                    {
                        data = Blocks[(int)position].Value;
                        Put(reply, 2, 2, data.Length);
                    }
                    break;
                case "DS":
                case "DP":
                    byte[] block = Read(input, (int)Number(command, 2, 2));
                    if (block == null)
                        return 0;
                    uint index = (uint)position;
                    using (BinaryWriter writer = new BinaryWriter(new FileStream(memory, FileMode.Append)))
                    {
                        writer.Write(index);
                        writer.Write((ushort)block.Length);
                        writer.Write(block);
                    }
                    if (name == "DP")
                        using (FileStream printer = new FileStream(Path.Combine(dir, "printer.bin"), FileMode.Append))
                            printer.Write(block, 0, block.Length);
                    Put(reply, 0, name[0], name[1]);
                    Put(reply, 4, 4, Blocks.Count);
                    Blocks.Add(new KeyValuePair<uint, byte[]>(index, block));
                    break;
                case "S2":
                case "VT":
                    reply = command;
                    break;
                default:
                    Put(reply, 0, 'E', 'B');
                    break;
            }
            output.Write(reply, 0, reply.Length);
            output.Write(data, 0, data.Length);
            output.Flush();
        }
        return 0;
    }

    private static byte[] Read(Stream input, int count)
    {
        byte[] buffer = new byte[count];
        for (int read = 0, n; read < count; read += n)
            if ((n = input.Read(buffer, read, count - read)) <= 0)
                return null;
        return buffer;
    }

    private static long Number(byte[] bytes, int start, int count)
    {
        long value = 0;
        for (int i = start; i < start + count; i++)
            value = (value << 8) | bytes[i];
        return value;
    }

    private static void Put(byte[] bytes, int start, int count, long value)
    {
        for (int i = start + count - 1; i >= start; i--, value >>= 8)
            bytes[i] = (byte)value;
    }

    private static void Put(byte[] bytes, int start, char first, char second)
    {
        bytes[start] = (byte)first;
        bytes[start + 1] = (byte)second;
    }
}
