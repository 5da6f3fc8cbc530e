/*
 * Drives the add-in as its pages would, calling a method on Applic or PlayList after most tests
 * first build the Videos library through the harness. Where a call queues work,
 * Application.RunUntilIdle runs it before anything is checked. Results are read off the host and
 * the disk: the on-screen page's name and property names, the dialogs shown, what was played or
 * navigated to, and files written under the harness folder. Each test owns its Harness, so no
 * state carries from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AVideoBrowser.Code;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace AVideoBrowser.Tests
{
    /// <summary>
    /// One test a job of the add-in, from its start as the program joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Checks the page name and the exact set of property names. Both sides are sorted, so
        /// order is ignored, but any extra or missing property fails.
        /// </summary>
        private static void AssertPage(string name, params string[] properties)
        {
            Assert.Equal(name, Harness.Page.Name);
            Assert.Equal(properties.OrderBy(p => p), Harness.Page.Properties.Keys.OrderBy(p => p));
        }

        [Fact]
        public void LaunchOpensTheMenuAndStopsAtTheStringTable()
        {
            using (Harness h = new Harness())
            {
                // Even before any library is built, the menu opens on the Video Library folder.
                AssertPage("Menu", "Applic", "Folder", "PlayList");
                Assert.Equal("Video Library", ((Folder)Harness.Page.Properties["Folder"]).Title);
                // The launch is expected to end in this PLError @3 dialog. IsBusy being false
                // below shows the job still finished.
                Assert.Contains(h.Env.Dialogs, d => d.StartsWith("PLError @3: ") && d.Contains("is not part of this project"));
                Assert.False(h.Applic.IsBusy);
            }
        }

        [Fact]
        public void BuildTreeReadsTheVideosLibrary()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                // Five videos: Film, Toon, the Matrix and Ronin DVDs, and Clip through its
                // shortcut. Counts include subfolders, so Kids counts Toon from Cartoons.
                Assert.Equal(5, h.Library.VideoCount);
                Assert.Equal(1, h.Find("Kids").VideoCount);
                Assert.Equal("Toon", h.Find("Kids/Cartoons").ListMedias.Single().Title);
                // Subfolders come first in name order, then the media.
                Assert.Equal(new[] { "Kids", "Links", "Movies", "Film" }, h.Library.ListMediaItems.Select(i => i.Title));
                Movie matrix = h.Matrix;
                Assert.Equal("The Matrix", matrix.Title);
                // Matrix, with its VIDEO_TS folder, is not marked as a false DVD.
                Assert.False(matrix.IsFalseDVD);
                Media clip = h.Find("Links").ListMedias.Single();
                // The shortcut is resolved: the media's full name is its target, not the .lnk
                // file.
                Assert.Equal(Path.Combine(h.Dir, "outside", "Clip.avi"), clip.FullName);
                string images = Path.Combine(h.Dir, "config", "AVideoBrowser", "Images");
                // Thumbnails are cached under the application-data folder, which the harness
                // pointed into its own folder.
                Assert.StartsWith(images, Path.GetFullPath(h.Find("Kids").ImageFileName));
                // Of the pictures under Kids, only Toon.png fits 300x150. Its 400x200 scaled into
                // the 300x159 box gives 300x150, while poster1 would give 212x159 and poster2
                // 127x159.
                using (Bitmap kids = new Bitmap(Path.GetFullPath(h.Find("Kids").ImageFileName)))
                    Assert.Equal(new System.Drawing.Size(300, 150), kids.Size);
                // The library picture fills the whole 300x159 box instead of keeping one picture's
                // proportions.
                using (Bitmap library = new Bitmap(Path.GetFullPath(h.Library.ImageFileName)))
                    Assert.Equal(new System.Drawing.Size(300, 159), library.Size);
            }
        }

        [Fact]
        public void RefreshClearsTheTreeAndPreparesAgain()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                // A cache file in TEMP that Refresh has to delete.
                string cache = h.Write("tmp/AVideoBrowserData.dat", "cache");
                // Counting dialogs first lets the check below see only the ones Refresh adds.
                int dialogs = h.Env.Dialogs.Count;
                h.Applic.Refresh();
                Application.RunUntilIdle();
                Assert.False(File.Exists(cache));
                Assert.Empty(h.Applic.Root.ListFolders);
                // Refresh prepares again and stops at the same error as the launch, with exactly
                // one new dialog.
                Assert.StartsWith("PLError @3", h.Env.Dialogs.Skip(dialogs).Single());
                Assert.False(h.Applic.IsBusy);
            }
        }

        [Fact]
        public void DisplayFolderShowsItsItems()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                Folder kids = h.Find("Kids");
                h.Applic.DisplayFolder(kids);
                Application.RunUntilIdle();
                AssertPage("Menu", "Applic", "Folder", "PlayList");
                Assert.Same(kids, Harness.Page.Properties["Folder"]);
                // Kids holds only the Cartoons folder, so the displayed list has one item.
                Folder cartoons = (Folder)h.Applic.ListMediaItems.Cast<MediaItem>().Single();
                Assert.Equal("Cartoons", cartoons.Title);
                // The image is bound as a file URL built from the cached thumbnail path.
                Assert.Equal("file://" + cartoons.ImageFileName, cartoons.Image.Source);
                h.Applic.DisplayFolder(h.Find("Movies"));
                Application.RunUntilIdle();
                // Movies are listed apart from media, and the listed movie is the tree's own
                // instance.
                Assert.Same(h.Matrix, h.Applic.ListMovies.Cast<Movie>().Single());
            }
        }

        [Fact]
        public void GotoInfoFolderShowsTheSynopsisOrTheCounts()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                // Kids has a folder.txt, so its info page shows that text along with a picture.
                h.Applic.GotoInfoFolder(h.Find("Kids"), "Info", true);
                AssertPage("Folder", "Applic", "Folder", "TextBrowser", "PlayList");
                Assert.StartsWith("Cartoons for the kids.", h.Applic.TextBrowser.Page1);
                Assert.NotNull(h.Applic.ImgDetail);
                h.Applic.GotoInfoFolder(h.Find("Movies"), "Info", true);
                // Movies has no synopsis, so the page falls back to counts, one per line,
                // separated by carriage returns.
                Assert.StartsWith("1 medias in total\r1 movies in this folder\r", h.Applic.TextBrowser.Page1);
            }
        }

        [Fact]
        public void GotoInfoMediaShowsTheSynopsisAndPicture()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.Applic.GotoInfoMedia(h.Film, true);
                AssertPage("Media", "Applic", "Media", "TextBrowser", "PlayList");
                Assert.StartsWith("A film about a long night.", h.Applic.TextBrowser.Page1);
                // The detail picture is Film.jpg beside the video, not the artwork cover that
                // ShowMediaImages starts from.
                Assert.Equal("file://" + Path.Combine(h.Videos, "Film.jpg"), h.Applic.ImgDetail.Source);
            }
        }

        [Fact]
        public void ShowMovieOpensTheDvdPage()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.Applic.ShowMovie(h.Matrix);
                AssertPage("DVD", "Applic", "Movie", "PlayList");
                Assert.Same(h.Matrix, Harness.Page.Properties["Movie"]);
                // The DVD picture is the folder.jpg inside the DVD folder, joined to it with a
                // backslash.
                Assert.Equal("file://" + h.Matrix.FullName + @"\folder.jpg", h.Applic.ImgDetail.Source);
            }
        }

        [Fact]
        public void PicturesAreBrowsed()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.Applic.ShowFolderImages(h.Find("Kids"));
                AssertPage("Images", "Applic", "ImageBrowse");
                ImageBrowse browse = h.Applic.ImgBrowse;
                // The posters under Kids are browsed in name order.
                Assert.EndsWith("poster1.jpg", browse.Img.Source);
                browse.Next();
                Assert.EndsWith("poster2.jpg", browse.Img.Source);
                // Taller than the screen: straight to the width mode.
                browse.ChangeMode(true);
                // Width mode sets the minimum and maximum to one size with a non-zero width.
                Assert.True(browse.MinSize == browse.MaxSize && browse.MaxSize.Width > 0);
                // The same ImageBrowse is reused for a media, starting at its artwork cover, and
                // for a DVD's cover.
                h.Applic.ShowMediaImages(h.Film);
                Assert.EndsWith(@"artwork\Film.jpg", browse.Img.Source);
                h.Applic.ShowCover(h.Matrix);
                Assert.Equal("file://" + h.Matrix.FullName + @"\folder.jpg", browse.Img.Source);
            }
        }

        [Fact]
        public void PlayMediaPlaysCountsAndResumes()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                // Play records are stored under bookmark/Medias, and that folder must exist for
                // the count to be written.
                Directory.CreateDirectory(Path.Combine(h.Dir, "bookmark", "Medias"));
                Media film = h.Film;
                h.Applic.PlayMedia(film, false);
                Application.RunUntilIdle();
                // The host records each play request as a media type and the path handed over.
                Assert.Equal(Tuple.Create(MediaType.Video, (object)film.FullName), h.Env.Played.Last());
                // Playing a media also bookmarks it.
                Assert.True(film.IsBookMark);
                // A fresh Media with the same path reads the record back from disk, so the count
                // was written and not only kept in memory.
                Assert.Equal(1, new Media { FullName = film.FullName }.MediaDB.NbrPlay);

                // Stopped at 5 minutes, then resumed.
                h.Env.MediaExperience.Transport.Position = TimeSpan.FromMinutes(5);
                // A play rate of 0 is taken as the stop, after which the position is saved.
                h.Env.MediaExperience.Transport.PlayRate = 0;
                Application.RunUntilIdle();
                Assert.Equal(TimeSpan.FromMinutes(5), new Media { FullName = film.FullName }.MediaDB.Position);
                h.Applic.PlayMedia(film, true);
                // Resuming seeks to the saved position.
                Assert.Equal(TimeSpan.FromMinutes(5), h.Env.MediaExperience.Transport.Position);

                h.Applic.PlayMedia(h.Matrix, false);
                Application.RunUntilIdle();
                Assert.Equal(Tuple.Create(MediaType.Dvd, (object)("DVD://" + h.Matrix.FullName)), h.Env.Played.Last());
            }
        }

        [Fact]
        public void BookMarkIsSavedAndRestored()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.Applic.BookMark(h.Film);
                Assert.True(h.Film.IsBookMark);
                Assert.True(h.Applic.IsMediaBookmarked);
                // The bookmark is written to Bookmark.dat under GlobalBookmark.
                Assert.True(File.Exists(Path.Combine(h.Dir, "bookmark", "Bookmark.dat")));

                h.Applic.Root.Clear();
                h.BuildLibrary();
                // A rebuilt tree carries no bookmark until a folder is displayed, which reads
                // Bookmark.dat back.
                Assert.False(h.Film.IsBookMark);
                h.Applic.DisplayFolder(h.Library);
                Application.RunUntilIdle();
                Assert.True(h.Film.IsBookMark);
            }
        }

        [Fact]
        public void SearchListsTheResults()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.Applic.GotoSearch(h.Library);
                // The search page carries no play list.
                AssertPage("Search", "Applic", "Folder");
                h.Applic.Search("matrix", "Title", h.Library);
                Application.RunUntilIdle();
                // Results appear in the menu as a folder named Search results. The lower-case text
                // still matched The Matrix.
                AssertPage("Menu", "Applic", "Folder");
                Assert.Equal("Search results", ((Folder)Harness.Page.Properties["Folder"]).Title);
                Assert.Same(h.Matrix, h.Applic.ListMovies.Cast<Movie>().Single());
                Assert.False(h.Applic.IsBusy);
            }
        }

        [Fact]
        public void SettingsCreateTheFoldersAndStopAtTheStringTable()
        {
            using (Harness h = new Harness())
            {
                h.Applic.GoToSettings();
                AssertPage("Settings", "Applic");
                string bookmarks = Path.Combine(h.Dir, "newbookmarks");
                // SaveSettings throws partway, yet the bookmark folder it was given is already
                // created and stored with a trailing backslash.
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Applic.SaveSettings(bookmarks, "", "", ""));
                Assert.True(Directory.Exists(bookmarks));
                Assert.Equal(bookmarks + @"\", h.Applic.GlobalBookmark);
            }
        }

        [Fact]
        public void PlayListPlaysItsEntriesInTurn()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                PlayList list = h.PlayList;
                list.AddToPlayList(h.Film);
                Application.RunUntilIdle();
                // Adding to an empty list plays the entry at once.
                Assert.Equal(h.Film.FullName, h.Env.Played.Last().Item2);
                // PlayAll appends the folder's media after Film instead of replacing it.
                list.PlayAll(h.Find("Kids/Cartoons"), false);
                Application.RunUntilIdle();
                list.GotoPlayList(true);
                AssertPage("PlayList", "Applic", "PlayList", "Folder");
                Assert.Equal(new[] { "Film", "Toon" }, list.ListDataSetItems.Cast<MediaItem>().Select(i => i.Title));

                // No duration in the metadata: the length stays unknown.
                h.Env.MediaExperience.MediaMetadata.Remove("Duration");
                list.Next();
                Assert.Equal(h.Toon.FullName, h.Env.Played.Last().Item2);
                list.Previous();
                // Previous goes back to the first entry.
                Assert.Equal(0, list.CurrentIndex);

                // The video ends, a few seconds before a minute of its length: the next entry plays.
                MediaTransport transport = h.Env.MediaExperience.Transport;
                h.Env.MediaExperience.MediaMetadata["Duration"] = "00:02:01";
                list.SetIndex(h.Film);
                // With a 121-second length, a stop at 118 seconds counts as the end, so the list
                // moves on.
                transport.Position = TimeSpan.FromSeconds(118);
                transport.PlayRate = 0;
                Application.RunUntilIdle();
                Assert.Equal(1, list.CurrentIndex);
                Assert.Equal(h.Toon.FullName, h.Env.Played.Last().Item2);
                // The entry now playing is marked as the list's current one.
                Assert.True(h.Toon.IsCurrentPlayList);

                // Clear empties the list, so the next add plays at once again.
                list.Clear();
                Assert.Equal(0, list.Count);
                Media clip = h.Find("Links").ListMedias.Single();
                list.AddToPlayList(clip);
                Application.RunUntilIdle();
                Assert.Equal(clip.FullName, h.Env.Played.Last().Item2);
            }
        }

        [Fact]
        public void SavePlayListWritesTheListAndItsPicture()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.PlayList.AddToPlayList(h.Film);
                // A movie goes into the list beside a media.
                h.PlayList.AddToPlayList(h.Ronin);
                Application.RunUntilIdle();
                h.PlayList.GotoPlayList(true);
                h.PlayList.GotoSave();
                AssertPage("SavePlayList", "Applic", "PlayList");
                // Saving returns true and goes back to the play list page.
                Assert.True(h.PlayList.SavePlayList("Party"));
                Assert.Equal("PlayList", Harness.Page.Name);
                string asx = File.ReadAllText(Path.Combine(h.Dir, "playlists", "Party.asx"));
                Assert.Contains("<Ref href = \"" + h.Film.FullName + "\"/>", asx);
                // A media is written by its full name, a movie by its video file.
                Assert.Contains("<Ref href = \"" + h.Ronin.VideoFile + "\"/>", asx);
                // The list's picture fills the full 300x159 box.
                using (Bitmap cover = new Bitmap(Path.Combine(h.Dir, "playlists", "Party.jpg")))
                    Assert.Equal(new System.Drawing.Size(300, 159), cover.Size);
            }
        }

        [Fact]
        public void LoadPlayListFillsTheListAndPlays()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                h.Write("playlists/Party.asx", "<Asx Version = \"3.0\" ><Entry><Ref href = \"" + h.Toon.FullName + "\"/></Entry><Entry><Ref href = \"" + h.Film.FullName + "\"/></Entry></Asx>");
                h.PlayList.GotoPlayList(true);
                h.PlayList.GotoLoad();
                AssertPage("LoadPlayList", "Applic", "Folder", "PlayList");
                // The saved .asx file appears as one media named after the file.
                Media party = h.PlayList.ListPlayList.Cast<Media>().Single();
                Assert.Equal("Party", party.Title);
                List<Thread> threads = new List<Thread>();
                // Every change notification raised during the load is recorded with its thread.
                h.PlayList.PropertyChanged += (sender, property) => threads.Add(Thread.CurrentThread);
                h.PlayList.LoadPlayList(party);
                Application.RunUntilIdle();
                // Notifications raised by LoadPlayList reach listeners on the application thread.
                Assert.All(threads, thread => Assert.Same(Application.ApplicationThread, thread));
                Assert.Equal("PlayList", Harness.Page.Name);
                // Entries keep the file's order, and the first one plays.
                Assert.Equal(new[] { "Toon", "Film" }, h.PlayList.ListItems.Select(i => i.Title));
                Assert.Equal(h.Toon.FullName, h.Env.Played.Last().Item2);
            }
        }

        [Fact]
        public void PlayListInfoOpensTheMediaOrDvdPage()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                // The page follows the item's kind: a media opens the Media page, and a movie
                // opens the DVD page below.
                h.PlayList.GotoInfoMedia(h.Film, true);
                AssertPage("Media", "Applic", "Media", "TextBrowser", "PlayList");
                h.PlayList.GotoInfoMedia(h.Matrix, true);
                AssertPage("DVD", "Applic", "Movie", "PlayList");
            }
        }

        [Fact]
        public void GotoLegendOpensTheRemoteLegend()
        {
            using (Harness h = new Harness())
            {
                h.Applic.GotoLegend();
                AssertPage("LegendRem", "Applic", "Folder", "PlayList");
            }
        }

        [Fact]
        public void GoToWebSiteNavigates()
        {
            using (Harness h = new Harness())
            {
                h.Applic.GoToWebSite();
                // The host records the navigation instead of carrying it out.
                Assert.Equal("http://mediasite.example/", h.Env.NavigatedTo.Single());
            }
        }

        [Fact]
        public void LicenceStateIsUnregisteredAndItsTextsAreWithheld()
        {
            using (Harness h = new Harness())
            {
                // Without a licence file the add-in is unregistered, and reading either licence
                // text throws.
                Assert.True(h.Applic.IsUnregistered);
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Applic.TxtRegNotValid);
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Applic.GetLicenseText);
            }
        }
    }
}
