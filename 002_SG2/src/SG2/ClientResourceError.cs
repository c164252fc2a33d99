namespace SG2
{
    /// <summary>
    /// Why a resource could not be had: its code (e.g. "resource_not_found") and a number with
    /// more detail, such as the HTTP status code.
    /// </summary>
    public class ClientResourceError
    {
        protected string _code;
        protected long _extra;

        public ClientResourceError( string code, long extra )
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

        public override string ToString()
        {
            return "ClientResourceError Code: " + _code + " Extra: " + _extra;
        }
    }
}
