/*
 * Keeps per-media playback state (play count, last play time, resume position) in one binary file
 * per item. The path constructor loads that file if present; WriteResume and IncStatPlay change a
 * field and rewrite the whole file through WriteData. Reading goes through a binder that resolves
 * only three types.
 */
using System;
using ALibrary.Code;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;


namespace AVideoBrowser.Code
{
    [Serializable]
    public class MediaDB
    {
        private string _Version="";

        private int _NbrPlay;
        private DateTime _LastPlayed;
        private TimeSpan _Position;
        /// <summary>
        /// The path is not written to the file; it lives only in an object built by the path
        /// constructor.
        /// </summary>
        [NonSerialized]
        private string _fileid;


        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        public DateTime LastPlayed
        {
            get { return _LastPlayed; }
            set { _LastPlayed = value; }
        }

        public int NbrPlay
        {
            get { return _NbrPlay; }
            set { _NbrPlay = value; }
        }

        public TimeSpan Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

   

        /// <summary>
        /// Leaves the path null, so WriteData on such an object fails inside its try and returns
        /// false.
        /// </summary>
        public MediaDB()
        {

        }
   
        public MediaDB(string afilename)
        {
            Stream MyFileStream = null;

            // The path is kept even when the file is missing, so a later write creates it there.
            _fileid = afilename;
            if (!File.Exists(_fileid))
            {
                return;
            }

            try
            {
                
             
                MyFileStream = File.Open(_fileid, FileMode.Open);  

                BinaryFormatter  SFormat = new BinaryFormatter();
                SFormat.Binder = new MediaDBBinder();
                MediaDB MyDB = (MediaDB)SFormat.Deserialize(MyFileStream);
                MyFileStream.Close();

                // Only these three fields are copied; Version stays empty until the next write
                // sets it.
                this.Position = MyDB.Position;
                this.NbrPlay = MyDB.NbrPlay;
                this.LastPlayed = MyDB.LastPlayed;

            }
            catch (InvalidCastException )
            {
                // A file that fails to read or holds another root type leaves the defaults: zero
                // plays, zero position and DateTime.MinValue.
                if (MyFileStream != null)
                    MyFileStream.Close();
            
            }
            catch (Exception )
            {
                if (MyFileStream != null)
                    MyFileStream.Close();
            }

        }

        public bool WriteResume(TimeSpan aTimeSpan)
        {
            Position=aTimeSpan;
            return WriteData();
        }

        public bool IncStatPlay()
        {
            NbrPlay += 1;
            LastPlayed=DateTime.Now;
            return WriteData();

        }

        public bool WriteData()
        {

            try
            {

                this.Version = "1.0.0";

                // File.Create replaces any earlier file; if the folder does not exist it throws
                // and the method returns false.
                Stream stream = File.Create(_fileid);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, this);

                stream.Close();
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        private sealed class MediaDBBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The assembly name is ignored; only these full type names resolve, and any other
                // makes deserialization throw, which the constructor catches.
                if (typeName == typeof(MediaDB).FullName)
                    return typeof(MediaDB);
                if (typeName == typeof(TimeSpan).FullName)
                    return typeof(TimeSpan);
                if (typeName == typeof(DateTime).FullName)
                    return typeof(DateTime);
                throw new System.Runtime.Serialization.SerializationException("Unexpected type " + typeName);
            }
        }
    }
}
