// Stand-in for the Zlib plug-in's DeflateStream: handed on to System.IO.Compression. The game's one call
// passes false as the third argument: a raw deflate stream with no header.
using System.IO;

namespace Zlib
{
	public enum CompressionMode { Compress }

	public class DeflateStream : System.IO.Compression.DeflateStream
	{
		public DeflateStream(Stream stream, CompressionMode mode, bool header, bool leaveOpen)
			: base(stream, System.IO.Compression.CompressionMode.Compress, leaveOpen)
		{
		}
	}
}
