/*
 * Builds the movie list from DVD metadata. AjoutRepertoireDvd finds each *dvdid.xml under a
 * folder, reads the disc ID, loads that ID's cached XML file, and turns each entry with both a
 * title and a genre into a Movie, which scans its own folder for pictures and a video file before
 * being added. Movies go into the inherited list through Add; this method leaves the separate list
 * behind the Movie property untouched.
 */
using System;
using System.Collections.Generic;
using ALibrary.Code;
using Microsoft.MediaCenter.UI;
using System.IO;
using System.Xml;


namespace AVideoBrowser.Code
{
    [Serializable]
    public class Movies : List<Movie>
    {

        public Movies()
        {
            this._Movies = new List<Movie>();
         
        }

    private List<Movie> _Movies;


        public List<Movie> Movie
        {
            get { return _Movies; }
            set { _Movies = value; }

        }


        /// <summary>
        /// Returns an empty string on success or when AFolder does not exist, otherwise the error
        /// text, also saved to ADError.txt under TEMP. A failure ends the whole scan, but movies
        /// added before it stay in the list.
        /// </summary>
        public string AjoutRepertoireDvd(string AFolder, Folder AFold, bool IsScanSubFolder,string FolderDVDInfo)
        {

            string FolderMC = "";
            string FullName="";
            int errStep = 0;
            try
            {

           
                if(FolderDVDInfo=="")
                {
                   // GetDirectoryName drops the last folder of ApplicationData, so
                   // …\AppData\Roaming becomes …\AppData before
                   // Roaming\Microsoft\eHome\DvdInfoCache\ is appended.
                   FolderMC = Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)) + "\\Roaming\\Microsoft\\eHome\\DvdInfoCache\\";
                }
                else
                {
                    // A supplied folder must end with a separator, since the ID file name is
                    // appended directly.
                    FolderMC = FolderDVDInfo;
                }

                DirectoryInfo diR = new DirectoryInfo(AFolder);
                if (!diR.Exists)
                    return "";

                errStep = 1;


                XmlDocument dvdXml = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities the files refer
                // to.
                dvdXml.XmlResolver = null;
                errStep = 2;
                XmlDocument dvdid = new XmlDocument();
                dvdid.XmlResolver = null;
                errStep = 3;
                XmlNodeList nodes, noIDs;
                string dvdTitle;


                errStep = 4;
                FileInfo[] rgFiles;
                if (IsScanSubFolder == true)
                {
                    rgFiles = diR.GetFiles("*dvdid.xml", SearchOption.AllDirectories);
                }
                else
                {
                    rgFiles = diR.GetFiles("*dvdid.xml", SearchOption.TopDirectoryOnly);
                }

                errStep = 5;
                foreach (FileInfo fi in rgFiles)
                {
                    errStep = 6;
                    // Both documents are reused for every file; each Load replaces the previous
                    // contents.
                    dvdXml.Load(fi.FullName);
                   
                    FullName = fi.FullName;
                    
                    errStep = 7;
                    noIDs = dvdXml.GetElementsByTagName("ID");

                    errStep = 8;
                    // Only the first ID element is used; a file with none makes noIDs[0] null, and
                    // the resulting exception ends the scan through the catch.
                    dvdid.Load(FolderMC + noIDs[0].InnerText + ".xml");

                    errStep = 9;
                    nodes = dvdid.GetElementsByTagName("dvdTitle");
                   
                    errStep = 10;
                    // Entries lacking a dvdTitle or a genre element are skipped without any
                    // message.
                    if (nodes.Count != 0)
                    {
                        dvdTitle = nodes[0].InnerText;

                        errStep = 11;
                        nodes = dvdid.GetElementsByTagName("genre");
                     
                        errStep = 12;
                        if (nodes.Count != 0)
                        {

                            errStep = 14;
                            Movie movieInfo = new Movie();

                            // FullName is the folder holding the dvdid file and Uid is the disc
                            // ID, so the MediaDB file is named after the ID.
                            movieInfo.FullName = fi.DirectoryName;
                            movieInfo.Uid = noIDs[0].InnerText;
                            movieInfo.Title = dvdTitle;
                            movieInfo.genre = nodes[0].InnerText;

                            errStep = 15;
                            nodes = dvdid.GetElementsByTagName("releaseDate");
                            if (nodes.Count != 0)
                            {
                                // Example: 1999 01 01 becomes 1999; other dates pass unchanged.
                                movieInfo.ReleaseDate = nodes[0].InnerText.Replace(" 01 01", "");
                            }

                            nodes = dvdid.GetElementsByTagName("duration");
                            if (nodes.Count != 0)
                            {
                                movieInfo.Duration = nodes[0].InnerText;
                            }

                            // A duration with no h or m letter is taken as minutes: 120 becomes
                            // 120 min, 1h 30m stays as is, and a missing value becomes " min".
                            if (movieInfo.Duration.IndexOf('h')==-1 &&
                                movieInfo.Duration.IndexOf('m') == -1 &&
                                movieInfo.Duration.IndexOf('H') == -1 &&
                                movieInfo.Duration.IndexOf('M') == -1 )
                            {

                                movieInfo.Duration = movieInfo.Duration + " min";
                            }


                            nodes = dvdid.GetElementsByTagName("studio");
                            if (nodes.Count != 0)
                            {
                                movieInfo.Studio = nodes[0].InnerText;
                            }

                            nodes = dvdid.GetElementsByTagName("leadPerformer");
                            if (nodes.Count != 0)
                            {
                                movieInfo.LeadPerformer = nodes[0].InnerText;
                            }

                            nodes = dvdid.GetElementsByTagName("director");
                            if (nodes.Count != 0)
                            {
                                movieInfo.Director = nodes[0].InnerText;
                            }

                            nodes = dvdid.GetElementsByTagName("language");
                            if (nodes.Count != 0)
                            {
                                movieInfo.Language = nodes[0].InnerText;
                            }
                            

                            nodes = dvdid.GetElementsByTagName("MPAARating");
                            if (nodes.Count != 0)
                            {
                                movieInfo.MPAARating = nodes[0].InnerText;
                            }

                            nodes = dvdid.GetElementsByTagName("synopsis");
                            if (nodes.Count != 0)
                            {
                                movieInfo.Synopsis = nodes[0].InnerText +"\r\n ";
                            }



                            errStep = 16;

                            movieInfo.TitleSort = movieInfo.RemoveDenominator(dvdTitle);
                        
                            
                            errStep = 17;
                            movieInfo.Image = null;

                            movieInfo.CatDraw = false;

                            
                            errStep = 18;
                            // The picture and video scans run before Add, so every stored movie
                            // already has its gallery and VideoFile.
                            movieInfo.GetListImages();

                         

                            errStep = 19;
                            movieInfo.GetVideoFile();
                            
                            


                            errStep = 20;
                            this.Add (movieInfo);

                            // Folder stays null when AFold is null; AssignBackdrop reads Folder
                            // only for a movie without its own backdrop.
                            if (AFold  != null)
                            {
                                errStep = 21;
                                movieInfo.Folder = AFold;
                                AFold.IncVideoCount();
                            }
                        }
                    }
       
                }
            }
            catch (Exception e)
            {

                string z = "ADError @ " + AFolder + " \n> " + FullName + "\n> " + errStep + "\n> " + e.Message;

                string HomeTemp = System.Environment.GetEnvironmentVariable("TEMP") + "\\AVideoBrowserData";
                FileUtil.SaveStringToFile(z, HomeTemp + "\\ADError.txt");
                return z;
            }


            return "";
            
        }

    }
}
