/*
 * Keeps an ordered queue of video items for a Media Center add-in, plays them one after another
 * through the host's MediaExperience, and saves or loads the queue as ASX files in a playlist
 * folder. Transport property changes drive the flow: when a video stops near its end, the handler
 * defers thread_QueueChange, which waits for playback to stop, advances CurrentIndex and calls
 * Play. Adding, shuffling and loading do their list work on a worker thread and finish in a
 * matching Endthread_ method on the application thread, which starts playback and raises property
 * changes for the UI pages. CurrentIndex, GotoIndex and each item's IsCurrentPlayList flag are
 * kept in step by SetCurrentIndex and the FirePropertyChanged calls after each move. Full-screen
 * playback pushes an empty page, which is popped when full screen ends.
 */
using System;
using System.Xml;         //Reference System.Xml.dll
using System.Collections; //Reference System.dll
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Security;
using System.Linq;

using Microsoft.MediaCenter;        //Reference Microsoft.MediaCenter.dll
using Microsoft.MediaCenter.Hosting; 
using Microsoft.MediaCenter.UI ;    //Reference Microsoft.MediaCenter.UI.dll
using ALibrary.Code;

namespace AVideoBrowser.Code
{
    /// <summary>
    /// Derives from ModelItem so FirePropertyChanged notifies bound UI pages; the same instance is
    /// passed to each page through the history dictionary under "PlayList".
    /// </summary>
    public class PlayList : ModelItem
    {
        /// <summary>
        /// The playback order; CurrentIndex indexes into it and Count reads its size.
        /// </summary>
        private List<MediaItem> _ListItems = new List<MediaItem>();
        /// <summary>
        /// Shared by all instances; gives the random sort keys used by ShuffleStringArray.
        /// </summary>
        private static Random _random = new Random();
        /// <summary>
        /// View over the items for the UI; replaced each time ListDataSetItems is read, and Move,
        /// GetIndex and DeleteIndex work on whichever set was built last.
        /// </summary>
        private ListDataSet _ListDataSet;
        /// <summary>
        /// SetDimension resets the width to 200, 400 or 450; the height stays 615.
        /// </summary>
        private Size _MaxSizeLeft = new Size(250,615);
        private const int _TimeOut = 600;
        private string _Title = "";
        private Folder _FolderSelect = new Folder();
        private string _Filename = "";
        private TimeSpan _CurrentPos;
        private TimeSpan _CurVideoLength = TimeSpan.Zero;
        /// <summary>
        /// Last state seen by the transport handler, so its branches run once per change of state
        /// rather than on every transport property change.
        /// </summary>
        private PlayState _PreviousPlayState = PlayState.Init;
        private PlayState _CurrentPlayState = PlayState.Init;
        private AddInHost _host;
        private Applic _Applic;
        private decimal _WndHeight;
        private decimal _WndWidth;
        private decimal _Ratio;
        private int _GotoIndex;
        private string _GlobalPlayList;
        private bool _IsActive;
        private bool _IsBackground;
        private int _CurrentIndex;
        private bool _IsRecalled;
        private MediaItem _PreviousMediaItem;
        /// <summary>
        /// Keeps the transport handler from being attached more than once, since the environment's
        /// PropertyChanged can fire many times.
        /// </summary>
        private bool IsMediaExpAttached = false;
        private MediaItem _CurrentMediaItem;
        /// <summary>
        /// Cleared by Play and set by GetTimeMedia; while it is false and the list is active,
        /// Timer_Tick keeps trying to read the duration.
        /// </summary>
        private bool _IsDurationFound = false;
        private bool _IsFullScreen = false;
        private bool _IsEof = false;
        /// <summary>
        /// Ticks every 5 seconds, and only between SetActive(true) and SetActive(false).
        /// </summary>
        private Microsoft.MediaCenter.UI.Timer Clock;
        /// <summary>
        /// _IsStartQueue makes thread_QueueChange play the item at CurrentIndex instead of
        /// advancing; _IsCanStartQueue stays true only until the playlist is first activated.
        /// </summary>
        private bool _IsStartQueue = false;
        private bool _IsCanStartQueue = true;
        
        public int CurrentIndex { 
            get { return _CurrentIndex; } 
            set { _CurrentIndex = value;}
        }

        public int Count
        {
            get { return _ListItems.Count; }
        }
        
        public List<MediaItem> ListItems
        {
            get { return _ListItems; }
            set { _ListItems = value; }
        }

        public Size MaxSizeLeft
        {
            get { return _MaxSizeLeft; }
            set { _MaxSizeLeft = value; }
        }

        /// <summary>
        /// Position the UI list should scroll to; the setter calls FirePropertyChanged every time
        /// it is set.
        /// </summary>
        public int GotoIndex
        {
            get { return _GotoIndex; }
            set
            {
                _GotoIndex = value;
                FirePropertyChanged("GotoIndex");
            }
        }

        public string GlobalPlayList
        {
            get { return _GlobalPlayList; }
            set { _GlobalPlayList = value; }
        }

        public MediaItem CurrentMediaItem
        {
            get { return _CurrentMediaItem; }
            set { _CurrentMediaItem = value; }
        }

        public Folder FolderSelect
        {
            get { return _FolderSelect; }
            set { _FolderSelect = value; }
        }
        
        public string Filename
        {
            get { return _Filename; }
            set { _Filename = value; }
        }

        /// <summary>
        /// Setting the title raises GetInfoTitle, the display string built from it, rather than
        /// Title.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                FirePropertyChanged("GetInfoTitle");
            }
        }
        public TimeSpan CurVideoLength
        {
            get { return _CurVideoLength; }
            set { _CurVideoLength = value; }
        }

        public TimeSpan CurrentPos
        {
            get { return _CurrentPos; }
            set { _CurrentPos = value; }
        }

        public PlayState CurrentPlayState
        {
            get { return _CurrentPlayState; }
            set { _CurrentPlayState = value; }
        }

        public bool IsFullScreen
        {
            get { return _IsFullScreen; }
            set { _IsFullScreen = value; }
        }

        public bool IsRecalled
        {
            get { return _IsRecalled; }
            set { _IsRecalled = value; }
        }
        /// <summary>
        /// Setting goes through SetActive, which also starts or stops the duration timer.
        /// </summary>
        public bool IsActive
        {
            get { return _IsActive; }
            set { SetActive(value); }
        }

        public bool IsBackground
        {
            get { return _IsBackground; }
            set { _IsBackground = value; }
        }

        public bool IsEof
        {
            get { return _IsEof; }
            set { _IsEof = value; }
        }

        public bool IsDurationFound
        {
            get { return _IsDurationFound; }
            set { _IsDurationFound = value; }
        }

        public bool IsStartQueue
        {
            get { return _IsStartQueue; }
            set { _IsStartQueue = value; }
        }

        public bool IsCanStartQueue
        {
            get { return _IsCanStartQueue; }
            set { _IsCanStartQueue = value; }
        }

        /// <summary>
        /// Appends the 1-based position when the list is non-empty: Title "Kids" with CurrentIndex
        /// 2 and 10 items gives "Kids (3/10)". An empty list gives the title alone.
        /// </summary>
        public string GetInfoTitle
        {
            get{ 
                string numtitle = "";
                if (_ListItems.Count > 0)
                {
                    numtitle = " (" + (CurrentIndex + 1).ToString() + "/" + _ListItems.Count.ToString() + ")"; 
                }
                return Title + numtitle;
            }
        }

        /// <summary>
        /// False when no MediaExperience exists yet, as well as when the transport is paused or
        /// stopped.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
              bool result = false;
              if (MediaCenterEnvironment.MediaExperience != null)
              {
                      result = MediaCenterEnvironment.MediaExperience.Transport.PlayState == PlayState.Playing;
              }
              return result;
            }
        }

        /// <summary>
        /// Empty string when CurrentIndex is at or past the end, such as after the list shrinks.
        /// </summary>
        public string GetCurrentTitle
        {
            get{  
                string title = "";
                if (CurrentIndex < _ListItems.Count)
                {
                    MediaItem item = _ListItems[CurrentIndex];
                    title = item.Title;
                }
                return title;
            }
        }

        /// <summary>
        /// Returns null when no host was given.
        /// </summary>
        public MediaCenterEnvironment MediaCenterEnvironment
        {
            get
            {
              if (_host == null)
              {
                  return null;
              }
              return _host.MediaCenterEnvironment;
            }
        }

        /// <summary>
        /// The selection folder is its own parent and is typed as a playlist folder for the
        /// playlist pages. Subscribing to the environment's changes lets the transport handler be
        /// attached once MediaExperience exists. The clock is created here but not started.
        /// </summary>
        public PlayList(AddInHost ahost,Applic aApplic)
        {
            _host = ahost;
            _Applic = aApplic;
            _ListItems = new List<MediaItem>();
            _ListDataSet = new ListDataSet(_ListItems);
          
            _FolderSelect.Parent = _FolderSelect;
            _FolderSelect.Title = "Video PlayList";
            _FolderSelect.FolderType = FolderType.PlayList;

            MediaCenterEnvironment.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedEventHandler_Mce);
            
            Clock = new Microsoft.MediaCenter.UI.Timer();
            Clock.Interval = 5000;
            Clock.Tick += new System.EventHandler(Timer_Tick);
        }
        

        /// <summary>
        /// Activating starts the 5-second clock and clears IsCanStartQueue, and nothing in this
        /// class sets it back. After the first activation, Endthread_PlayAll therefore no longer
        /// marks a pending start queue.
        /// </summary>
        public void SetActive(bool AValue)
        {
            _IsActive = AValue;
            if (_IsActive)
            {
              Clock.Start();
              IsCanStartQueue = false;
            }
            else
            {
              Clock.Stop();
            }
        }


        #region MediaExperience

        /// <summary>
        /// MediaExperience may be null when the playlist is built. This waits for an environment
        /// change after it appears and then attaches the transport handler once.
        /// </summary>
        public void PropertyChangedEventHandler_Mce(IPropertyObject sender, string property)
        {
            if (MediaCenterEnvironment.MediaExperience != null && !IsMediaExpAttached)
            {
                MediaCenterEnvironment.MediaExperience.Transport.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedEventHandler_Transport);
                IsMediaExpAttached = true;
            }
        }

        /// <summary>
        /// Runs on every transport property change. It mirrors play state, full-screen state and
        /// position into fields, and acts only when the play state differs from the last one seen.
        /// </summary>
        public void PropertyChangedEventHandler_Transport(IPropertyObject sender, string property)
        {
            if (MediaCenterEnvironment.MediaExperience != null)
            {
                _CurrentPlayState = MediaCenterEnvironment.MediaExperience.Transport.PlayState;
                // Full-screen changes are tracked only while playing; each change pushes or pops
                // the background page.
                if ((CurrentPlayState == PlayState.Playing) && (IsFullScreen != MediaCenterEnvironment.MediaExperience.IsFullScreen))
                {
                   _IsFullScreen = MediaCenterEnvironment.MediaExperience.IsFullScreen;
                   SetBackground(IsFullScreen);
                }
                _CurrentPos = MediaCenterEnvironment.MediaExperience.Transport.Position;
                if (_CurrentPlayState != _PreviousPlayState)
                {
                    // A stop falls into one of three cases: finished, finished with unknown
                    // length, or stopped by the user.
                    if (CurrentPlayState == PlayState.Stopped)
                    {
                        //End of the video stop Playing
                        if ((_CurVideoLength != TimeSpan.Zero) && ((_CurVideoLength - _CurrentPos).TotalSeconds <= 4))
                        {
                            // Reached when the stop is within 4 seconds of the known length: a
                            // length of 1:30:00 and a position of 1:29:57 give 3 seconds. An
                            // active playlist moves to the next item on the application thread.
                            // Otherwise the resume point is reset to zero, so the finished video
                            // starts from the beginning next time.
                            if (IsActive)
                            {
                                Application.DeferredInvoke(thread_QueueChange, null);
                            }
                            else
                            {
                                _CurrentPos = TimeSpan.Zero;
                                WriteCurrentResume();
                            }
                        } else
                        //If a video time length was read correctly but was interrupted before end we do not want to write the resume position to 0
                        //we want to keep resume position assuming that we gone back about one minutes to where we can now resume playback
                        if ((_CurVideoLength == TimeSpan.Zero) && (_CurrentPos.Minutes >= 1))
                        {
                            // Reached when the length was never read and the position's Minutes
                            // component is at least 1. Minutes runs from 0 to 59, so 1:00:30 gives
                            // 0 and falls to the manual-stop case. When inactive, the current
                            // position is kept as the resume point.
                            if (IsActive)
                            {
                                Application.DeferredInvoke(thread_QueueChange, null);
                            }
                            else
                            {
                                WriteCurrentResume();
                            }
                        } else
                        //Here the video has been stopped manually
                        {
                            // Manual stop: an active full-screen playlist leaves full screen and
                            // pops its background page; in the other cases SetBackground acts on
                            // the current flag. The position is then saved for resume.
                            if (IsActive && IsFullScreen && IsBackground)
                            {
                                IsFullScreen = false;
                                SetBackground(IsFullScreen);
                            }
                            else
                            {
                                SetBackground(IsFullScreen);
                            }
                            WriteCurrentResume();
                        }
                    }
                    
                    if (CurrentPlayState == PlayState.Playing)
                    {
                        // On entering Playing, the background page follows the full-screen flag
                        // and the duration is read for the end-of-video test above.
                        SetBackground(IsFullScreen);
                        GetTimeMedia();
                    }
                    // Updated last, so the next call compares against this state.
                    _PreviousPlayState = CurrentPlayState;
                }
            }
        }

       
        #endregion

        /// <summary>
        /// Runs on a worker thread from IncStatPlay; args must be a MediaItem.
        /// </summary>
        public void thread_IncStatPlay(object args)
        {
            MediaItem aMediaItem = (MediaItem)args;
            aMediaItem.MediaDB.IncStatPlay();
        }

        /// <summary>
        /// Runs on a worker thread from WriteCurrentResume and saves the Position stored on the
        /// item before the call.
        /// </summary>
        public void thread_WriteResume(object args)
        {
            MediaItem aMediaItem = (MediaItem)args;
            aMediaItem.MediaDB.WriteResume(aMediaItem.MediaDB.Position);
        }

        /// <summary>
        /// Completion callback for the worker calls above, which need no work back on the
        /// application thread.
        /// </summary>
        public void thread_null(object args)
        {
           //do nothing
        }

        public void IncStatPlay(MediaItem aMediaItem)
        {
           if (aMediaItem!= null){
               Application.DeferredInvokeOnWorkerThread(thread_IncStatPlay, thread_null, aMediaItem);
            }
        }

        /// <summary>
        /// Stores _CurrentPos on the item first, then writes it off the application thread. Does
        /// nothing before any item has played.
        /// </summary>
        public void WriteCurrentResume()
        {
            if ((_CurrentMediaItem != null))
            {
                _CurrentMediaItem.MediaDB.Position = _CurrentPos;
                Application.DeferredInvokeOnWorkerThread(thread_WriteResume, thread_null, _CurrentMediaItem);
            }
        }


        /// <summary>
        /// Acts only while the list is active. Entering full screen pushes the Empty page once, and
        /// IsBackground records that it was pushed. Leaving full screen pops that page with
        /// BackPage, so at most one page is pushed at a time.
        /// </summary>
        public void SetBackground(bool AIsFullScreen)
        {
            if (IsActive)
            {
                if (AIsFullScreen)
                {
                    if (!IsBackground)
                    {
                        IsBackground = true;
                        Dictionary<string, Object> history = new Dictionary<string, Object>();
                        history["Applic"] = _Applic;
                        history["PlayList"] = this;
                        _Applic.session.GoToPage("resx://AVideoBrowser/AVideoBrowser.Resources/Empty", history);
                    }
                }
                else
                {
                    if (IsBackground)
                    {
                        IsBackground = false;
                        _Applic.session.BackPage();
                    }
                }
            }
        }

        /// <summary>
        /// Invoked through DeferredInvoke from the transport handler. It advances when a next item
        /// exists, or replays CurrentIndex when a start queue is pending; otherwise it marks the
        /// end of the list and leaves full screen.
        /// </summary>
        public void thread_QueueChange(object args)
        {
            // With 3 items, CurrentIndex 2 and no pending start queue, 2 + 1 < 3 fails and the
            // else branch runs.
            if (((Count > 0) && (IsStartQueue)) || (Count > 0) && (CurrentIndex + 1 < Count))
            {
                // Blocks until the transport stops playing, for up to about 30 seconds, so Play
                // does not start over a video still winding down.
                WaitMediaStop("thread_QueueChange");
                // A pending start queue plays the item at CurrentIndex unchanged, since nothing
                // from the list has played yet.
                if (!IsStartQueue)
                {
                  CurrentIndex += 1;
                }
                FirePropertyChanged("GetCurrentTitle");
                Play();
                GotoIndex = CurrentIndex;
                // Marks the new item as current after Play, so the list view highlights it.
                SetCurrentIndex(CurrentIndex);
                FirePropertyChanged("GetInfoTitle");
                FirePropertyChanged("ListDataSetItems");
            }
            else
              if (IsActive)
              {
                IsEof = true;
                if (IsFullScreen && IsBackground)
                {
                    IsFullScreen = false;
                    SetBackground(IsFullScreen);
                }
              }
        }


        /// <summary>
        /// Retries reading the duration every 5 seconds while the list is active, the duration is
        /// not yet found and the transport is playing.
        /// </summary>
        public void Timer_Tick(object sender, EventArgs eArgs)
        {
            if ((sender == Clock) && (IsActive) && (!IsDurationFound) && (MediaCenterEnvironment.MediaExperience != null))
            {
                PlayState playstate = MediaCenterEnvironment.MediaExperience.Transport.PlayState;
                if (playstate == PlayState.Playing)
                 {
                    GetTimeMedia();
                 }
            }
        }

        /// <summary>
        /// Sleeps 100 ms, then polls IsPlaying every 100 ms for at most 300 rounds, so the wait
        /// stays near 30 seconds at most. It returns whether or not playback stopped, and it blocks
        /// the calling thread.
        /// </summary>
        public void WaitMediaStop(string ACaller)
        {
            Thread.Sleep(100);
            for (int i = 0; ((IsPlaying) && (i < 300)); i++)
            {
              Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Reads the Duration metadata as text and parses it. A missing value converts to an empty
        /// string, and a failed parse leaves zero. The finally stores that value even if the lookup
        /// throws, but IsDurationFound then stays false. A zero length sends a later stop through
        /// the unknown-length case of the transport handler.
        /// </summary>
        public void GetTimeMedia()
        {
            if (MediaCenterEnvironment.MediaExperience != null)
            {
                Object OBJDuration;
                TimeSpan converted = TimeSpan.Zero;
                try
                {
                    MediaCenterEnvironment.MediaExperience.MediaMetadata.TryGetValue("Duration", out OBJDuration);
                    String strValue = Convert.ToString(OBJDuration);
                    TimeSpan.TryParse(strValue, out converted);
                } finally
                {
                  _CurVideoLength = converted;
                }
                IsDurationFound = true;
            }
        }

        /// <summary>
        /// Picks the left panel width from the screen ratio: 1280 by 720 gives 1.78, so 450; 1024
        /// by 768 gives 1.33, so 400. A non-wide setting gives 200 regardless of ratio.
        /// </summary>
        public void SetDimension(bool IsWideScreen)
        {
            ScreenUtil.GetScreenSize( ref _WndWidth, ref _WndHeight, 1);
            _Ratio = _WndWidth / _WndHeight;
            if (!IsWideScreen)
            {
              _MaxSizeLeft.Width = 200;
            }
            else
            if (_Ratio < 1.7m) { _MaxSizeLeft.Width = 400; }
            else _MaxSizeLeft.Width = 450;
        }

        /// <summary>
        /// Looks the name up in the application's media tree; a name that is not found adds nothing
        /// and returns null. The picture is assigned once so list pages can show it.
        /// </summary>
        public MediaItem AddItemByName(string AMediaName)
        {
            MediaItem vitem = _Applic.Root.FindMediaByFullName(AMediaName);
            if (vitem != null) 
            {
                if (vitem.Image == null)
                {
                    vitem.AssignPicture();
                }
                _ListItems.Add(vitem); 
            }
            return vitem;
        }

        /// <summary>
        /// Takes the item at newIndex and reinserts it at oldIndex through the data set. With A, B,
        /// C, Move(1, 0) takes A, removes it and inserts it at 1, giving B, A, C. For adjacent
        /// indices this swaps the two entries.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            MediaItem item = _ListItems[newIndex];
            _ListDataSet.RemoveAt(newIndex);
            _ListDataSet.Insert(oldIndex, item);
        }

        /// <summary>
        /// Worker-thread half of PlayAll: every Media in the folder is appended, but a Movie only
        /// when IsFalseDVD is set. args must be a Folder.
        /// </summary>
        public void thread_PlayAll(object args)
        {    
            Folder theFolder = (Folder)args;
            foreach(Media vitem in theFolder.ListMedias)
            {
                _ListItems.Add(vitem);
            }
            foreach (Movie vitem in theFolder.ListMovies)
            {
                if (vitem.IsFalseDVD)
                {
                    _ListItems.Add(vitem);
                }
            }
        }

        /// <summary>
        /// Worker-thread half of AddToPlayList, with the same rule: a Movie is queued only when
        /// IsFalseDVD is set, other items always.
        /// </summary>
        public void thread_AddQueue(object args)
        {    
            MediaItem vitem = (MediaItem)args;
            if (vitem is Movie)
            {
            Movie vmovie = (Movie)vitem;
             if (vmovie.IsFalseDVD)
             {
                 _ListItems.Add(vitem);
             }
            } else
            {
                _ListItems.Add(vitem);
            }
        }

        /// <summary>
        /// Application-thread completion for both PlayAll and AddToPlayList. If nothing is playing,
        /// it plays CurrentIndex in full screen. When the list had already reached its end, it
        /// first steps past the last item, so newly added items follow on.
        /// </summary>
        public void Endthread_PlayAll(object args)
        {
            if (!IsPlaying && Count > 0)
            {
                if (IsEof && CurrentIndex + 1 < _ListItems.Count)
                {
                    CurrentIndex += 1;
                }
                Play();
                if (MediaCenterEnvironment.MediaExperience != null)
                {
                    MediaCenterEnvironment.MediaExperience.GoToFullScreen();
                }
            }
            if (!IsActive)
            { 
                // Trace: another video is playing and the list was never active. IsCanStartQueue
                // is still true, so IsStartQueue is set, and activating the list makes
                // thread_QueueChange play item CurrentIndex when that video ends.
                if (IsCanStartQueue) { IsStartQueue = true; }
                IsActive = true;
            }
            _Applic.IsShowMessage = false;
        }

        /// <summary>
        /// aFolder's items are appended on a worker thread; Endthread_PlayAll clears the message.
        /// </summary>
        public void PlayAll(Folder aFolder, bool aRandom)
        {
            _Applic.ShowMessage("Adding " + aFolder.Title + " to playlist...");
            Application.DeferredInvokeOnWorkerThread(thread_PlayAll, Endthread_PlayAll, aFolder);
        }

        /// <summary>
        /// The same item passed twice in a row is queued only once; _PreviousMediaItem is updated
        /// either way.
        /// </summary>
        public void AddToPlayList(MediaItem aMediaItem)
        {
            if (_PreviousMediaItem != aMediaItem)
            {
                _Applic.ShowMessage("Adding " + aMediaItem.Title + " to playlist...");
                Application.DeferredInvokeOnWorkerThread(thread_AddQueue, Endthread_PlayAll, aMediaItem);
            }
            _PreviousMediaItem = aMediaItem;
        }

        /// <summary>
        /// Sets IsCurrentPlayList true on the item at aIndex and false on the rest, writing only
        /// the flags that differ. An index outside the list clears every flag.
        /// </summary>
        public void SetCurrentIndex(int aIndex)
        {
           int i = 0;
           foreach (MediaItem m in _ListItems)
           {
               if (m.IsCurrentPlayList != (aIndex == i))
               {
                m.IsCurrentPlayList = (aIndex == i);
               }
               i += 1;
           }
        }

        /// <summary>
        /// Returns the position of the first entry equal to aItem by ==, searched in the last built
        /// data set, or -1 when it is absent.
        /// </summary>
        public int GetIndex(MediaItem aItem)
        {
          int res = 0;
          foreach(MediaItem m in _ListDataSet)
          {
              if (m == aItem)
              {
                 return res;
              }
              res += 1;
          }
           return -1;
        }

        /// <summary>
        /// Each read builds a fresh data set over _ListItems and keeps it. Firing ListDataSetItems
        /// therefore both refreshes bound lists and replaces the set that Move and GetIndex use.
        /// </summary>
        public ListDataSet ListDataSetItems
        {
            get
            {
                _ListDataSet = new ListDataSet(_ListItems);
                return _ListDataSet;
            }
        }

        /// <summary>
        /// Saved playlists found by GotoLoad, as a new data set on each read.
        /// </summary>
        public ListDataSet ListPlayList
        {
            get
            {
                return new ListDataSet(FolderSelect.ListMedias);
              }
        }

        /// <summary>
        /// Plays the item at CurrentIndex and does nothing when the index is past the end. A Movie
        /// is played by its VideoFile, other items by FullName. The short sleeps give the host time
        /// between going full screen, starting playback and reading the metadata. Playing activates
        /// the list and clears the end-of-list and start-queue marks.
        /// </summary>
        public void Play()
        {
            if (CurrentIndex < Count)
            {
                Thread.Sleep(300);
                if (_IsFullScreen && MediaCenterEnvironment.MediaExperience != null) 
                { 
                    MediaCenterEnvironment.MediaExperience.GoToFullScreen();
                }
                // Cleared before the new video starts, so the timer and the transport handler read
                // the new length.
                _IsDurationFound = false;
                _CurrentMediaItem = _ListItems[CurrentIndex];
                string vFilename = _CurrentMediaItem.FullName;
                if (_CurrentMediaItem is Movie)
                {
                    Movie vmovie = (Movie)_CurrentMediaItem;
                    vFilename = vmovie.VideoFile;
                }
                MediaCenterEnvironment.PlayMedia(MediaType.Video, vFilename, false);
                Thread.Sleep(100);
                IncStatPlay(_CurrentMediaItem);
                GetTimeMedia();
                IsEof = false;
                IsActive = true;
                IsStartQueue = false;
            }
        }

        /// <summary>
        /// Stops playback, which deactivates the list. It then empties both the items and the data
        /// set and resets the index, selection and title.
        /// </summary>
        public void Clear()
        {
            Stop();
            _ListItems.Clear();
            _ListDataSet.Clear();
            CurrentIndex = 0;
            IsEof = false;
            GotoIndex = 0;
            Title = "";
        }

        /// <summary>
        /// Sets PlayRate to 0 and deactivates the list, so the Stopped transition that follows
        /// writes the resume point instead of advancing the queue. Without a MediaExperience it
        /// changes nothing.
        /// </summary>
        public void Stop()
        {
            if (MediaCenterEnvironment.MediaExperience != null)
           {
               MediaCenterEnvironment.MediaExperience.Transport.PlayRate = 0;
               IsActive = false;
           }
        }

        /// <summary>
        /// Stopping first means a Stopped transition seen while inactive writes the resume point
        /// instead of also advancing the queue; Play then reactivates the list.
        /// </summary>
        public void Next()
        {
            if (Count > 0 && (CurrentIndex + 1 < Count))
            {
                Stop();
                CurrentIndex += 1;
                SetCurrentIndex(CurrentIndex);
                FirePropertyChanged("GetInfoTitle");
                FirePropertyChanged("ListDataSetItems");
                GotoIndex = CurrentIndex;
                Play();
            }
        }

        /// <summary>
        /// Same steps as Next, one place back; does nothing at index 0.
        /// </summary>
        public void Previous()
        { 
            if (Count > 0 && (CurrentIndex - 1 >= 0))
            {
                Stop();
                CurrentIndex -= 1;
                SetCurrentIndex(CurrentIndex);
                FirePropertyChanged("GetInfoTitle");
                FirePropertyChanged("ListDataSetItems");
                GotoIndex = CurrentIndex;
                Play();
            }
        }

        /// <summary>
        /// Asks the list view to scroll to the playing item; ignored when the list is empty.
        /// </summary>
        public void GotoCurrent()
        {
            if (Count > 0)
            {
                GotoIndex = CurrentIndex;
                FirePropertyChanged("GotoIndex");
            }
        }

        /// <summary>
        /// Jumps playback to the item chosen in the list; an item not in the data set is ignored.
        /// </summary>
        public void SetIndex(MediaItem aMediaItem)
        {
            int res = GetIndex(aMediaItem);
            if (res != -1)
            {
                Stop();
                CurrentIndex = res;
                SetCurrentIndex(res);
                FirePropertyChanged("GetInfoTitle");
                FirePropertyChanged("ListDataSetItems");
                GotoIndex = res;
                Play();
            }
        }

        /// <summary>
        /// Pairs each name with a random key and sorts by key, giving a random order; equal keys
        /// keep their input order. The result has the same length and names as arr.
        /// </summary>
        private string[] ShuffleStringArray(string[] arr) 
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            
            foreach (string s in arr) 
            {
               list.Add(new KeyValuePair<int, string>(_random.Next(), s));
            }

            var sorted = from item in list
                         orderby item.Key
                         select item;

            
            string[] result = new string[arr.Length];
            int i = 0;
            foreach(KeyValuePair<int, string> pair in sorted) 
            {
              result[i] = pair.Value;
              i++;
            }

            return result;
        }

        /// <summary>
        /// Worker-thread half of Shuffle. It collects each item's path (VideoFile for a Movie),
        /// shuffles them and rebuilds the list by name lookup, so an item whose name is not found
        /// again is dropped.
        /// </summary>
        public void thread_Shuffle(object args)
        {
          string[] filenames;
          // i keeps the original count, because Count drops to zero when the list is cleared
          // below.
          int  i = Count;
          filenames = new string[i];
          MediaItem LMediaItem = null;
          for (int j = 0; j < Count; j++)
          {
            LMediaItem = _ListItems[j];
            filenames[j] = (LMediaItem is Movie) ? ((Movie)LMediaItem).VideoFile : LMediaItem.FullName;
          }
          filenames = ShuffleStringArray(filenames);
          _ListItems.Clear();
          for (int j = 0; j < i; j++)
          {
            // Names are upper-cased for the lookup, as in thread_LoadPlayList. A Movie is named
            // by its VideoFile, which FindMediaByFullName matches.
            AddItemByName(filenames[j].ToUpper());
          }
        }

        /// <summary>
        /// Application-thread completion: starts from the first shuffled item and highlights it.
        /// </summary>
        public void Endthread_Shuffle(object args)
        {
            CurrentIndex = 0;
            GotoIndex = 0;
            Play();
            SetCurrentIndex(CurrentIndex);
            FirePropertyChanged("ListDataSetItems");
            _Applic.IsShowMessage = false;
        }

        /// <summary>
        /// Does nothing on an empty list, and stops playback before the list is rebuilt on the
        /// worker thread.
        /// </summary>
        public void Shuffle()
        {
            if (Count == 0) { return; }
            Stop();
            _Applic.ShowMessage("Shuffling video playlist");
            Application.DeferredInvokeOnWorkerThread(thread_Shuffle, Endthread_Shuffle, null);
        }

        /// <summary>
        /// Moves an item one place up. It refuses when playing and the item above is the current
        /// one, and CurrentIndex follows the moved item. With A, B, C and CurrentIndex 1, moving B
        /// gives B, A, C and CurrentIndex 0.
        /// </summary>
        public void UpIndex(MediaItem aMediaItem)
        {
            int vPos = GetIndex(aMediaItem);
            if (vPos == -1) { return; } 
            if (IsPlaying && CurrentIndex == vPos-1) { return; }
            if (vPos - 1 >= 0)
            {
                Move(vPos,vPos-1);
                GotoIndex = vPos - 1;
                if (CurrentIndex == vPos) { CurrentIndex = vPos - 1; }
                FirePropertyChanged("GetInfoTitle");
            }
        }

        /// <summary>
        /// Mirror of UpIndex, one place down; the last item does not move.
        /// </summary>
        public void DownIndex(MediaItem aMediaItem)
        {
            int vPos = GetIndex(aMediaItem);
            if (vPos == -1) { return; } 
            if (IsPlaying && CurrentIndex == vPos+1) { return; }
            if (vPos + 1 < Count)
            {
                Move(vPos, vPos + 1);
                GotoIndex = vPos + 1;
                if (CurrentIndex == vPos) { CurrentIndex = vPos + 1; }
                FirePropertyChanged("GetInfoTitle");
            }
        }

        /// <summary>
        /// Removes an item unless it is the one playing. The selection stays at the same position,
        /// or moves to the new last item when the last one was removed: deleting index 2 of 3
        /// selects index 1, and deleting the only item sets GotoIndex to -1.
        /// </summary>
        public void DeleteIndex(MediaItem aMediaItem)
        {
            int vPos = GetIndex(aMediaItem);
            if (vPos == -1) { return; } 
            if (IsPlaying && CurrentIndex == vPos) { return; }
            _ListDataSet.RemoveAt(vPos);
            // The index follows the current entry when an entry before it is removed.
            if (vPos < CurrentIndex) { CurrentIndex -= 1; }
            if (vPos >= Count) {vPos -= 1;}
            GotoIndex = vPos;
            FirePropertyChanged("GetInfoTitle");
        }

        /// <summary>
        /// Queued by GotoPlayList so the scroll request runs after the page navigation call has
        /// returned.
        /// </summary>
        public void thread_EndGotoPlayList(object args)
        {    
            GotoIndex = CurrentIndex;
        }

        /// <summary>
        /// Opens the playlist page. step records how far it got, and the error dialog title shows
        /// it, such as "Error go PlayList:9" for a navigation failure.
        /// </summary>
        public void GotoPlayList(bool IsWideScreen)
        {
            int step = 0;
            try
            { 
                step = 1;
                SetDimension(IsWideScreen);
                Dictionary<string, Object> history = new Dictionary<string, Object>();
                step = 2;
                history["Applic"] = _Applic;
                history["PlayList"] = this;
                history["Folder"] = FolderSelect;
                step = 3;
                string aFullName = _GlobalPlayList;
                // An empty GlobalPlayList falls back to AVideoBrowser\PlayList under the user's
                // application data folder; GotoLoad and SavePlayList use the same default.
                if (aFullName == "")
                {
                    aFullName = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\AVideoBrowser\\PlayList\\";
                }

                // Created so later folder reads find the directory; CreateDirectory does nothing
                // when it already exists.
                Directory.CreateDirectory(aFullName);

                step = 4;
                FolderSelect.IsImageAssigned = false;
                step = 5;
                FolderSelect.FullName = aFullName;
                step = 6;
                FolderSelect.AssignInfo();
                step = 7;
                FolderSelect.GetListImages();
                step = 8;
                if (FolderSelect.IsBackdrop)
                {
                    if (FolderSelect.ImgBackdrop == null)
                    {
                        FolderSelect.AssignBackdrop();
                    }
                }
                step = 9;
                _Applic.session.GoToPage("resx://AVideoBrowser/AVideoBrowser.Resources/PlayList", history);
                step = 10;
                SetCurrentIndex(CurrentIndex);
                step = 11;
                FirePropertyChanged("GetInfoTitle");
                FirePropertyChanged("ListDataSetItems");
                Application.DeferredInvoke(thread_EndGotoPlayList, null);
            }
            catch (Exception ex)
            {
               _Applic.MediaCenterEnvironment.Dialog(ex.Message, "Error go PlayList:" + step.ToString() , new object[] { DialogButtons.Ok }, 0, true, null, (dialogResult) =>
               {
                   return;
               });
            }
        }

        /// <summary>
        /// Media items open the media info page and Movie items the movie page; each check stands
        /// alone.
        /// </summary>
        public void GotoInfoMedia(MediaItem aMediaItem, bool IsWideScreen)
        {
            if (aMediaItem is Media)
            {
                _Applic.GotoInfoMedia((Media)aMediaItem,IsWideScreen);
            }
            if (aMediaItem is Movie) 
            {
                _Applic.ShowMovie((Movie)aMediaItem);
            }
        }

        /// <summary>
        /// Lists every .asx file in the top level of the playlist folder as a Media entry of
        /// FolderSelect, sorted, then opens the load page. A missing folder gives an empty list,
        /// since this method does not create it.
        /// </summary>
        public void GotoLoad()
        {
            string aFullName = _GlobalPlayList;
            if (aFullName == "")
            {
                aFullName = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\AVideoBrowser\\PlayList\\";
            }
            FolderSelect.IsImageAssigned = false;
            FolderSelect.FullName = aFullName;
            FolderSelect.AssignInfo();
            FolderSelect.VideoCount = 0;
            DirectoryInfo fldr = new DirectoryInfo(aFullName);
            FolderSelect.ListMedias.Clear();
            FolderSelect.ListImages.Clear();
            if (fldr.Exists)
            {
               FileInfo[] asxFiles = fldr.GetFiles("*.asx", SearchOption.TopDirectoryOnly);
               foreach (FileInfo f in asxFiles)
               {
                   string fName = f.FullName;
                   Media video = new Media();
                   video.Title = Path.GetFileNameWithoutExtension(fName);
                   video.FullName = fName;
                   video.Folder = FolderSelect;
                   video.AssignInfo(f);
                   FolderSelect.ListMedias.Add(video);
                   FolderSelect.VideoCount += 1;
                  }
            }
            FolderSelect.ListMedias.Sort();
            FolderSelect.GetListImages();
            Dictionary<string, Object> history = new Dictionary<string, Object>();
            history["Applic"] = _Applic;
            history["Folder"] = FolderSelect;
            history["PlayList"] = this;
            if (!FolderSelect.IsImageAssigned)
            {
                FolderSelect.AssignPictureCurrentFolder();
            }
            if (FolderSelect.IsBackdrop)
            {
                if (FolderSelect.ImgBackdrop == null)
                {
                    FolderSelect.AssignBackdrop();
                }
            }
            _Applic.session.GoToPage("resx://AVideoBrowser/AVideoBrowser.Resources/LoadPlayList", history);
        }

        public void GotoSave()
        {
           Dictionary<string, Object> history = new Dictionary<string, Object>();
           history["Applic"] = _Applic;
           history["PlayList"] = this;
           _Applic.session.GoToPage("resx://AVideoBrowser/AVideoBrowser.Resources/SavePlayList", history);
        }

        /// <summary>
        /// Stops playback, then parses the file on a worker thread; Endthread_LoadPlayList clears
        /// the message.
        /// </summary>
        public void LoadPlayList(Media aMedia)
        {
            _Applic.ShowMessage("Loading video playlist...");
            Stop();
            Application.DeferredInvokeOnWorkerThread(thread_LoadPlayList, Endthread_LoadPlayList, aMedia);
        }

        /// <summary>
        /// Replaces the list with the entries of an ASX file. XmlResolver is null, so no external
        /// resources are fetched while loading. Each Ref element's first attribute is taken as the
        /// path, which matches the href that SavePlayList writes; paths not found in the media tree
        /// are skipped.
        /// </summary>
        public void thread_LoadPlayList(object args)
        {
           Media aMedia = (Media)args;
           _ListItems.Clear();
           XmlDocument doc = new XmlDocument();
           doc.XmlResolver = null;
           doc.Load(aMedia.FullName);
           // The fields are set here, on the worker thread; Endthread_LoadPlayList raises their
           // changes on the application thread.
           _Title = Path.GetFileNameWithoutExtension(aMedia.FullName);
           Filename = Path.GetFileName(aMedia.FullName);
           XmlNodeList  elemList = doc.GetElementsByTagName("Ref");
           for (int i = 0; i < elemList.Count; i++)
           {
             XmlNode node = elemList[i];
             XmlAttributeCollection atts = node.Attributes;
             string href = atts[0].Value;
             AddItemByName(href.ToUpper());
           }
           // _GotoIndex is set without raising a change; Endthread_LoadPlayList later sets
           // GotoIndex through its setter.
           CurrentIndex = 0;
           _GotoIndex = 0;
           SetCurrentIndex(CurrentIndex);
        }

        /// <summary>
        /// Starts the loaded list if nothing else is playing, closes the load page with BackPage
        /// and refreshes the bound list, title and selection.
        /// </summary>
        public void Endthread_LoadPlayList(object args)
        {
            if (!IsPlaying && Count > 0)
            {
                Play();
                // MediaExperience can still be null right after Play.
                if (MediaCenterEnvironment.MediaExperience != null)
                {
                    MediaCenterEnvironment.MediaExperience.GoToFullScreen();
                }
            }
            _Applic.IsShowMessage = false;
            _Applic.session.BackPage();
            FirePropertyChanged("ListDataSetItems");
            FirePropertyChanged("GetInfoTitle");
            GotoIndex = CurrentIndex;
        }

        /// <summary>
        /// Writes the list as an ASX 3.0 file in the playlist folder, plus a 300 by 159 picture
        /// built from the first three items' images. Returns true on success. Any exception shows a
        /// dialog and returns false, and the message is cleared either way.
        /// </summary>
        public bool SavePlayList(string strTitle)
        {
            _Applic.ShowMessage("Saving PlayList " + strTitle);
            bool res = false;
            string aPlayList = _GlobalPlayList;
            if (aPlayList == "")
            {
                aPlayList = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\AVideoBrowser\\PlayList\\";
            }
            // Only the title's name without extension is used, so "Kids.night" becomes "Kids.asx".
            // This local shadows the Filename property, hence this.Filename below.
            string Filename = Path.GetFileNameWithoutExtension(strTitle) + ".asx";
            string  strImage0 = "", strImage1 = "", strImage2 = "";
            string LFilenameASX;
            try
            {
                Directory.CreateDirectory(aPlayList);
            
                // An existing playlist with the same name is replaced.
                if (File.Exists(aPlayList+Filename))
                {
                    File.Delete(aPlayList + Filename);
                }
                TextWriter tw = new StreamWriter(aPlayList + Filename);
                tw.WriteLine("<Asx Version = \"3.0\" >"); //<Asx Version = "3.0" >
                tw.WriteLine("<Title >" + SecurityElement.Escape(strTitle) + "</Title>");
                tw.WriteLine("<Param Name = \"AllowShuffle\" Value = \"yes\" />");
                MediaItem theMediaItem;
                string LFullName;
                for (int i = 0; i < Count; i++)
                {
                  theMediaItem = _ListItems[i];
                  LFullName = (theMediaItem is Movie) ? ((Movie)theMediaItem).VideoFile : theMediaItem.FullName;
                  // Paths and the title are escaped with SecurityElement.Escape, so characters
                  // such as & and quotes stay valid inside the XML.
                  LFilenameASX = SecurityElement.Escape(LFullName);
                  // Lists shorter than three items leave the remaining image names empty for
                  // DrawOneImage.
                  if (i < 3)
                  {
                      if (i == 0) { strImage0 = theMediaItem.ImageFileName; }
                      if (i == 1) { strImage1 = theMediaItem.ImageFileName; }
                      if (i == 2) { strImage2 = theMediaItem.ImageFileName; }
                  }
                  tw.WriteLine("<Entry> ");
                  tw.WriteLine("<Ref href = \"" + LFilenameASX + "\"/>");
                  tw.WriteLine("</Entry>");
                }
                tw.WriteLine("</Asx>");
                tw.Close();
                tw.Dispose();
                string LFilenameJPG = aPlayList + Path.ChangeExtension(Filename, ".jpg");
                if (File.Exists(LFilenameJPG))
                {
                 File.Delete(LFilenameJPG);
                }
                ScreenUtil.DrawOneImage(300, 159, strImage0, strImage1, strImage2, LFilenameJPG);
                // Title and Filename change only after both files are written; setting Title
                // raises GetInfoTitle.
                Title = strTitle;
                this.Filename = Filename;
                res = true;
                _Applic.session.BackPage();
                FirePropertyChanged("GetInfoTitle");
            }
            catch (Exception ex)
            {
                _Applic.MediaCenterEnvironment.Dialog(ex.Message, "Error writing PlayList ", new object[] { DialogButtons.Ok }, 0, true, null, (dialogResult) =>
                {
                    return;
                });
            }
            _Applic.IsShowMessage = false;
            return res;
        }
    }
}
