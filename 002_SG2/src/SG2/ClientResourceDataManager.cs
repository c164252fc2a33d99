/*
 * Stores a map from resource id to asset file metadata in a SecureProtoBufDatabase, which the
 * constructor opens under the name "ClientResource" with the given AESCrypt. Lookups return null
 * while nothing is loaded. Writes create the data and the map when they are missing, then save
 * each change at once.
 */
namespace SG2
{
    public class ClientResourceDataManager : DataManager<ClientResourceData>
    {

        public ClientResourceDataManager( AESCrypt crypt )
        {
            string pathToDatabase = BuildPathToDatabase( "ib9aequ3opo4ouni" );
            _database = new SecureProtoBufDatabase<ClientResourceData>( "ClientResource", pathToDatabase, crypt );
        }

        public MasterAssetFileData GetResourceById( string resourceId )
        {
            if( _database.Data == null || _database.Data.files == null )
                return null;
            return _database.Data.files[resourceId];
        }

        public bool SetResource( string resourceId, MasterAssetFileData assetFile )
        {
            if( _database.Data == null )
                _database.Data = new ClientResourceData();

            if( _database.Data.files == null )
                _database.Data.files = new MasterAssetFileDataMap( 128 );

            _database.Data.files[resourceId] = assetFile;
            // Each change saves the whole database immediately and returns whatever Save(true)
            // reports.
            return Save( true );
        }

        public bool DeleteResourceById( string resourceId )
        {
            if( _database.Data == null || _database.Data.files == null )
                return true;

            _database.Data.files.Remove( resourceId );
            return Save( true );
        }
    }
}
