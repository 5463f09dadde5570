// Stand-in for the Ultima SDK, which no registry here serves: the game's gump and art .mul files,
// read, patched with bitmaps and written back. Formats as the client reads them; entries that are
// not replaced keep their bytes, and replaced ones are added at the end of the data file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Ultima
{
    public static class Files
    {
        internal static string MulPath { get; private set; }

        public static void SetMulPath(string path)
        {
            MulPath = path;
        }
    }

    public static class Gumps
    {
        private static MulPair _gumps;

        public static void Reload()
        {
            _gumps = new MulPair("gumpidx.mul", "gumpart.mul");
        }

        /// <summary>
        /// Each row is a run of (colour, length) pairs; RowOffset counts 4-byte units from the entry start.
        /// </summary>
        public static void ReplaceGump(int index, Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var rows = new List<ushort[]>();
            for (int y = 0; y < height; y++)
            {
                var pairs = new List<ushort>();
                for (int x = 0; x < width;)
                {
                    ushort color = MulPair.ToColor(bitmap.GetPixel(x, y));
                    int run = 1;
                    while (x + run < width && run < ushort.MaxValue && MulPair.ToColor(bitmap.GetPixel(x + run, y)) == color)
                        run++;
                    pairs.Add(color);
                    pairs.Add((ushort)run);
                    x += run;
                }
                rows.Add(pairs.ToArray());
            }

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            int offset = height;
            foreach (var row in rows)
            {
                writer.Write(offset);
                offset += row.Length / 2;
            }
            foreach (var row in rows)
                foreach (var value in row)
                    writer.Write(value);

            _gumps.Replace(index, stream.ToArray(), (width << 16) | height);
        }

        public static void Save(string path)
        {
            _gumps.Save(path);
        }
    }

    public static class Art
    {
        private static MulPair _art;

        public static void Reload()
        {
            _art = new MulPair("artidx.mul", "art.mul");
        }

        /// <summary>
        /// Static N is record 0x4000 + N: a header, the size, a table of row starts in 2-byte units
        /// from the end of the table, then per row {skipped, run, pixels} ended by {0, 0}.
        /// </summary>
        public static void ReplaceStatic(int index, Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var rowStarts = new ushort[height];
            var lines = new List<ushort>();
            for (int y = 0; y < height; y++)
            {
                rowStarts[y] = (ushort)lines.Count;
                int x = 0, end = 0;
                while (x < width)
                {
                    if (bitmap.GetPixel(x, y).A == 0)
                    {
                        x++;
                        continue;
                    }
                    int start = x;
                    while (x < width && bitmap.GetPixel(x, y).A != 0)
                        x++;
                    lines.Add((ushort)(start - end));
                    lines.Add((ushort)(x - start));
                    for (int i = start; i < x; i++)
                        lines.Add(MulPair.ToColor(bitmap.GetPixel(i, y)));
                    end = x;
                }
                lines.Add(0);
                lines.Add(0);
            }

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0);
            writer.Write((ushort)width);
            writer.Write((ushort)height);
            foreach (var start in rowStarts)
                writer.Write(start);
            foreach (var value in lines)
                writer.Write(value);

            _art.Replace(0x4000 + index, stream.ToArray(), 0);
        }

        public static void Save(string path)
        {
            _art.Save(path);
        }
    }

    /// <summary>
    /// An index file of 12-byte records (offset, length, extra) and its data file, as read from the
    /// mul path, with the entries replaced since.
    /// </summary>
    internal class MulPair
    {
        private readonly string _indexName, _dataName;
        private readonly byte[] _index, _data;
        private readonly SortedDictionary<int, Tuple<byte[], int>> _replaced = new SortedDictionary<int, Tuple<byte[], int>>();

        public MulPair(string indexName, string dataName)
        {
            _indexName = indexName;
            _dataName = dataName;
            _index = File.ReadAllBytes(Path.Combine(Files.MulPath, indexName));
            _data = File.ReadAllBytes(Path.Combine(Files.MulPath, dataName));
        }

        /// <summary>
        /// The 15-bit colour of a pixel; 0, transparent, where its alpha is 0.
        /// </summary>
        public static ushort ToColor(Color pixel)
        {
            if (pixel.A == 0)
                return 0;
            return (ushort)(((pixel.R >> 3) << 10) | ((pixel.G >> 3) << 5) | (pixel.B >> 3));
        }

        public void Replace(int index, byte[] entry, int extra)
        {
            _replaced[index] = Tuple.Create(entry, extra);
        }

        public void Save(string path)
        {
            int records = _index.Length / 12;
            foreach (var index in _replaced.Keys)
                records = Math.Max(records, index + 1);

            using (var data = new BinaryWriter(File.Create(Path.Combine(path, _dataName))))
            using (var index = new BinaryWriter(File.Create(Path.Combine(path, _indexName))))
            {
                data.Write(_data);
                for (int i = 0; i < records; i++)
                {
                    if (_replaced.TryGetValue(i, out var entry))
                    {
                        index.Write((int)data.BaseStream.Position);
                        index.Write(entry.Item1.Length);
                        index.Write(entry.Item2);
                        data.Write(entry.Item1);
                    }
                    else if (i < _index.Length / 12)
                    {
                        index.Write(_index, i * 12, 12);
                    }
                    else
                    {
                        index.Write(-1);
                        index.Write(0);
                        index.Write(0);
                    }
                }
            }
        }
    }
}
