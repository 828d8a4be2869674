// Stand-in for the QuickLZ compressor that Uplink calls: the same two calls, the work handed
// to System.IO.Compression (Deflate). Not QuickLZ's own format; both ends here use this one.
using System.IO;
using System.IO.Compression;

public static class QuickLZ
{
    public static byte[] compress(byte[] source, int level)
    {
        var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, level >= 3 ? CompressionLevel.SmallestSize : CompressionLevel.Fastest))
            deflate.Write(source, 0, source.Length);
        return output.ToArray();
    }

    public static byte[] decompress(byte[] source)
    {
        var output = new MemoryStream();
        using (var deflate = new DeflateStream(new MemoryStream(source), CompressionMode.Decompress))
            deflate.CopyTo(output);
        return output.ToArray();
    }
}
