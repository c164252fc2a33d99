using System;
using System.Collections;
using System.IO;

namespace SG2
{
    public enum APICallState
    {
        Created,
        Interrupted,
        Failed,
        Sent,
        Received,
    }

    /// <summary>
    /// One request/response exchange with the API server, driven by Client: the request is
    /// serialized and encrypted into the body of an HTTP call, the answer is read back through
    /// a decoder, and Error tells what went wrong, if anything.
    /// </summary>
    public class APICall<A,B>
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        protected string _method;
        protected string _url;
        protected APICallState _state;
        protected int _statusCode;
        protected APIError _error;
        protected A _request;
        protected B _response;

        public APICall( string method, string apiBase, string api )
        {
            _method = method;
            _url = apiBase + api;
            _state = APICallState.Created;
        }

        public APICallState State { get { return _state; } }
        public int StatusCode { get { return _statusCode; } }
        public APIError Error { get { return _error; } }
        public A Request { get { return _request; } }
        public B Response { get { return _response; } }

        /// <summary>
        /// Asks the interrupt handler whether the call may go on. Returns false, and leaves the
        /// call interrupted, when it says stop.
        /// </summary>
        public bool CheckInterrupt( Func<APICall<A,B>,bool> interrupt )
        {
            if ( null != interrupt && interrupt( this ) ) {
                _state = APICallState.Interrupted;
                _error = new APIClientError( "interrupted", 0 );
                return false;
            }
            return true;
        }

        public void SendRequest( URLClient.HTTPClient httpClient, A request, AESCrypt crypt, Func<A,AESCrypt,byte[]> serialize )
        {
            _request = request;
            byte[] body;
            try {
                body = serialize( request, crypt );
            } catch ( Exception x ) {
                Dbg.Error( "Exception serializing request: " + x );
                _state = APICallState.Failed;
                _error = new APIClientError( "request_write", 0 );
                return;
            }

            httpClient.Request.SetMethod( _method );
            httpClient.Request.SetURL( _url );
            httpClient.Request.SetHeader( "Content-Type", "application/octet-stream" );
            httpClient.Request.SetBody( body );
            httpClient.Start();
            _state = APICallState.Sent;
        }

        /// <summary>
        /// Waits, one frame at a time, until the whole response has arrived or the transfer
        /// failed. A response with any status code counts as received.
        /// </summary>
        public IEnumerator WaitResponse( URLClient.HTTPClient httpClient, Func<APICall<A,B>,bool> interrupt )
        {
            while ( !httpClient.IsDone ) {
                if ( !CheckInterrupt( interrupt ) ) {
                    httpClient.Dispose();
                    yield break;
                }
                yield return null;
            }

            URLClient.Error error = httpClient.Error;
            if ( null != error || null == httpClient.Response ) {
                Dbg.Error( "API connection failed: " + _url + " " + error );
                _state = APICallState.Failed;
                _error = new APIClientError( "connection", null != error ? error.Code : 0 );
                yield break;
            }

            _statusCode = httpClient.Response.statusCode;
            _state = APICallState.Received;
        }

        /// <summary>
        /// Hands the received body to decode and sets Response and Error from the result. The
        /// server reports a failure by the error code in the response, with the HTTP status code
        /// as its Extra; a body that does not decode is the client's error.
        /// </summary>
        public void ReadResponse( URLClient.HTTPClient httpClient, Func<MemoryStream,B> decode )
        {
            var handler = httpClient.ResponseHandler as URLClient.HTTPResponseMemoryStreamHandler;
            try {
                _response = ( null != handler ) ? decode( handler.Stream ) : null;
            } catch ( Exception x ) {
                Dbg.Error( "Exception reading response: " + x );
                _response = null;
                _error = new APIClientError( "response_parse", _statusCode );
                return;
            }

            bool isSuccess = 200 <= _statusCode && _statusCode < 300;
            if ( null != _response && !string.IsNullOrEmpty( _response.error ) ) {
                _error = new APIServerError( _response.error, _statusCode );
            } else if ( !isSuccess ) {
                _error = new APIServerError( "unspecified", _statusCode );
            } else if ( null == _response ) {
                _error = new APIClientError( "response_read", _statusCode );
            } else if ( _response.ctoken != _request.ctoken ) {
                // The server sends back the client token of the request it answers.
                _error = new APIClientError( "response_checks", _statusCode );
            } else {
                _error = null;
            }
        }
    }
}
