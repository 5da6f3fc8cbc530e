// Stand-in for Windows Media Center's API (Microsoft.MediaCenter), which these machines lack: the
// environment records and prints what the add-in asks of Media Center, and plays nothing.
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;

namespace Microsoft.MediaCenter
{
    public delegate void DialogClosedCallback(DialogResult result);

    public enum DialogButtons { Ok = 1 }

    public enum DialogResult { None = 0, Ok = 1 }

    public enum MediaType { Video, Dvd }

    public enum PageId { ExtensibilityUrl }

    public enum PlayState { Init, Playing, Stopped }

    public class MediaCenterEnvironment : IPropertyObject
    {
        /// <summary>Each dialog shown, as "caption: text".</summary>
        public readonly List<string> Dialogs = new List<string>();
        /// <summary>Each media played, with its type.</summary>
        public readonly List<Tuple<MediaType, object>> Played = new List<Tuple<MediaType, object>>();
        public readonly List<object> NavigatedTo = new List<object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public MediaExperience MediaExperience { get; private set; }

        /// <summary>
        /// The callback runs at once, before Dialog returns, with the first button as its result
        /// (None when that is not a DialogButtons value); Media Center calls it when the user
        /// closes the dialog, and uses the timeout, modality and image that this stub ignores.
        /// </summary>
        public void Dialog(string text, string caption, object[] buttons, int timeout, bool isModal, string imagePath, DialogClosedCallback callback)
        {
            lock (Dialogs)
                Dialogs.Add(caption + ": " + text);
            Console.WriteLine("Dialog [" + caption + "] " + text);
            DialogResult result = DialogResult.None;
            if (buttons.Length > 0 && buttons[0] is DialogButtons)
                result = (DialogResult)(int)(DialogButtons)buttons[0];
            callback?.Invoke(result);
        }

        public bool PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            Played.Add(Tuple.Create(mediaType, media));
            Console.WriteLine("Play " + mediaType + " " + media);
            if (MediaExperience == null)
            {
                MediaExperience = new MediaExperience();
                PropertyChanged?.Invoke(this, "MediaExperience");
            }
            MediaExperience.Transport.Start();
            return true;
        }

        public void NavigateToPage(PageId pageId, object args)
        {
            NavigatedTo.Add(args);
            Console.WriteLine("Navigate " + pageId + " " + args);
        }
    }

    public class MediaExperience
    {
        public MediaTransport Transport { get; } = new MediaTransport();

        public bool IsFullScreen { get; private set; }

        /// <summary>"Duration" is the length as TimeSpan text, "00:00:00" while unknown.</summary>
        public IDictionary<string, object> MediaMetadata { get; } = new Dictionary<string, object> { { "Duration", "00:00:00" } };

        /// <summary>
        /// Only sets the flag, where Media Center switches to full-screen playback.
        /// </summary>
        public void GoToFullScreen()
        {
            IsFullScreen = true;
        }
    }

    public class MediaTransport : IPropertyObject
    {
        private float _playRate;

        public event PropertyChangedEventHandler PropertyChanged;

        public PlayState PlayState { get; private set; } = PlayState.Init;

        public TimeSpan Position { get; set; }

        /// <summary>0 stops the media.</summary>
        public float PlayRate
        {
            get { return _playRate; }
            set
            {
                _playRate = value;
                if (value == 0)
                    SetState(PlayState.Stopped);
            }
        }

        internal void Start()
        {
            Position = TimeSpan.Zero;
            _playRate = 1;
            SetState(PlayState.Playing);
        }

        private void SetState(PlayState state)
        {
            PlayState = state;
            PropertyChanged?.Invoke(this, "PlayState");
        }
    }
}
