/*
 * Keeps a filename-to-save-date map that survives Unity serialization by copying it into two
 * parallel string lists before serializing and rebuilding it from them afterwards. Unknown names
 * read as an empty string, and setting a date overwrites any earlier one.
 */
using System ;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild.RDS
{
    [System.Serializable]
    public class CacheFilesSaveDateInfo : ISerializationCallbackReceiver
    {
        // --- public ---------------------------
        public string filePath ;
        // --------------------------------------

        public Dictionary<string, string> fileToSaveDate = new Dictionary<string, string>();

        // unity serialize doesn't work on Dictionary class.
        public List<string> _keys = new List<string>() ;
        public List<string> _values = new List<string>() ;

        public void OnBeforeSerialize()
        {
            // Clearing first stops repeated serialization from appending duplicate pairs.
            _keys.Clear() ; 
            _values.Clear() ;
            foreach ( KeyValuePair<string,string> kvp in fileToSaveDate)
            {
                _keys.Add ( kvp.Key) ;
                _values.Add ( kvp.Value) ;
            }
        }

        public void OnAfterDeserialize()
        {
            fileToSaveDate = new Dictionary<string, string>() ;
            // Pairs only up to the shorter list, e.g. 3 keys and 2 values restore 2 entries; for a
            // repeated key the first value is kept.
            for ( int i = 0 ; i != Math.Min(_keys.Count, _values.Count ) ; i++)
            {
                if ( !fileToSaveDate.ContainsKey ( _keys[i]))
                    fileToSaveDate.Add ( _keys[i], _values[i]) ;
            }
        }

        public void CopyFrom ( CacheFilesSaveDateInfo other) {
            // Replaces the contents rather than merging; the other instance is only read.
            fileToSaveDate.Clear() ;
            foreach ( KeyValuePair<string,string> kvp in other.fileToSaveDate)
            {
                fileToSaveDate.Add ( kvp.Key, kvp.Value) ;
            }
        }
        
        public void SetFilenameSaveDate ( string filename, string date) {
            if ( fileToSaveDate.ContainsKey ( filename)) {
                fileToSaveDate[filename] = date ;
            }else {
                fileToSaveDate.Add ( filename, date) ;
            }
        }

        public string GetSaveDate ( string filename){
            if ( fileToSaveDate.ContainsKey ( filename)) {
                return fileToSaveDate[filename] ;
            }
            // An empty string means no date is recorded for that name.
            return "" ;
        }
    }
}
