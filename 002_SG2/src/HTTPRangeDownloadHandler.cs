/*
 * Collects the bytes of each range part in a memory stream and forwards the start, data, progress
 * and completion events to whichever delegates are set. On completion the collected bytes go to
 * onCompleteHandler as one array, and the stream is dropped so that the next part starts empty.
 */
using URLClient;

/*
 chunkIndex	: charge times。初回 0 から かぞえる。
offset		: buffer 開始 offset。
count		: buffer 内の有効長さがわかる値。
*/
public class HTTPRangeDownloadHandler : HTTPRangeResponseHandler
{
	public OnDidStartHandler onDidStartHandler;
	public OnDidReceiveDataHandler onDidReceiveDataHandler;
	public OnProgressHandler onProgressHandler;
	public OnCompleteHandler onCompleteHandler;
	public delegate void OnDidStartHandler(int chunkIndex);
	public delegate void OnDidReceiveDataHandler(int chunkIndex, byte[] buffer, ulong offset, ulong count);
	public delegate void OnProgressHandler(int chunkIndex, uint pos, uint length);
	public delegate void OnCompleteHandler(int chunkIndex, byte[] bytes);
	protected uint _chunkDataLength;
	protected System.IO.MemoryStream _recieveData;

	protected override void OnDidStart(int chunkIndex)
	{
		if (onDidStartHandler != null)
			onDidStartHandler(chunkIndex);
	}

	protected override void OnDidReceiveChunkData(int chunkIndex, HTTPResponse response, byte[] buffer, ulong offset, ulong count)
	{
		// Created lazily on a part's first data, because the stream of the previous part was
		// disposed and nulled when that part completed.
		if (_recieveData == null) {
			_recieveData = new System.IO.MemoryStream ();
		}
		_recieveData.Write (buffer, (int)offset, (int)count);

		if (onDidReceiveDataHandler != null)
			onDidReceiveDataHandler(chunkIndex, buffer, offset, count);
	}

	protected override void OnProgress(int chunkIndex, ulong recieveSize, ulong dataSize)
	{
		if (onProgressHandler != null)
			onProgressHandler(chunkIndex, (uint)recieveSize, (uint)dataSize);
	}

	protected override void OnCompleteReciveChunkData(int chunkIndex, HTTPResponse response)
	{
		// The using disposes the stream after ToArray has copied its contents for the handler.
		using (_recieveData) {
			if (onCompleteHandler != null)
				onCompleteHandler(chunkIndex, _recieveData.ToArray());
		}
		_recieveData = null;
	}
	
	protected override void ReleaseResources(bool disposing)
	{
		base.ReleaseResources(disposing);
		// Covers a part that was cut off before completion, whose stream is still held.
		if (_recieveData != null) {
			_recieveData.Dispose();
		}
	}
}
