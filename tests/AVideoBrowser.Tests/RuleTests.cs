/*
 * Checks single rules, mostly on objects built directly from files in the harness folder rather
 * than through the pages. The rules cover a media's picture, cover, synopsis and size, thumbnails
 * and composite pictures, shortcut and licence reading, library lookup, search modes, text paging,
 * picture sizing, play list order, bookmarks, play records and DVD metadata. Every test except the
 * TextBrowser one opens a Harness for its private folder and environment. Several feed empty,
 * missing or malformed input on purpose and check the fallback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ALibrary.Code;
using AVideoBrowser.Code;
using Microsoft.MediaCenter.UI;
using Microsoft.WindowsAPICodePack.Shell;
using Xunit;

namespace AVideoBrowser.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void MediaFindsItsPictureCoverAndSynopsis()
        {
            using (Harness h = new Harness())
            {
                // A Folder with only a path, enough for the media to look beside its own file.
                Folder folder = new Folder { FullName = Path.Combine(h.Dir, "v") };
                string picture = h.Picture("v/Film.png", 10, 10);
                h.Picture("v/artwork/Film.jpg", 10, 10);
                h.Write("v/Film.txt", "Synopsis é");
                Media film = new Media { FullName = h.Write("v/Film.avi", "video"), Folder = folder };
                // With the file's info, the media looks beside the file for a picture, an artwork
                // cover and a .txt synopsis of the same base name.
                film.AssignInfo(new FileInfo(film.FullName));
                // A .png of the same base name is taken as the picture and kept as a full path,
                // while the cover is stored relative to the folder.
                Assert.Equal(picture, film.ImageFileName);
                Assert.Equal(@"artwork\Film.jpg", film.CoverImg);
                Assert.True(film.IsSynopsis);
                // The synopsis keeps the accented character and gets a CRLF and a space appended.
                Assert.Equal("Synopsis é\r\n ", film.GetSynopsis());

                Media bare = new Media { FullName = h.Write("v/Bare.avi", "video"), Folder = folder };
                // Without file info and with no matching files, every field is an empty string,
                // not null.
                bare.AssignInfo(null);
                Assert.Equal("", bare.ImageFileName);
                Assert.Equal("", bare.CoverImg);
                Assert.False(bare.IsSynopsis);
            }
        }

        [Fact]
        public void MediaInfoGivesSizeAndPlaysWhenKnown()
        {
            using (Harness h = new Harness())
            {
                Directory.CreateDirectory(Path.Combine(h.Dir, "bookmark", "Medias"));
                Media film = new Media { FullName = h.Write("v/Film.avi", new string('x', 1536)), Folder = new Folder() };
                film.AssignInfo(new FileInfo(film.FullName));
                // 1536 bytes show as 1536 / 1024 = 1.5 KB.
                Assert.StartsWith("Size : 1.5 KB\rDate : ", film.GetInfo());
                // The play-count line is left out until a play has been counted.
                Assert.DoesNotContain("played", film.GetInfo());
                film.MediaDB.IncStatPlay();
                Assert.Contains("\rNumber of times played : 1\r", film.GetInfo());
                // The info ends with the full path and the same CRLF-and-space tail as a synopsis.
                Assert.EndsWith(film.FullName + "\r\n ", film.GetInfo());

                Media target = new Media { FullName = film.FullName, Folder = new Folder() };
                target.AssignInfo(null);
                // Same path but no FileInfo gives no size line, so the size comes from the
                // FileInfo, not from the path.
                Assert.DoesNotContain("Size", target.GetInfo());
            }
        }

        [Fact]
        public void ThumbnailsKeepProportionsAndMissingPicturesWriteNothing()
        {
            using (Harness h = new Harness())
            {
                int width, height;
                string dest = Path.Combine(h.Dir, "cache", "thumb.jpg");
                // 600x300 into a 300x159 box: the scale is the smaller of 300/600 and 159/300,
                // which is 0.5, giving 300x150.
                ScreenUtil.MakeThumbnail(300, 159, h.Picture("wide.jpg", 600, 300), dest, out width, out height);
                using (Bitmap thumb = new Bitmap(dest))
                    Assert.Equal(new System.Drawing.Size(300, 150), thumb.Size);
                Assert.Equal(300, width);
                Assert.Equal(150, height);

                string none = Path.Combine(h.Dir, "cache", "none.jpg");
                // An empty source writes no file and reports a size that sums to zero.
                ScreenUtil.MakeThumbnail(300, 159, "", none, out width, out height);
                Assert.False(File.Exists(none));
                Assert.Equal(0, width + height);

                string three = Path.Combine(h.Dir, "cache", "three.jpg");
                // With a tall picture, an empty name and a missing file, the composite still fills
                // the whole box.
                ScreenUtil.DrawOneImage(300, 159, h.Picture("tall.jpg", 100, 400), "", Path.Combine(h.Dir, "missing.jpg"), three);
                using (Bitmap picture = new Bitmap(three))
                    Assert.Equal(new System.Drawing.Size(300, 159), picture.Size);
            }
        }

        [Fact]
        public void ShortcutResolvesToItsTarget()
        {
            using (Harness h = new Harness())
            {
                string lnk = h.WriteShortcut("Clip.lnk", "/data/videos/", "Clip.avi");
                // The target is the base path followed by the suffix.
                Assert.Equal("/data/videos/Clip.avi", SLink.ResolveShortcut(lnk));
            }
        }

        [Fact]
        public void LicenceFilesAreReadAndRefused()
        {
            using (Harness h = new Harness())
            {
                string serial = "";
                // An existing file still yields a message, fills the serial from its text and
                // leaves the add-in unregistered.
                Assert.NotEqual("", License.ReadLicense(h.Write("AVideoBrowser.lic", "SERIAL-1"), ref serial, "AVideoBrowser", "AVID-1"));
                Assert.Equal("SERIAL-1", serial);
                Assert.False(License.IsRegistered);
                // For a missing file, the message names the path.
                Assert.Contains("missing.lic", License.ReadLicense(Path.Combine(h.Dir, "missing.lic"), ref serial, "AVideoBrowser", "AVID-1"));
            }
        }

        [Fact]
        public void LibrariesAreReadWhateverTheirNameOrTemplate()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                string libraries = Path.Combine(h.Dir, "config", "Microsoft", "Windows", "Libraries");
                // The library is renamed and one without a template is added, so Videos must be
                // found by its folder type rather than its file name.
                File.Move(Path.Combine(libraries, "Videos.library-ms"), Path.Combine(libraries, "Vidéos.library-ms"));
                File.WriteAllText(Path.Combine(libraries, "Général.library-ms"), "<libraryDescription/>");
                List<string> folders = new List<string>();
                // Both lookups return an empty error and the one Videos location.
                Assert.Equal("", WLibrary.GetWinLibrary(LibraryFolderType.Videos, ref folders));
                Assert.Equal(new[] { h.Videos }, folders);
                Assert.Equal("", WLibrary.GetNewWinLibrary(LibraryFolderType.Videos, ref folders));
                Assert.Equal(new[] { h.Videos }, folders);
            }
        }

        [Fact]
        public void SearchMatchesTitleActorOrSynopsis()
        {
            using (Harness h = new Harness())
            {
                // Other.avi matches none of the texts below, so a search that returned every media
                // would fail.
                h.Write("Videos/Other.avi", "video");
                h.BuildLibrary();
                Func<string, string, string[]> search = (text, mode) =>
                {
                    Folder result = new Folder();
                    h.Applic.Root.Search(text, mode, result);
                    // Results are flattened in the order media, movies, folders.
                    return result.ListMedias.Select(m => m.Title).Concat(result.ListMovies.Select(m => m.Title)).Concat(result.ListFolders.Select(f => f.Title)).ToArray();
                };
                Assert.Equal(new[] { "Film" }, search("FILM", "Title"));
                // Actor mode searches the lead performers, which Title mode below does not.
                Assert.Equal(new[] { "The Matrix" }, search("KEANU", "Actor"));
                Assert.Empty(search("KEANU", "Title"));
                Assert.Equal(new[] { "Film" }, search("LONG NIGHT", "Synopsis"));
                // A folder's synopsis is its folder.txt.
                Assert.Equal(new[] { "Kids" }, search("KIDS", "Synopsis"));
                Assert.Equal(new[] { "The Matrix" }, search("HACKER", "Synopsis"));
                // Part of a title is enough to match.
                Assert.Equal(new[] { "Cartoons" }, search("CART", "Title"));
            }
        }

        [Fact]
        public void TextIsPagedAtSentencesOfAtMost5000Characters()
        {
            TextBrowser browser = new TextBrowser();
            // 400 sentences of 30 characters make 12000 characters, which fill three pages.
            string text = string.Concat(Enumerable.Repeat("This is one sentence of text. ", 400));
            browser.SetText(text, true);
            Assert.EndsWith(".", browser.Page1);
            // The first cut falls after a period, close to 5000 characters in.
            Assert.InRange(browser.Page1.Length, 4970, 5001);
            // Joined, the pages give back the whole text plus two CRLF-and-space pieces, so
            // nothing is lost at the cuts.
            Assert.Equal(text + "\r\n \r\n ", browser.Page1 + browser.Page2 + browser.Page3);
            Assert.Equal("", browser.Page4);

            browser.SetText(string.Concat(Enumerable.Repeat("This is one sentence of text. ", 6000)), true);
            // 6000 sentences make 180000 characters, more than 30 pages of 5000, so the last page
            // ends with the truncation notice.
            Assert.EndsWith("\r\nText too large, remaining is truncated\r\n", browser.Page30);

            List<string> changed = new List<string>();
            browser.PropertyChanged += (sender, property) => changed.Add(property);
            browser.SetText("Short.", true);
            // Setting a short text still raises changes for Page30, which it empties, and for
            // IsPages.
            Assert.Contains("Page30", changed);
            Assert.Contains("IsPages", changed);
            string noPeriod = new string('x', 6000);
            browser.SetText(noPeriod, true);
            // Without a period, the cut falls at exactly 5000 characters.
            Assert.Equal(5000, browser.Page1.Length);
            Assert.Equal(noPeriod + "\r\n \r\n ", browser.Page1 + browser.Page2);
        }

        [Fact]
        public void ChangeModeCyclesThroughTheThreeSizes()
        {
            using (Harness h = new Harness())
            {
                h.Picture("p/small.jpg", 400, 300);
                ImageBrowse browse = new ImageBrowse();
                browse.SetImagesList(0, Path.Combine(h.Dir, "p"), new System.Collections.Generic.List<string> { "small.jpg" });
                browse.SetImg();
                // The starting mode: the regular size as minimum and the height size as maximum.
                Microsoft.MediaCenter.UI.Size regular = browse.MinSize, height = browse.MaxSize;
                browse.ChangeMode(false);
                // First step: both bounds take the height size.
                Assert.True(browse.MinSize == height && browse.MaxSize == height);
                browse.ChangeMode(false);
                // Second step: width mode, with both bounds 1023 wide.
                Assert.Equal(1023, browse.MinSize.Width);
                Assert.True(browse.MinSize == browse.MaxSize);
                browse.ChangeMode(false);
                // The third step returns to the start, so the three modes cycle.
                Assert.True(browse.MinSize == regular && browse.MaxSize == height);
            }
        }

        [Fact]
        public void PlayListOrderKeepsThePlayingEntry()
        {
            using (Harness h = new Harness())
            {
                h.BuildLibrary();
                PlayList list = h.PlayList;
                Media clip = h.Find("Links").ListMedias.Single();
                foreach (MediaItem item in new MediaItem[] { h.Film, h.Toon, clip })
                {
                    list.AddToPlayList(item);
                    Application.RunUntilIdle();
                }
                Func<string[]> titles = () => list.ListItems.Select(i => i.Title).ToArray();
                Assert.Equal(new[] { "Film", "Toon", "Clip" }, titles());

                // Film plays: it can be neither passed over nor deleted.
                list.UpIndex(h.Toon);
                list.DeleteIndex(h.Film);
                Assert.Equal(new[] { "Film", "Toon", "Clip" }, titles());
                // Moving Toon down past Clip is allowed, since it leaves Film in place.
                list.DownIndex(h.Toon);
                Assert.Equal(new[] { "Film", "Clip", "Toon" }, titles());
                // The playing entry may move itself, and the current index follows it to 1.
                list.DownIndex(h.Film);
                Assert.Equal(new[] { "Clip", "Film", "Toon" }, titles());
                Assert.Equal(1, list.CurrentIndex);
                list.DeleteIndex(h.Toon);
                Assert.Equal(new[] { "Clip", "Film" }, titles());
                // An entry before the playing one: the index follows the playing entry.
                list.DeleteIndex(clip);
                // Deleting an entry before the playing one moves the index back to 0, still on
                // Film.
                Assert.Equal("Film", list.GetCurrentTitle);

                list.AddToPlayList(h.Ronin);
                Application.RunUntilIdle();
                // Shuffle keeps both entries, restarts at index 0 and plays the first.
                list.Shuffle();
                Application.RunUntilIdle();
                Assert.Equal(new[] { "Film", "Ronin" }, titles().OrderBy(t => t));
                Assert.Equal(0, list.CurrentIndex);
                // StartsWith is used because Ronin plays through the video file inside its folder.
                Assert.StartsWith(list.ListItems[0].FullName, (string)h.Env.Played.Last().Item2);
            }
        }

        [Fact]
        public void OneBookmarkAFolderSurvivesASaveAndARead()
        {
            using (Harness h = new Harness())
            {
                h.Write("Videos/Other.avi", "video");
                h.BuildLibrary();
                Media other = h.Library.ListMedias.Single(m => m.Title == "Other");
                h.Applic.BookMark(h.Film);
                h.Applic.BookMark(other);
                // One bookmark per folder: marking Other takes the mark off Film.
                Assert.False(h.Film.IsBookMark);
                Assert.True(other.IsBookMark);

                h.Applic.Root.Clear();
                h.BuildLibrary();
                // After a rebuild, RefreshBookmark restores the mark saved before.
                BookMarks.RefreshBookmark(h.Applic.Root, h.Library, h.Applic, h.PlayList);
                Assert.Equal(new[] { "Other" }, h.Library.ListMedias.Where(m => m.IsBookMark).Select(m => m.Title));

                // Bookmarking the marked media again removes the mark, leaving the folder with
                // none.
                h.Applic.BookMark(h.Library.ListMedias.Single(m => m.Title == "Other"));
                BookMarks.RefreshBookmark(h.Applic.Root, h.Library, h.Applic, h.PlayList);
                Assert.Null(h.Library.MediaItemBookMarked);
            }
        }

        [Fact]
        public void PlayRecordSurvivesAWriteAndARead()
        {
            using (Harness h = new Harness())
            {
                string file = Path.Combine(h.Dir, "Film.dat");
                MediaDB record = new MediaDB(file);
                Assert.True(record.IncStatPlay());
                // Both calls write the record, and a second MediaDB on the same file reads all
                // three values back.
                Assert.True(record.WriteResume(TimeSpan.FromSeconds(95)));
                MediaDB read = new MediaDB(file);
                Assert.Equal(1, read.NbrPlay);
                Assert.Equal(TimeSpan.FromSeconds(95), read.Position);
                Assert.Equal(record.LastPlayed, read.LastPlayed);

                File.WriteAllText(file, "not a record");
                // A file that is not a record reads as zero plays instead of throwing.
                Assert.Equal(0, new MediaDB(file).NbrPlay);
                // A record whose folder does not exist is not written, and the call returns false.
                Assert.False(new MediaDB(Path.Combine(h.Dir, "no", "folder.dat")).WriteData());
            }
        }

        [Fact]
        public void MoviesReadDurationReleaseDateAndNeedATitleAndGenre()
        {
            using (Harness h = new Harness())
            {
                h.Write("dvd/A/A.dvdid.xml", "<DISC><ID>A1</ID></DISC>");
                h.Write("info/A1.xml", "<M><dvdTitle>Le Film</dvdTitle><genre>Drama</genre><releaseDate>2001 01 01</releaseDate><duration>95</duration></M>");
                h.Write("dvd/B/B.dvdid.xml", "<DISC><ID>B1</ID></DISC>");
                h.Write("info/B1.xml", "<M><dvdTitle>Other</dvdTitle><genre>Drama</genre><releaseDate>2003 05 17</releaseDate><duration>2h05</duration></M>");
                h.Write("dvd/C/C.dvdid.xml", "<DISC><ID>C1</ID></DISC>");
                h.Write("info/C1.xml", "<M><dvdTitle>No genre</dvdTitle></M>");
                Movies movies = new Movies();
                string info = Path.Combine(h.Dir, "info") + "/";
                // C has no genre: the call still returns an empty error, but no movie is added, so
                // the list holds two.
                foreach (string d in new[] { "A", "B", "C" })
                    Assert.Equal("", movies.AjoutRepertoireDvd(Path.Combine(h.Dir, "dvd", d), null, false, info));
                // A bare number gets " min" appended, while other text is kept as written.
                Assert.Equal(new[] { "95 min", "2h05" }, movies.Select(m => m.Duration));
                // 2001 01 01 is shown as the year alone, while 2003 05 17 stays whole.
                Assert.Equal(new[] { "2001", "2003 05 17" }, movies.Select(m => m.ReleaseDate));
                // The sort title drops the leading Le and is upper-cased.
                Assert.Equal("FILM", movies[0].TitleSort);

                h.Write("dvd/D/D.dvdid.xml", "<DISC><ID>D1</ID></DISC>");
                // D1 has no info file, so an ADError message is returned.
                Assert.StartsWith("ADError @ ", movies.AjoutRepertoireDvd(Path.Combine(h.Dir, "dvd", "D"), null, false, info));
            }
        }
    }
}
