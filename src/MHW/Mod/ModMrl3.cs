/*
 * Reads and rewrites a fixed-layout binary file whose only editable parts are its text records.
 * The layout is a 20-byte header, an Int32 record count, a 16-byte block, then count records, then
 * trailing bytes. Each record is a 16-byte head starting with a 4-byte marker, followed by a
 * 256-byte text field. Read must come before SetItem and Save. Save writes the header and trailing
 * bytes back as read and rebuilds every record.
 */
using System;
using System.IO;
using System.Text;

namespace MHW.Mod {
    public class ModMrl3 {
        /// <summary>
        /// Marker bytes expected at the start of each record head and written back by Save.
        /// </summary>
        private readonly byte[] ITEM_HEAD = new byte[] { 0xEB, 0x5D, 0x1F, 0x24 };

        public string[] Items { get; private set; }
        public int Count { get; private set; }

        private byte[] Header;
        private byte[] Header2;
        private byte[] End;

        public void Read(string path) {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader reader = new BinaryReader(stream)) {
                    Header = reader.ReadBytes(20);
                    var cnt = reader.ReadInt32();
                    Count = cnt;
                    Items = new string[cnt];
                    Header2 = reader.ReadBytes(16);
                    for (int i = 0; i < cnt; i++) {
                        var head = reader.ReadBytes(16);
                        // Reading stops at the first record without the marker or a short read.
                        // Items from there on stay null, and all remaining bytes go into End.
                        if (head.Length != 16 || head[0] != ITEM_HEAD[0] || head[1] != ITEM_HEAD[1] || head[2] != ITEM_HEAD[2] || head[3] != ITEM_HEAD[3]) {
                            break;
                        }
                        var value = reader.ReadBytes(256);
                        // Decoded with the platform default encoding, then NUL padding is trimmed
                        // from both ends.
                        Items[i] = Encoding.Default.GetString(value).Trim('\0');
                    }
                    var Length = reader.BaseStream.Length;
                    var Pos = reader.BaseStream.Position;
                    End = reader.ReadBytes(((int)(Length - Pos)));
                }
            }
        }

        /// <summary>
        /// Out-of-range indexes, or a call before Read, are ignored.
        /// </summary>
        public void SetItem(int index, string item) {
            if (Items != null && index>=0 && index< Items.Length) {
                Items[index] = item;
            }
        }

        public void Save(string path) {
            // Without a prior Read there is nothing to write, so the file is left untouched.
            if (Header == null) {
                return;
            }
            if (File.Exists(path)) {
                File.Delete(path);
            }
            using (FileStream stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write)) {
                using (BinaryWriter writer = new BinaryWriter(stream)) {
                    writer.Write(Header);
                    writer.Write(Count);
                    writer.Write(Header2);
                    for (int i = 0; i < Count; i++) {
                        // A null item is written as an empty, all-zero text field.
                        var values = Encoding.Default.GetBytes(Items[i] ?? "");
                        var value = new byte[256];

                        writer.Write(ITEM_HEAD);
                        // Bytes 4 to 15 of each head are written as zeros, not copied from the
                        // file.
                        writer.Write(new byte[12]);
                        // Shorter text is zero-padded to 256 bytes. Text longer than 256 encoded
                        // bytes makes Array.Copy throw.
                        Array.Copy(values, value, values.Length);
                        writer.Write(value);
                    }
                    writer.Write(End);
                }
            }
        }
    }
}
