/*
 * Scans a directory tree and builds the library's folder tree under a root Folder, calling
 * Folders.Ajout to find or create each file's folder. Shortcuts are resolved first. DVD
 * directories, found through shortcuts or .dvdid.xml files, become movies of the containing
 * folder. Other media files become Media objects placed in their folder's list, which also raises
 * the counts, rather than in this list. On failure, an error text with the last step reached is
 * saved to a file and returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;

namespace AVideoBrowser.Code
{
    [Serializable]
    public class Medias : List<Media>
    {
      public Medias()
      {
      }

      /// <summary>
      /// Returns "" on success or when AStrFolder does not exist, and an error string otherwise.
      /// ctr is a caller-owned counter that shows progress every 100 files.
      /// </summary>
      public string AjoutRepertoire(string AStrFolder, Folder ARoot, OnLoadMedia aLoadMediaEvent, Applic aApplic, ref int ctr, string FolderDVDInfo)
      { 
        string _FullName = "";
        string rt = "";

        DirectoryInfo dirInfo = new DirectoryInfo(AStrFolder);
        // Check if the directory exists
        if (dirInfo.Exists == false)
              return "";
        // step records the last step reached, so the number in the error text shows where the
        // scan stopped.
        int step = 0;
        FileInfo[] files;
        try
        {
          // One recursive listing of the whole tree: if any subdirectory cannot be read, nothing
          // is scanned and the error reports step 0.
          files = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
          step = 1;
        }
        catch(Exception e)
        {
          rt = "ARError @ " + AStrFolder + " \n>" + step.ToString() + "\n>" + e.Message;
          string tmpFolder = Environment.GetEnvironmentVariable("TEMP") + "\\AVideoBrowserData";
          ALibrary.Code.FileUtil.SaveStringToFile(rt, tmpFolder + "\\ARError.txt");
          return rt;
        }
        try
        {
          foreach (FileInfo info2 in files)
          {
            string tfile = info2.FullName;
            _FullName = tfile;
            bool isShortcut = false;
            step = 2;
            if (aLoadMediaEvent != null)
            {
              aLoadMediaEvent(info2.FullName);
            }
            step = 3;
            ctr++;
            if (ctr % 100 == 0)
            {
              aApplic.TitleProcess = "Refreshing Library...Media " + ctr.ToString();
            }
            if (ALibrary.Code.DetectMedia.IsShortcut(info2.FullName))
            {
                step = 4;
                isShortcut = true;
                // From here tfile is the shortcut's target; a target that is itself a media file
                // skips the DVD checks and is handled as media below.
                tfile = ALibrary.Code.SLink.ResolveShortcut(info2.FullName);

                step = 5;
                if (!ALibrary.Code.DetectMedia.IsMediaFile(tfile))
                {
                  Folder fitem2;

                  // Handling shortcut
                  if (Directory.Exists(tfile + "\\VIDEO_TS\\") | File.Exists(tfile + "\\VIDEO_TS.IFO"))
                  {
                    step = 6;
                    // The DVD target becomes a movie of the folder containing the shortcut, not of
                    // the target's own parent.
                    Folder tFolder = ARoot.ListFolders.Ajout(ARoot, info2.DirectoryName, null);
                    step = 7;
                    tFolder.ListMovies.AjoutRepertoireDvd(tfile, tFolder, false, FolderDVDInfo);
                    step = 8;
                  }
                  else
                  {
                    step = 9;
                    DirectoryInfo dirInfo2 = new DirectoryInfo(tfile);
                    step = 10;
                    if (dirInfo2.Exists && dirInfo2.GetFiles("*.dvdid.xml", SearchOption.TopDirectoryOnly).GetLength(0) > 0)
                    {
                      step = 11;
                      fitem2 = ARoot.ListFolders.Ajout(ARoot, info2.DirectoryName, null);
                      step = 12;
                      rt = fitem2.ListMovies.AjoutRepertoireDvd(tfile, fitem2, false, FolderDVDInfo);
                      if(rt != "")
                          aApplic.TitleProcess = "Error with " + tfile;
                      step = 14;
                    }

                  }

                }
                
            }

            if (tfile.ToUpper().EndsWith("DVDID.XML"))
            {
                // Handling directory movie
                step = 15;
                // For D:\Videos\Film\Film.dvdid.xml, the movie directory D:\Videos\Film is added
                // to the folder D:\Videos.
                Folder fitem3 = ARoot.ListFolders.Ajout(ARoot, info2.Directory.Parent.FullName, null);
                step = 16;
                rt = fitem3.ListMovies.AjoutRepertoireDvd(info2.DirectoryName, fitem3, false, FolderDVDInfo);
                if(rt != "")
                    aApplic.TitleProcess = "Error with " + tfile;

                step = 17;
            }
            else if (ALibrary.Code.DetectMedia.IsMediaFile(tfile))
            {
                step = 18;
                // Film.avi next to Film.dvdid.xml is skipped here, since that directory is already
                // handled as a DVD movie.
                if (!File.Exists(Path.GetDirectoryName(tfile) + "\\" + Path.GetFileNameWithoutExtension(tfile) + ".dvdid.xml"))
                {
                    Media item = new Media();
                    step = 19;
                    item.Title = Path.GetFileNameWithoutExtension(tfile);
                    step = 20;
                    item.FullName = tfile;
                    // A shortcut's media is placed under the folder holding the shortcut, while
                    // FullName keeps the target path.
                    item.Folder = ARoot.ListFolders.Ajout(ARoot, Path.GetDirectoryName(info2.FullName), item);
                    step = 21;
                    // The FileInfo describes the shortcut file, not the target, so shortcuts get
                    // null instead.
                    if (isShortcut)
                        item.AssignInfo(null);
                    else
                        item.AssignInfo(info2);
                }
            }


          }
        }
        catch (Exception e)
        {
          // An exception ends the whole scan; files after the failing one are not processed.
          rt = "ARError @ " + _FullName + " \n>" + step.ToString() + "\n>" + e.Message;
          string tmpFolder = Environment.GetEnvironmentVariable("TEMP") + "\\AVideoBrowserData";
          ALibrary.Code.FileUtil.SaveStringToFile(rt, tmpFolder + "\\ARError.txt");
          return rt;
        }

        return "";
      }

      /// <summary>
      /// Exact, case-sensitive comparison on FullName; returns the first match or null.
      /// </summary>
      public Media FindByName(string AName)
      {
        foreach (Media media in this)
        {
          if (media.FullName == AName)
            return media;
        }
        return null;

      }

    }

}
