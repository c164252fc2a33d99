namespace SG2
{
    /// <summary>
    /// An error found on the device: no connection, an unreadable response, a failed check or
    /// save of local data.
    /// </summary>
    public class APIClientError : APIError
    {
        public APIClientError( string code, long extra = 0 ) : base( code, extra )
        {
        }

        public override bool IsServerSide {
            get {
                return false;
            }
        }
    }
}
