// Stand-in for the app's game server: the blank PNG art and silent Ogg Vorbis audio it serves, made in code.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using OggVorbisEncoder;

namespace RemxServer
{
    public static class Media
    {
        public const int Rate = 22050;
        static readonly ConcurrentDictionary<string, byte[]> cache = new ConcurrentDictionary<string, byte[]>();

        public static byte[] Png(int width, int height)
        {
            return cache.GetOrAdd("png " + width + "x" + height, _ => {
                var raw = new byte[(width * 3 + 1) * height];
                var idat = new MemoryStream();
                using (var z = new ZLibStream(idat, CompressionLevel.Optimal)) z.Write(raw);
                var ihdr = new byte[13];
                BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
                BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
                ihdr[8] = 8; // bit depth
                ihdr[9] = 2; // RGB
                var png = new MemoryStream();
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                Chunk(png, "IHDR", ihdr);
                Chunk(png, "IDAT", idat.ToArray());
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            });
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint c = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++) {
                c ^= b[i];
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(data.Length + 8), ~c);
            s.Write(b);
        }

        /// <summary>Mono 22.05 kHz silence whose Ogg length (last granule position) is the given duration.</summary>
        public static byte[] Ogg(double seconds)
        {
            return cache.GetOrAdd("ogg " + seconds.ToString("R"), _ => {
                var info = VorbisInfo.InitVariableBitRate(1, Rate, 0.5f);
                var ogg = new OggStream(1);
                var output = new MemoryStream();
                ogg.PacketIn(HeaderPacketBuilder.BuildInfoPacket(info));
                ogg.PacketIn(HeaderPacketBuilder.BuildCommentsPacket(new Comments()));
                ogg.PacketIn(HeaderPacketBuilder.BuildBooksPacket(info));
                Flush(ogg, output, true);
                var state = ProcessingState.Create(info);
                // The encoder's last granule position falls short of the input by half a long block.
                int total = (int)Math.Round(seconds * Rate) + info.CodecSetup.BlockSizes[1] / 2;
                var chunk = new[] { new float[4096] };
                for (int done = 0; done < total; done += 4096) {
                    state.WriteData(chunk, Math.Min(4096, total - done), 0);
                    Drain(state, ogg, output);
                }
                state.WriteEndOfStream();
                Drain(state, ogg, output);
                Flush(ogg, output, true);
                return output.ToArray();
            });
        }

        static void Drain(ProcessingState state, OggStream ogg, Stream output)
        {
            OggPacket packet;
            while (!ogg.Finished && state.PacketOut(out packet)) {
                ogg.PacketIn(packet);
                Flush(ogg, output, false);
            }
        }

        static void Flush(OggStream ogg, Stream output, bool force)
        {
            OggPage page;
            while (ogg.PageOut(out page, force)) {
                output.Write(page.Header);
                output.Write(page.Body);
            }
        }
    }
}
