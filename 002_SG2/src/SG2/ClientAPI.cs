/*
 * Base for typed API calls: subclasses implement Execute and send requests through _CallAPI, which
 * fills in credentials and forwards to the shared Client. The account and user-data managers can
 * be set per instance; when unset, the getters fall back to the globals on SG2Instance.
 */
using System;

namespace SG2
{
    public abstract class ClientAPI<A,B> : IClientAPI
        where A: class, ITokenizedRequest
        where B: class, ITokenizedResponse
    {
        protected IUserAccountManager _userAccount;
        /// <summary>
        /// Assigning null turns the fallback back on.
        /// </summary>
        public IUserAccountManager UserAccount {
            get {
                if (_userAccount != null) {
                    return _userAccount;
                }
                return SG2Instance.UserAccount;
            }
            set {
                _userAccount = value;
            }
        }

        protected IUserDataManager _user;
        public IUserDataManager User {
            get {
                if (_user != null) {
                    return _user;
                }
                return SG2Instance.User;
            }
            set {
                _user = value;
            }
        }

        protected void _CallAPI( string api, A request, Action<APICall<A,B>> complete = null, Func<APICall<A,B>,bool> interrupt = null, AESCrypt crypt = null, string authToken = null )
        {
            // If either argument is missing, both are replaced from the account, so passing only a
            // crypt still uses the account's token and crypt.
            if (crypt == null || authToken == null) {
                crypt = UserAccount.Crypt;
                authToken = UserAccount.AuthToken;
            }

            Dbg.Warning( "Calling API: " + api );

            SG2Instance.Client.CallAPI( api, request, crypt, authToken, complete, interrupt );
        }

        public abstract void Execute( Action<APIError> OnFinished );

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void UpdateUdid(string udid)
        {
        }
    }
}
