/*
 * Keeps one decoded object of type T in memory on top of SecureFile's encrypted, hash-checked
 * storage, and leaves the byte conversion to subclasses through the two abstract overloads. The
 * first read of Data loads the object through Deserialize(), which decrypts, verifies and decodes
 * the file. Serialize() encodes the cached object and writes it back through Save. Delete drops
 * the cache before it removes the file.
 */
#define SYSLOG_ERROR
#define SYSLOG_EXCEPTION
#define SYSLOG_WARNING

using System.IO;
using System;


namespace SG2{


    public abstract class SecureSerializableDatabase<T> : SecureFile where T : class, new(){

        protected string _name;
        protected T _data;


        public SecureSerializableDatabase(string name, string path, AESCrypt crypt) : base (path, crypt){
            _name = name;
            Dbg.Warning("Constructing database " + _name + " at " + path );
        }

        public T Data{

            get{
				// A missing or unreadable file leaves _data null, so every later read of Data
				// tries the file again.
				if( _data == null ){
                    Deserialize();
                }

                return _data;
            }
            set{
                _data = value;
            }
        }

        

        #region Serializing

        protected abstract T Deserialize(byte[] bytes);

        protected abstract byte[] Serialize(T data);


        public T Deserialize(){

            Dbg.Warning("Deserializing database " + _name);
            try
            {
                // Cleared first, so that every early return and the catch report failure as null
                // rather than the object cached before.
                _data = null;

                BinaryReader reader = GetReader();
                if( reader == null ){
                    return _data;
                }

                byte[] bytes;
                try{
                    // GetReader leaves the stream just past the 16-byte hash, so asking for the
                    // whole length returns only the remaining payload.
                    bytes = reader.ReadBytes((int)reader.BaseStream.Length);
                }
                finally{
                    reader.Close();
                }

                if( bytes == null || bytes.Length == 0 ){
                    Dbg.Error("Deserializing of database " + _name + " failed: no data in stream");
                    return _data;
                }

                // Calls the subclass's byte-level overload, and whatever it returns, null
                // included, becomes the cache.
                _data = Deserialize(bytes);
            }
            catch (Exception e)
            {
                Dbg.Exception("Exception deserializing database " + _name + ": " + e);
                _data = null;
            }

            return _data;
        }

        public bool Serialize(){

            bool success = false;
            Dbg.Warning("Serializing database " + _name );

            if(_data == null ){
                Dbg.Error("Serializing of database " + _name + " failed");
                return false;
            }

            try
            {
                Type t = _data.GetType();
                Dbg.Error("Serialize TYPE:" + t.ToString());
                byte[] bytes = Serialize( _data );
                if( bytes == null ){
                    Dbg.Error("Serializing of database " + _name + " failed: no data returned");
                }
                else{
                    // Save prepends the MD5 hash and encrypts, which is the layout GetReader
                    // decrypts and checks.
                    success = Save( bytes );
                }
            }
            catch (Exception e)
            {
                Dbg.Exception("Exception serializing database " + _name + ": " + e);
                success = false;
            }

            return success;
        }

        #endregion Serializing

        public override void Delete(){
            Dbg.Warning("Deleting database " + _name);
            _data = null;
            base.Delete();
        }

        
    }

}
