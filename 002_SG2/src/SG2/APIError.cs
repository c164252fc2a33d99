/*
 * Base class for API errors: holds a string code and a numeric extra value, and leaves it to
 * subclasses to say whether the error came from the server.
 */
namespace SG2
{
    public abstract class APIError : IAPIError
    {
        protected string _code;
        protected long _extra;

        public APIError( string code, long extra )
        {
            _code = code;
            _extra = extra;
        }

        public string Code {
            get {
                return _code;
            }
        }

        public long Extra {
            get {
                return _extra;
            }
        }

        public abstract bool IsServerSide {
            get ;
        }

        public override string ToString()
        {
            // Only the prefix depends on IsServerSide, for example APIServerError Code:
            // token_invalid Extra: 0.
            return ( IsServerSide ? "APIServerError" : "APIClientError" ) +
                " Code: " + _code +
                " Extra: " + _extra ;
        }
    }
}
