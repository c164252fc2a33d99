using System;

namespace SG2
{
    /// <summary>
    /// One server call that ScreenController can run, retry and report on.
    /// </summary>
    public interface IClientAPI
    {
        void Execute( Action<APIError> OnFinished );

        /// <summary>
        /// Called before a retry after "duplicated_data", so a request carrying the device id can
        /// send the new one.
        /// </summary>
        void UpdateUdid( string udid );
    }
}
