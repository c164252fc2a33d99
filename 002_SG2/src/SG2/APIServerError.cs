namespace SG2
{
    /// <summary>
    /// An error the server answered with: its code, and the HTTP status code as Extra.
    /// </summary>
    public class APIServerError : APIError
    {
        public APIServerError( string code, long extra = 0 ) : base( code, extra )
        {
        }

        public override bool IsServerSide {
            get {
                return true;
            }
        }
    }
}
