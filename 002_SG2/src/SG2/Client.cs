/*
 * Sends encrypted, protobuf-serialized requests to a game server over HTTP from Unity coroutines,
 * one call at a time, and tracks the server clock and session token from the replies. CallAPI
 * starts SyncCallAPI, which waits for a shared busy flag and then runs _SyncCallAPI. _SyncCallAPI
 * builds a fresh HTTP client, stamps the request with tokens and versions, sends it, waits, then
 * decrypts and deserializes the reply. Each non-null response updates _lastStoken and the pair of
 * sync times, which feed the next request and the time conversions. A 403 "token_invalid" server
 * error resends the same request, and every other outcome goes to the complete callback.
 */
using ProtoBuf;
using System;
using System.IO;

namespace SG2
{
public class Client : MonoBehaviourBase
{
    public const uint CLIENT_VERSION = 9;
    public const uint PLATFORM_VERSION = 2;

    /// <summary>
    /// Created in Awake and used for both request serialization and response deserialization, so no
    /// call may run before Awake.
    /// </summary>
    protected SG2ProtoSerializer _serializer;
    public bool IsCheckServer;
    public string authHeaderName;

    public static string GooglePublicKey
    {
        get {
            return "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        }
    }

    protected string ApiBase
    {
        get {
            return "https://api.game-server.example:3002/api/";
        }
    }

    protected URLClient.HTTPClient _httpClient;

    /// <summary>
    /// Copied into each outgoing request's stoken; null until the first response arrives, in which
    /// case an empty string is sent.
    /// </summary>
    protected string _lastStoken;
    /// <summary>
    /// Server time and local time recorded together at the last response; their difference is the
    /// clock offset used by LocalToRemoteTime.
    /// </summary>
    protected uint _lastSyncServerTime;
    protected uint _lastSyncLocalTime;
    /// <summary>
    /// Becomes the high 32 bits of each new rtoken and is incremented per new request, so rtokens
    /// differ even within one second.
    /// </summary>
    protected uint _rtokenCounter;

    protected string _userAgent;
    public string UserAgent {
        get {
            // Fetched lazily; if the platform call yields null or empty, it is retried on the next
            // access.
            if ( null == _userAgent || _userAgent.Length == 0 ) {
                _userAgent = CRA.CraftAPI.ASFoundationGetUserAgent();
            }
            return _userAgent;
        }
    }

    protected string _Xudid;
    public string Xudid {
        get {
            if ( null == _Xudid || _Xudid.Length == 0 ) {
                _Xudid = DeviceInfo.XdeviceID;
            }
            return _Xudid;
        }
    }

    public uint CurrentRemoteTime {
        get {
            return LocalToRemoteTime( TimeUtils.SecondsSinceEpoch() );
        }
    }

    public uint LocalToRemoteTime( uint localTime )
    {
        // Shifts local time by the recorded offset: synced at server 1500 / local 980, local 1000
        // maps to 1000 + 1500 - 980 = 1520. Before any sync both fields are 0, so local time is
        // returned unchanged.
        return (uint)( localTime + _lastSyncServerTime - _lastSyncLocalTime );
    }

    public long RemoteTimeRelative( uint time )
    {
        return RemoteTimeRelative( time, TimeUtils.SecondsSinceEpoch() );
    }

    public long RemoteTimeRelative( uint remoteTime, uint localTimeNow )
    {
        // Positive when remoteTime lies ahead of the current server time; with the offset above
        // and local now 1000, remote 1600 gives 1600 - 1520 = 80.
        return (long)remoteTime - (long)LocalToRemoteTime( localTimeNow );
    }

    protected override void Awake()
    {
        base.Awake();
        _serializer = new SG2ProtoSerializer();
    }

    protected void OnDestroy()
    {
        if ( null != _httpClient ) {
            _httpClient.Dispose();
            _httpClient = null;
        }
    }

    public void CallAPI<A,B>( string api, A request, AESCrypt crypt, string authToken,
                              Action<APICall<A,B>> complete = null, Func<APICall<A,B>,bool> interrupt = null )
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        // The result is delivered only through complete; the caller gets no handle to the running
        // call.
        StartCoroutine(
            SyncCallAPI<A,B>( api, request, crypt, authToken, complete, interrupt )
        );
    }

    public System.Collections.IEnumerator SyncCallAPI<A,B>( string api, A request, AESCrypt crypt, string authToken,
                                                             Action<APICall<A,B>> complete = null, Func<APICall<A,B>,bool> interrupt = null )
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        // Waits until no other call holds the busy flag; the finally block clears it after the
        // inner call ends so the next queued call can proceed.
        yield return StartCoroutine( _ObtainLock() );
        try {
            yield return StartCoroutine(
                _SyncCallAPI<A,B>( api, request, crypt, authToken, complete, interrupt )
            );
        } finally {
            _ReleaseLock();
        }
    }

    protected System.Collections.IEnumerator _SyncCallAPI<A,B>(
        string api, A request, AESCrypt crypt, string authToken,
        Action<APICall<A,B>> complete,
        Func<APICall<A,B>,bool> interrupt
        )
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        // Loops only when the server rejects the token; every other path breaks after one attempt.
        while ( true ) {
            // _SendRequest replaces _httpClient, so the previous attempt's client is disposed
            // first.
            if ( null != _httpClient ) {
                _httpClient.Dispose();
                _httpClient = null;
            }
            APICall<A,B> apiCall = _SendRequest<A,B>( api, request, crypt, authToken, interrupt );
            LogRequest( apiCall.Request );
            // Not Sent means nothing went out, for example when _SendRequest skipped sending;
            // complete still receives the call.
            if ( APICallState.Sent != apiCall.State ) {
                Dbg.Error( "Unexpected state : " + apiCall.State );
                if ( null != complete ) {
                    complete( apiCall );
                }
                break;
            }

            yield return StartCoroutine( apiCall.WaitResponse( _httpClient, interrupt ) );

            if ( APICallState.Received != apiCall.State ) {
                Dbg.Error( "Unexpected state : " + apiCall.State );
                if ( null != complete ) {
                    complete( apiCall );
                }
                break;
            }

            _ReadResponse<A,B>( apiCall, crypt );
            // A null response, including an empty decrypted body, leaves the previous token and
            // clock sync untouched.
            if ( apiCall.Response != null ) {
                _lastStoken = apiCall.Response.stoken;
                _lastSyncServerTime = apiCall.Response.time;
                _lastSyncLocalTime = TimeUtils.SecondsSinceEpoch();
            }
            LogResponse( apiCall.Response );

            var error = apiCall.Error;
            // On retry the request keeps its nonzero rtoken, so PrepareTokenizedRequest increments
            // rcount instead of issuing a new rtoken, while stoken is refreshed from _lastStoken.
            if ( null != error &&
                 403 == apiCall.StatusCode &&
                 error.IsServerSide &&
                 "token_invalid" == error.Code )
            {
                continue;
            }
            if ( null != error ) {
                Dbg.Error( "Unsucessful : " + error );
            }
            if ( null != complete ) {
                complete( apiCall );
            }
            break;
        }
        
        yield break;
    }

    /// <summary>
    /// Failures in ToLogString are logged and swallowed so logging never aborts the call; a null
    /// request logs an empty message.
    /// </summary>
    protected void LogRequest<A>( A request )
        where A: class, ITokenizedRequest
    {
        string message = null;
        try {
            if ( null != request ) message = request.ToLogString();
        } catch ( System.Exception x ) {
            Dbg.Error( "Exception stringifying request: " + x );
        }
        Dbg.Warning( "Request: " + message );
    }

    protected void LogResponse<B>( B response )
        where B: class, ITokenizedResponse
    {
        string message = null;
        try {
            if ( null != response ) message = response.ToLogString();
        } catch ( System.Exception x ) {
            Dbg.Error( "Exception stringifying response: " + x );
        }
        Dbg.Warning( "Response: " + message );
    }

    protected object _isBusyLock = new Object();
    protected bool _isBusy;

    /// <summary>
    /// Polls once per frame; the lock makes the check-and-set of _isBusy a single step, and the
    /// flag, not the lock, is held across yields.
    /// </summary>
    protected System.Collections.IEnumerator _ObtainLock()
    {
        while ( true ) {
            lock ( _isBusyLock ) {
                if ( !_isBusy ) {
                    _isBusy = true;
                    break;
                }
            }
            yield return null;
        }
    }

    protected void _ReleaseLock()
    {
        lock ( _isBusyLock ) {
            _isBusy = false;
        }
    }

    protected void PrepareTokenizedRequest( ITokenizedRequest request )
    {
        request.time = TimeUtils.SecondsSinceEpoch();
        // Random client token in [0, int.MaxValue), as Unity's integer Range excludes the maximum.
        request.ctoken = UnityEngine.Random.Range( 0, int.MaxValue ).ToString();
        request.client = CLIENT_VERSION;
        request.platform = PLATFORM_VERSION;
        request.stoken = _lastStoken == null ? String.Empty : _lastStoken;
        // A zero rtoken marks a first send: otime records the original send time, which retries
        // keep. Example: counter 3 and time 1000 give rtoken (3 << 32) | 1000 = 12884902888.
        if ( 0 == request.rtoken ) {
            request.otime = request.time;
            request.rcount = 0;
            request.rtoken = ( (UInt64)_rtokenCounter << 32 ) | TimeUtils.SecondsSinceEpoch();
            ++_rtokenCounter;
        } else {
            ++request.rcount;
        }
    }

    protected APICall<A,B> _SendRequest<A,B>(
        string api, A request, AESCrypt crypt, string authToken,
        Func<APICall<A,B>,bool> interrupt
        )
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        var apiCall = new APICall<A,B>( "POST", ApiBase, api );
        // Only when CheckInterrupt returns true is a client created and the request stamped and
        // sent; otherwise the call is returned unsent.
        if ( apiCall.CheckInterrupt( interrupt ) ) {
            _httpClient = CreateHTTPClient( authToken );
            PrepareTokenizedRequest( request );
            apiCall.SendRequest( _httpClient, request, crypt, _SerializeRequest<A> );
        }
        return apiCall;
    }

    protected URLClient.HTTPClient CreateHTTPClient( string authToken )
    {
        // Buffers the whole response in memory, follows up to 10 redirects, bypasses caching and
        // rejects invalid SSL certificates.
        var responseHandler = new URLClient.HTTPResponseMemoryStreamHandler();
        responseHandler.allowFollowRedirects = true;
        responseHandler.maxRedirectCount = 10;
        responseHandler.allowInvalidSSLCertificates = false;
        responseHandler.cachePolicy = URLClient.CachePolicy.NoCache;
        var request = new URLClient.HTTPRequest();
        string userAgent = UserAgent;
        if ( !string.IsNullOrEmpty( userAgent ) ) {
            request.SetHeader( "User-Agent", userAgent );
        }
        // authHeaderName must be set before any call, since it names the header carrying
        // authToken.
        request.SetHeader( authHeaderName, authToken );
        request.SetHeader( "X-udid", UdidManager.UDID );
        return new URLClient.HTTPClient( request, responseHandler );
    }

    /// <summary>
    /// Serializes the whole request into memory, then encrypts the complete buffer as one body.
    /// </summary>
    protected byte[] _SerializeRequest<A>( A request, AESCrypt crypt )
        where A: class, ITokenizedRequest
    {
        byte[] bytes;
        using ( MemoryStream ms = new MemoryStream() ) {
            _serializer.Serialize( ms, request );
            bytes = ms.ToArray();
        }
        return crypt.Encrypt( bytes );
    }

    protected void _ReadResponse<A,B>(
        APICall<A,B> apiCall,
        AESCrypt crypt
        )
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        apiCall.ReadResponse( _httpClient, delegate (MemoryStream encryptedStream) {
            // Rewinds so decryption reads the body from its start, wherever the handler left the
            // position.
            encryptedStream.Seek( 0, SeekOrigin.Begin );
            var bytes = crypt.DecryptBytes( encryptedStream );
            // A null or empty decrypted body yields a null response instead of deserializing
            // nothing.
            if ( null == bytes || 0 == bytes.Length ) {
                return null as B;
            }
            using ( MemoryStream ms = new MemoryStream( bytes, false ) ) {
                return _serializer.Deserialize( ms, null, typeof(B) ) as B;
            }
        } );
    }

}
}
