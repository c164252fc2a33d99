/*
 * Two client calls that open or remove service mails and then fold the server's reply into the
 * user's data. Each Execute sends its stored request through _CallAPI and waits for the callback.
 * If the transport reported no error, it passes a reader delegate to User.UpdateData, and the
 * error that call returns takes the place of the transport result. Any error is logged, and
 * OnFinished is always called exactly once, with null on success.
 */
using System;

namespace SG2
{
    public class ServiceMailOpenAPI : ClientAPI<ServiceMailOpenRequest, ServiceMailOpenResponse>
    {
        public const uint MAX_MSG_LENGTH = 255;

        protected ServiceMailOpenRequest _request;

        public ServiceMailOpenAPI( ServiceMailOpenRequest request )
        {
            _request = request;
        }

        /// <summary>
        /// The request object is kept from construction, so calling Execute twice sends the same
        /// instance again.
        /// </summary>
        public override void Execute( Action<APIError> OnFinished )
        {
            _CallAPI(
                "mails/open",
                _request,
                delegate( APICall<ServiceMailOpenRequest, ServiceMailOpenResponse> apiCall ) {
                    APIError error = apiCall.Error;
                    if ( null == error ) {
                        // ReadUserData's bool is handed back to UpdateData through the delegate;
                        // the prevData argument is ignored.
                        error = User.UpdateData( delegate( UserData prevData, UserData curData, uint now ) {
                            return ReadUserData( apiCall.Response, curData, now );
                        }, true );
                    }

                    if ( null != error ) {
                        Dbg.Error( "SG2.ServiceMailOpenAPI: " + error );
                    }
                    OnFinished( error );
                }
            );
        }

        /// <summary>
        /// Returns true only if every part of the response that is present is read successfully.
        /// The &amp;&amp; chain short-circuits, so readers after the first failure are never run,
        /// and the parts before it stay applied to curData.
        /// </summary>
        public static bool ReadUserData( ServiceMailOpenResponse response, UserData curData, uint now )
        {
            var readSuccess =true;
            // A missing profile counts as status 0, so any stones or tickets in the response then
            // make the whole read fail.
            uint profileStatus = 0;
            if (curData.profile != null) {
                profileStatus = curData.profile.status;
            }
            // Service mails are always read. Stones and tickets are accepted only when the profile
            // status is 2. Deck and party must be both absent, or both present together with the
            // party index; a deck without a party fails. The hunt dungeon id is read only when
            // huntScore is present.
            if ( curData.ReadServiceMails( response.serviceMails, now ) &&
                 ( null == response.stones || ( 2 == profileStatus && curData.ReadStones( response.stones, now ) ) ) &&
                 ( null == response.score || curData.ReadScore( response.score, now ) ) &&
                 ( (null == response.deck && null == response.party) || (
                 null != response.deck && curData.ReadDeck( response.deck, now ) &&
                 null != response.party && curData.ReadParty( response.party, now ) &&
                 curData.ReadPartyIndex( response.partyIndex, now )) ) &&
                 ( null == response.characterCollection || curData.ReadCharacterCollection( response.characterCollection, now ) ) &&
                 ( null == response.tickets || ( 2 == profileStatus && curData.ReadTickets( response.tickets, now ) ) ) &&
                ( null == response.huntScore || curData.ReadHuntScoreData( response.huntScore, now ) ) &&
                ( null == response.huntScore || curData.ReadHuntDungeonId(response.huntDungeonId, now ) == readSuccess )
                )
            {
                return true;
            }
            return false;
        }
    }

    public class ServiceMailRemoveAPI : ClientAPI<ServiceMailRemoveRequest, ServiceMailRemoveResponse>
    {
        public const uint MAX_MSG_LENGTH = 255;
        
        protected ServiceMailRemoveRequest _request;

        public ServiceMailRemoveAPI( ServiceMailRemoveRequest request )
        {
            _request = request;
        }
        
        public override void Execute( Action<APIError> OnFinished )
        {
            _CallAPI(
                "mails/remove",
                _request,
                delegate( APICall<ServiceMailRemoveRequest, ServiceMailRemoveResponse> apiCall ) {
                    APIError error = apiCall.Error;
                    if ( null == error ) {
                        error = User.UpdateData( delegate( UserData prevData, UserData curData, uint now ) {
                            return ReadUserData( apiCall.Response, curData, now );
                        }, true );
                    }
                    
                    if ( null != error ) {
                        Dbg.Error( "SG2.ServiceMailRemoveAPI: " + error );
                    }
                    OnFinished( error );
                }
                );
        }
        
        /// <summary>
        /// Only the service mail list is read here; the result is true exactly when
        /// ReadServiceMails succeeds.
        /// </summary>
        public static bool ReadUserData( ServiceMailRemoveResponse response, UserData curData, uint now )
        {
            var readSuccess =true;
            return curData.ReadServiceMails( response.serviceMails, now ) == readSuccess;
        }
    }
}
