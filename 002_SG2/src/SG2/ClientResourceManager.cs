/*
 * Fetches resources listed by the master asset data on demand and caches them as files.
 * GetResource completes at once for an unknown id or a file already stored; otherwise it records
 * the request in _waiting and queues the id once. StartDownloads runs up to four Download
 * coroutines, each ending in Finish, which frees its slot, starts queued ids and completes every
 * request waiting for that id. Downloads are checked, decrypted, written under a hashed name and
 * then recorded; any failure completes with a ClientResourceError and leaves no record. Initialize
 * must run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SG2
{
    /// <summary>
    /// Downloads the files named in the master asset list and keeps them under the persistent
    /// data path. Each file is a byte range of one of the list's URLs, encrypted with the
    /// download key; its checksum is the MD5 hex of the range as served. The stored copy is
    /// decrypted, and ClientResourceDataManager remembers which list entry it came from, so a
    /// file changed in a newer list is downloaded again.
    /// </summary>
    public class ClientResourceManager : MonoBehaviourBase
    {
        /// <summary>
        /// Downloads beyond this many wait in _queue in request order.
        /// </summary>
        protected const int MAX_SIMULTANEOUS_DOWNLOADS = 4;
        protected const float CONNECTION_TIMEOUT = 30.0f;

        protected MasterAssetDataManager _masterAsset;
        protected AESCrypt _downloadCrypt;
        protected ClientResourceDataManager _clientResource;
        protected string _resourceDir;

        // Requests waiting for each resource; one download serves all requests for the same id.
        protected Dictionary<string, List<ClientResourceRequest>> _waiting = new Dictionary<string, List<ClientResourceRequest>>();
        /// <summary>
        /// Each id is enqueued only once, when its first request arrives; later requests for it
        /// join the _waiting list.
        /// </summary>
        protected Queue<string> _queue = new Queue<string>();
        /// <summary>
        /// Running Download coroutines; raised in StartDownloads and lowered in Finish, which every
        /// exit path of Download reaches.
        /// </summary>
        protected int _downloadCount;

        public void Initialize( MasterAssetDataManager masterAsset, AESCrypt downloadCrypt, AESCrypt storageCrypt )
        {
            _masterAsset = masterAsset;
            _downloadCrypt = downloadCrypt;
            _clientResource = new ClientResourceDataManager( storageCrypt );
            _resourceDir = Path.Combine( IOUtils.GetPersistentDataPath(), "resources" );
        }

        protected MasterAssetFileData GetAssetFile( string resourceId )
        {
            // Null for an empty id or before Initialize, which makes GetResource complete with
            // resource_not_found.
            if( _masterAsset == null || string.IsNullOrEmpty( resourceId ) )
                return null;
            return _masterAsset.GetResourceById( resourceId );
        }

        protected string GetResourcePath( string resourceId )
        {
            // The id is hashed so any id makes a plain file name.
            return Path.Combine( _resourceDir, MD5.Hash( resourceId ) );
        }

        public bool IsValidResourceId( string resourceId )
        {
            return GetAssetFile( resourceId ) != null;
        }

        public bool HasResource( string resourceId )
        {
            MasterAssetFileData assetFile = GetAssetFile( resourceId );
            if( assetFile == null || _clientResource == null )
                return false;
            MasterAssetFileData localFile = _clientResource.GetResourceById( resourceId );
            // All four checks must pass; a missing file with an intact record, or a record from an
            // older entry, both count as absent and lead to a download.
            return localFile != null
                && localFile.checksum == assetFile.checksum
                && localFile.length == assetFile.length
                && IOUtils.FileExists( GetResourcePath( resourceId ) );
        }

        /// <summary>
        /// Bytes to download for the resource, or 0 for an unknown id.
        /// </summary>
        public uint GetResourceSize( string resourceId )
        {
            MasterAssetFileData assetFile = GetAssetFile( resourceId );
            return assetFile != null ? assetFile.length : 0;
        }

        public bool DeleteResource( string resourceId )
        {
            if( _clientResource == null )
                return false;
            // The file is deleted first; the return value only says whether a record was removed.
            IOUtils.FileDelete( GetResourcePath( resourceId ) );
            return _clientResource.DeleteResourceById( resourceId );
        }

        public void GetResource( string resourceId, ClientResourceRequest.OnDidComplete onDidComplete )
        {
            ClientResourceRequest request = new ClientResourceRequest( resourceId );
            request.onDidComplete += onDidComplete;
            GetResource( request );
        }

        /// <summary>
        /// A resource already at hand completes at once, inside this call; a missing one is
        /// queued and completes after its download.
        /// </summary>
        public void GetResource( ClientResourceRequest request )
        {
            string resourceId = request.resourceId;
            if( !IsValidResourceId( resourceId ) )
            {
                request.Complete( new ClientResourceError( "resource_not_found", 0 ), null );
                return;
            }
            if( HasResource( resourceId ) )
            {
                request.Complete( null, GetResourcePath( resourceId ) );
                return;
            }

            List<ClientResourceRequest> requests;
            // A download for this id is already queued or running, so this request just waits for
            // its result.
            if( _waiting.TryGetValue( resourceId, out requests ) )
            {
                requests.Add( request );
                return;
            }
            _waiting[resourceId] = new List<ClientResourceRequest> { request };
            _queue.Enqueue( resourceId );
            StartDownloads();
        }

        protected void StartDownloads()
        {
            while( _downloadCount < MAX_SIMULTANEOUS_DOWNLOADS && _queue.Count > 0 )
            {
                ++_downloadCount;
                StartCoroutine( Download( _queue.Dequeue() ) );
            }
        }

        protected IEnumerator Download( string resourceId )
        {
            MasterAssetFileData assetFile = GetAssetFile( resourceId );
            // An entry with no URL for its urlIndex fails with code 1, distinct from the code 0
            // GetResource uses for an unknown id.
            string url = ( assetFile != null ) ? _masterAsset.GetUrlByIndex( assetFile.urlIndex ) : null;
            if( url == null )
            {
                Finish( resourceId, new ClientResourceError( "resource_not_found", 1 ), null );
                yield break;
            }

            byte[] bytes = null;
            URLClient.Error error = null;
            int statusCode = 0;
            if( assetFile.length > 0 )
            {
                var request = new URLClient.HTTPRequest();
                request.SetURL( url );
                // Requests exactly the file's slice of the shared URL, inclusive at both ends:
                // start 1000 and length 500 give bytes=1000-1499. The end is summed as ulong so it
                // cannot wrap at 32 bits.
                request.SetHeader( "Range", "bytes=" + assetFile.start + "-" + ( (ulong)assetFile.start + assetFile.length - 1 ) );

                var handler = new HTTPRangeDownloadHandler();
                handler.onProgressHandler = delegate( int chunkIndex, uint pos, uint length ) {
                    NotifyProgress( resourceId, pos, length );
                };
                handler.onCompleteHandler = delegate( int chunkIndex, byte[] chunk ) {
                    bytes = chunk;
                };

                var httpClient = new URLClient.HTTPClient( request, handler );
                httpClient.SetConnectionTimeout( CONNECTION_TIMEOUT );
                while( !httpClient.IsDone )
                {
                    yield return null;
                }
                error = httpClient.Error;
                if( httpClient.Response != null )
                    statusCode = httpClient.Response.statusCode;
                httpClient.Dispose();
            }
            else
            {
                // A zero-length entry skips the network and carries an empty array through the
                // checksum and write steps.
                bytes = new byte[0];
            }

            // A transport error reports "connection"; a missing body or a byte count unlike the
            // listed length reports "response_read". Both carry the HTTP status, or 0 if there was
            // no response.
            if( error != null || bytes == null || bytes.Length != assetFile.length )
            {
                Dbg.Error( "Resource download failed: " + resourceId + " " + statusCode + " " + error );
                Finish( resourceId, new ClientResourceError( error != null ? "connection" : "response_read", statusCode ), null );
                yield break;
            }

            // The checksum covers the bytes as served, before decryption; an empty checksum skips
            // the check, and the listed value is lowered before comparing.
            if( !string.IsNullOrEmpty( assetFile.checksum ) &&
                TextUtils.ByteArrayToHexString( MD5.HashBytes( bytes ) ) != assetFile.checksum.ToLowerInvariant() )
            {
                Finish( resourceId, new ClientResourceError( "checksum_error", assetFile.length ), null );
                yield break;
            }

            // Empty data is stored as is since there is nothing to decrypt; a null from
            // DecryptBytes is reported as response_parse.
            if( bytes.Length > 0 )
            {
                bytes = _downloadCrypt.DecryptBytes( bytes );
                if( bytes == null )
                {
                    Finish( resourceId, new ClientResourceError( "response_parse", assetFile.length ), null );
                    yield break;
                }
            }

            string path = GetResourcePath( resourceId );
            // The record is written only after the file, and SetResource is skipped when the write
            // fails, so no record points at data that was not stored.
            if( !IOUtils.WriteBinaryFile( path, bytes ) || !_clientResource.SetResource( resourceId, assetFile ) )
            {
                Finish( resourceId, new ClientResourceError( "data_storage", 0 ), null );
                yield break;
            }
            Finish( resourceId, null, path );
        }

        protected void NotifyProgress( string resourceId, uint pos, uint length )
        {
            List<ClientResourceRequest> requests;
            if( !_waiting.TryGetValue( resourceId, out requests ) )
                return;
            // Iterates a copy so a progress callback that requests the same id, adding to this
            // list, does not break the loop.
            foreach( ClientResourceRequest request in requests.ToArray() )
            {
                request.Progress( pos, length );
            }
        }

        protected void Finish( string resourceId, ClientResourceError error, string path )
        {
            List<ClientResourceRequest> requests;
            // The list is taken out before any callback runs, so a callback's request for the same
            // id starts fresh: it finds the stored file, or queues a new download after a failure.
            if( _waiting.TryGetValue( resourceId, out requests ) )
                _waiting.Remove( resourceId );
            --_downloadCount;
            // The slot is freed and queued downloads started before callbacks run, so the count is
            // already correct if a callback queues more work.
            StartDownloads();
            if( requests == null )
                return;
            foreach( ClientResourceRequest request in requests )
            {
                request.Complete( error, path );
            }
        }
    }
}
