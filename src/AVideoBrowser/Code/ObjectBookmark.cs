/*
 * Serializable bookmark record: two strings, an LCS object and a string list, the last two created
 * non-null by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using ALibrary.Code;


namespace AVideoBrowser.Code
{
    [Serializable]
    public class ObjectBookmark
    {
        public string Version = "";
        public string PublicKeyToken="";
        public LCS _CL;
        public List<string> _StrList;

        public ObjectBookmark()
        {
            _StrList=new List<string>();
            _CL = new LCS();
        }

    }
}
