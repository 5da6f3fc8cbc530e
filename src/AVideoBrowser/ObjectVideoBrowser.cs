/*
 * Serializable container holding a version string, an LCS instance and a root Folder tree, each
 * given a non-null default.
 */
using System;
using System.Xml.Serialization;
using AVideoBrowser.Code;
using ALibrary.Code;

namespace AVideoBrowser
{
    [Serializable]
    public class ObjectVideoBrowser
    {
        public string Version="";
        public LCS _CL = new LCS();
        public Folder Root = new Folder();// the structure tree of the folders

        public ObjectVideoBrowser()
        {

        }
    }
}
