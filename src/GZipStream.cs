using System.IO;
using System.IO.Compression;

namespace Veltalia.Zlib
{
	/// <summary>
	/// Gzip helper used by RestRequest when IsGzipRequest is set.
	/// </summary>
	public class GZipStream
	{
		public static byte[] CompressBuffer(byte[] buffer)
		{
			MemoryStream output = new MemoryStream();
			using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(output, CompressionMode.Compress))
			{
				gzip.Write(buffer, 0, buffer.Length);
			}
			return output.ToArray();
		}
	}
}
