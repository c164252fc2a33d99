namespace SG2
{
    /// <summary>
    /// A wish for one downloadable resource, handed to ClientResourceManager.GetResource. The
    /// manager reports the download through onProgress and ends with one onDidComplete call: the
    /// path of the local file, or the error.
    /// </summary>
    public class ClientResourceRequest
    {
        public delegate void OnDidComplete( ClientResourceRequest request, ClientResourceError error, string path );
        public delegate void OnProgress( ClientResourceRequest request, uint pos, uint length );

        public string resourceId;
        public OnDidComplete onDidComplete;
        public OnProgress onProgress;

        public ClientResourceRequest( string resourceId )
        {
            this.resourceId = resourceId;
        }

        public void Progress( uint pos, uint length )
        {
            if ( null != onProgress ) {
                onProgress( this, pos, length );
            }
        }

        public void Complete( ClientResourceError error, string path )
        {
            if ( null != onDidComplete ) {
                onDidComplete( this, error, path );
            }
        }
    }
}
