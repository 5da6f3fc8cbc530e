using System;
using System.Collections.Generic;

namespace AVideoBrowser.Code
{
    [Serializable]

    public class Folders : List<Folder>
    {
        public Folders()
        {
        }

        /// <summary>
        /// Inserts at index 0, so the folder added last comes first. With AListMedias null the new
        /// folder keeps its own empty list.
        /// </summary>
        public void AjoutFolder(Folder AParent, string ATitle, string AStrFolder, Medias AListMedias, int MediaCount)
        {
          Folder item = new Folder();
            item.Parent= AParent;
          item.Title = ATitle;
          item.FullName = AStrFolder;
          if (AListMedias != null)
          {
              item.ListMedias = AListMedias;
          }
          item.VideoCount = MediaCount;
          base.Insert(0, item);
        }

      /// <summary>
      /// Finds the node for AStrFolder or creates it, creating missing ancestors recursively. E.g.
      /// with root D:\Videos, D:\Videos\Kids\Cartoons creates Kids and then Cartoons (Title
      /// "Cartoons"). The path must contain a directory separator, or the Substring call throws. Matching is
      /// exact and case-sensitive.
      /// </summary>
      public Folder Ajout(Folder ARoot, string AStrFolder, Media AMedia)
        {
          Folder tfitem = null;
          string tmpFolder = AStrFolder.Substring(0, AStrFolder.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
          tfitem = ARoot.FindFolderByString(AStrFolder);
          if (tfitem == null)
          {
            tfitem = new Folder();
            tfitem.Parent = ARoot.FindFolderByString(tmpFolder);

            if (tfitem.Parent == null)
            {
              tfitem.Parent = Ajout(ARoot, tmpFolder, null);
            }
            tfitem.Title = AStrFolder.Substring(AStrFolder.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1, AStrFolder.Length - AStrFolder.LastIndexOf(System.IO.Path.DirectorySeparatorChar) - 1);
            tfitem.FullName = AStrFolder;
            tfitem.AssignInfo();
            tfitem.Parent.ListFolders.Add(tfitem);
          }
          // The media goes only into this folder's list, and the count rises for this folder and
          // its ancestors.
          if (AMedia != null)
          {
            tfitem.ListMedias.Add(AMedia);
            tfitem.IncVideoCount();
          }
          return tfitem;

        }
    }
}
