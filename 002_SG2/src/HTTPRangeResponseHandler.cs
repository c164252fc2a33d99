/*
 * Parses the body of an HTTP 206 response and hands it to subclasses one part at a time. The first
 * buffer checks the status and the Content-Type. A multipart/byteranges body is split at its
 * boundary lines: each part's header lines are parsed, and the data after them is passed on with a
 * running part index. Any other body is a single part with index 0, whose size comes from the
 * Content-Range header. Header lines that are split across buffers wait in a scrap stream until
 * their line feed arrives.
 */
using System;
using System.IO;
using System.Text;
using URLClient;

/*
 * マルチ パートは
 * --BoundaryCode
 * content-type:video/m4v<CRLF>
 * content-range:bytes 1-10/22<CRLF>
 * <CRLF>
 * <Buffer>--BoundaryCode というフォーマット
 * 
 * マルチ パートでない場合は、１つのパート のみ。単純にすべてのバッファを上記の OnDidRecieveChunkData に送る。
 */
public abstract class HTTPRangeResponseHandler : HTTPBufferedResponseHandler
{
	protected bool _init;
	protected bool _isMultipartByteranges;
	protected string _boundary;
	/// <summary>
	/// Together these four flags record how far the current part's headers have been read; once all
	/// four are true, the following bytes are part data.
	/// </summary>
	protected bool _hasBoundary;
	protected bool _hasContentType;
	protected bool _hasContentRange;
	protected bool _hasLastLineFeed;
	
	protected bool _start;
	/// <summary>
	/// Byte length of the current part, taken from its Content-Range, and how many of its bytes
	/// have been passed on so far.
	/// </summary>
	protected ulong _chunkDataSize;
	protected ulong _chunkDataReceivedSize;
	protected int _chunkIndex;
	
	protected MemoryStream _scrapStream;	// chunk 内のヘッダー をしばらくためておくためのメモリストリーム
	protected BinaryWriter _scrapWriter;
	
	/// <summary>
	/// OnDidRecieveData でひとかたまりのデータを受け取った後 呼ばれます。
	/// もし、範囲要求ではない通常のレスポンスの場合、chunkNo:0 で１度だけよびだされる。ヘッダ情報は含まない。
	/// </summary>
	protected abstract void OnDidReceiveChunkData(int chunkIndex, HTTPResponse response, Byte[] buffer, ulong offset, ulong count);
	
	/// <summary>
	/// OnDidReceiveChunkData で指定されたサイズ分受け取った後 呼ばれる。
	/// もし、範囲要求ではない通常のレスポンスの場合、chunkNo:0 で１度だけよびだされる。ヘッダ情報は含まない。
	/// </summary>
	protected abstract void OnCompleteReciveChunkData(int chunkIndex, HTTPResponse response);
	
	protected virtual void OnDidStart(int chunkIndex)
	{
	}
	
	protected virtual void OnProgress(int chunkIndex, ulong receiveDataSize, ulong dataSize)
	{
	}
	
	public HTTPRangeResponseHandler()
	{
		_init = false;
		_isMultipartByteranges = false;
		_boundary = null;
		this.ResetState();
		_chunkIndex = 0;
		
		_scrapStream = new System.IO.MemoryStream ();
		_scrapWriter = new System.IO.BinaryWriter (_scrapStream);
	}

	protected void ResetState()
	{
		_start = false;
		_hasBoundary = false;
		_hasContentType = false;
		_hasContentRange = false;
		_hasLastLineFeed = false;
		
		_chunkDataSize = 0;
		_chunkDataReceivedSize = 0;
	}
	
	protected void SetError (string description)
	{
		_error = new URLClient.Error ("UnityURLClient", (int)URLClient.Error.KnownCode.InvaildParameter, description);
	}
	
	
	protected bool InitReceiveData (HTTPResponse response)
	{
		if (_error != null)
			return false;
		
		if (_init)
			return true;
		
		// response.statusCode check
		if (response.statusCode != 206) {
			// Setting _error means the first check drops every later buffer.
			SetError("Expecting partial content");
			return false;
		}
		String contentType = response.Headers["Content-Type"] ?? string.Empty;
		contentType = contentType.Trim ();
		if (contentType.StartsWith ("multipart/byteranges;")) {
			_isMultipartByteranges = true;
			// For example 'multipart/byteranges; boundary=XYZ' gives '--XYZ', the form a delimiter
			// line takes in the body.
			_boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length);
		} else {
			this.OnDidStart(0);
			string contentRange = response.Headers["Content-Range"] ?? string.Empty;
			if (!String.IsNullOrEmpty(contentRange)) {
				// For example 'bytes 0-99/1000' gives 100; without a Content-Range header the size
				// stays 0.
				_chunkDataSize = this.GetChunkSize(contentRange);
			}
		}
		_init = true;

		return true;
	}
	
	protected static char[] CRLF_CHARS = { '\r', '\n' };
	
	protected override void OnDidReceiveData(HTTPResponse response, byte[] buffer, ulong length)
	{
		if (!InitReceiveData (response))
			return;
		
		if (!_isMultipartByteranges) {
			this.OnDidReceiveChunkData(0, response, buffer, 0, length);
			_chunkDataReceivedSize += length;
			OnProgress (0, _chunkDataReceivedSize, _chunkDataSize);
			// Completion fires only when the running total equals the Content-Range size exactly.
			if (_chunkDataReceivedSize == _chunkDataSize) {
				this.OnCompleteReciveChunkData(0, response);
			}
			return;
		}
		
		// Each pass finds where part data starts, passes on as much of it as the buffer holds, and
		// repeats until the buffer is used up or no data start is found.
		long chunkDataStartOffset = 0;
		for (;;) {
			chunkDataStartOffset = this.GetChunkDataStartOffset (buffer, chunkDataStartOffset, (long)length);
			if (chunkDataStartOffset < 0)	// not found
				break;
			
			if (!_start) {
				OnDidStart(_chunkIndex);
				_start = true;
			}
			
			// Reads the rest of the part, clipped at the buffer end: size 100 with 40 received and
			// data at offset 10 of a 50-byte buffer gives 60, which is clipped to 40.
			ulong readLength = (_chunkDataSize - _chunkDataReceivedSize);
			if ((ulong)(chunkDataStartOffset + (long)readLength) > length) {
				readLength = length - (ulong)chunkDataStartOffset;
			}
			
			if (readLength > 0) {
				this.OnDidReceiveChunkData(_chunkIndex, response, buffer, (ulong)chunkDataStartOffset, readLength);
				chunkDataStartOffset += (long)readLength;
				_chunkDataReceivedSize += readLength;
			}
			
			if (_chunkDataReceivedSize > _chunkDataSize) {
				UnityEngine.Debug.LogError("chunk size error. chunkDataSize:" + _chunkDataSize + " chunkDataReceivedSize" + _chunkDataReceivedSize);
				this.SetError("Chunk read overflow error");
				break;
			}

			OnProgress(_chunkIndex, _chunkDataReceivedSize, _chunkDataSize);
			if (_chunkDataReceivedSize == _chunkDataSize) {
				// Resetting before the next pass makes GetChunkDataStartOffset look for a new
				// boundary instead of treating the following bytes as data.
				this.ResetState();
				this.OnCompleteReciveChunkData(_chunkIndex, response);
				_chunkIndex++;
			}
			
			if ((ulong)chunkDataStartOffset >= length)
				break;
		}
	}
	
	/// <summary>
	/// ひとつ以上の chunk を受け取った buff をパースして、chunk データ開始位置を返します。
	/// </summary>
	protected long GetChunkDataStartOffset (byte[] buff, long offset, long length)
	{
		// All headers already read means this buffer continues the current part's data from
		// offset.
		if (_hasBoundary && _hasContentType && _hasContentRange && _hasLastLineFeed)
			return offset;

		for (;;) {
			long lfPos = this.GetLineFeedPos (buff, offset, length);
			// No line feed remains, so the partial line is kept in the scrap stream and joined to
			// the start of the next buffer.
			if (lfPos < offset) {
				long remainLength = length- offset;
				if (remainLength > 0) {
					_scrapWriter.Write (buff, (int)offset, (int)(remainLength));
				}
				break;
			}
			
			_scrapWriter.Write (buff, (int)offset, (int)(lfPos-offset+1));
			offset = lfPos + 1;
			
			string line = this.ReadScrapLine();
			line = line.Trim();
			if (!_hasBoundary) {
				// Lines before the boundary are skipped, such as the blank line that follows the
				// previous part's data.
				if (line == _boundary) {
					_hasBoundary = true;
				}
			} else {
				line = line.ToLower();
				if (!_hasContentType && line.StartsWith("content-type:")) {
					_hasContentType = true;
				} else if (!_hasContentRange && line.StartsWith("content-range:")) {
					_hasContentRange = true;
					_chunkDataSize = this.GetChunkSize(line);
				} else if (line.Length == 0) {
					// A blank line ends the headers; data starts just after its line feed, but
					// only if the boundary, type and range lines were all seen.
					if (_hasBoundary && _hasContentType && _hasContentRange) {
						_hasLastLineFeed = true;
						return offset;
					} else {
						this.SetError("Incomplete chunk headers");
						break;
					}
				}
			}
		}
		
		return -1;
}
	
	protected string ReadScrapLine ()
	{
		// Seeking the writer moves the shared stream to 0 so that the whole held line is read;
		// SetLength(0) then empties the stream for the next line.
		_scrapWriter.Seek (0, SeekOrigin.Begin);
		
		byte[] buf = new byte[_scrapStream.Length];
		_scrapStream.Read (buf, 0, buf.Length);
		_scrapStream.SetLength (0);
		
		string contentRange = System.Text.ASCIIEncoding.ASCII.GetString (buf);
		if (contentRange == null)
			return string.Empty;
		return contentRange.TrimEnd(CRLF_CHARS);
	}
	
	protected long GetLineFeedPos (byte[] buf, long offset, long length)
	{
		for (long i = offset; i < length; i++) {
			if (buf [i] == '\n') {
				return i;
			}
		}
		return -1;
	}
	
	protected ulong GetChunkSize (string contentRange)
	{
		if (String.IsNullOrEmpty(contentRange))
			return 0;
		
		// Skips 'bytes' and one more character, so 'content-range: bytes 1-10/22' leaves '1-10',
		// which gives 10.
		int start = contentRange.IndexOf ("bytes") + "bytes".Length + 1;
		int end = contentRange.IndexOf ("/", start);
		contentRange = contentRange.Substring (start, end - start);
		string[] ranges = contentRange.Split(new char[]{'-'});
		if (ranges == null || ranges.Length != 2)
			return 0;
		ulong rangeStart, rangeEnd;
		if (!ulong.TryParse(ranges[0], out rangeStart))
			return 0;
		if (!ulong.TryParse(ranges[1], out rangeEnd))
			return 0;
		return rangeEnd - rangeStart + 1;
	}
}
