/*
 * Shared constants, the kind of folder being browsed, and the callback signature for loading a
 * media item.
 */
namespace AVideoBrowser.Code
{
    internal static class Const
    {
        public const int CSizex = 205;
        public const int CSizey = 0;
    }//class

    public enum FolderType
    {
        Regular,
        Library,
        Search,
        PlayList
    }

    //declarations
    public delegate void OnLoadMedia(string AMediaName);
    
}
