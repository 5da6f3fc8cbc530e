// Stand-in for Windows Media Center's API (Microsoft.MediaCenter.UI), which these machines lack:
// only the members that the add-in calls, and Application.RunUntilIdle for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Microsoft.MediaCenter.UI
{
    public delegate void PropertyChangedEventHandler(IPropertyObject sender, string property);

    public delegate void DeferredHandler(object args);

    public interface IPropertyObject
    {
        event PropertyChangedEventHandler PropertyChanged;
    }

    public class ModelItem : IPropertyObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, property);
        }
    }

    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }

        public static bool operator ==(Size a, Size b)
        {
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Size && this == (Size)obj;
        }

        public override int GetHashCode()
        {
            return Width * 31 + Height;
        }
    }

    public class ImageRequirements
    {
        public ImageRequirements(Size maximumSize)
        {
            MaximumSize = maximumSize;
        }

        public Size MaximumSize { get; }
    }

    /// <summary>An image that the renderer would load; this stand-in keeps its source.</summary>
    public class Image : IDisposable
    {
        public Image(string source) : this(source, null)
        {
        }

        public Image(string source, ImageRequirements requirements)
        {
            Source = source;
            Requirements = requirements;
        }

        public string Source { get; }
        public ImageRequirements Requirements { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>A view of the list it wraps: every change goes to that list.</summary>
    public class ListDataSet : IEnumerable
    {
        private readonly IList _source;

        public ListDataSet(IList source)
        {
            _source = source;
        }

        public int Count { get { return _source.Count; } }

        public object this[int index] { get { return _source[index]; } }

        public void RemoveAt(int index)
        {
            _source.RemoveAt(index);
        }

        public void Insert(int index, object item)
        {
            _source.Insert(index, item);
        }

        public void Clear()
        {
            _source.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _source.GetEnumerator();
        }
    }

    /// <summary>Raises Tick on the application thread every Interval milliseconds while started.</summary>
    public class Timer
    {
        private System.Threading.Timer _timer;
        private bool _enabled;

        public int Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            _enabled = true;
            if (_timer == null)
                _timer = new System.Threading.Timer(_ => Application.DeferredInvoke(RaiseTick, null));
            _timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            _enabled = false;
            if (_timer != null)
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void RaiseTick(object args)
        {
            if (_enabled)
                Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The application thread's queue. Media Center runs it for ever; the host runs it with
    /// RunUntilIdle. A worker's exception is thrown again on the application thread.
    /// </summary>
    public static class Application
    {
        private static readonly object Gate = new object();
        private static readonly Queue<KeyValuePair<DeferredHandler, object>> Queue = new Queue<KeyValuePair<DeferredHandler, object>>();
        private static int _workers;

        /// <summary>
        /// Until RunUntilIdle sets it, this is the thread that initialised the class, not a
        /// dedicated application thread as in Media Center.
        /// </summary>
        public static Thread ApplicationThread { get; private set; } = Thread.CurrentThread;

        public static void DeferredInvoke(DeferredHandler handler, object args)
        {
            lock (Gate)
            {
                Queue.Enqueue(new KeyValuePair<DeferredHandler, object>(handler, args));
                Monitor.PulseAll(Gate);
            }
        }

        public static void DeferredInvokeOnWorkerThread(DeferredHandler work, DeferredHandler done, object args)
        {
            lock (Gate)
                _workers++;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                DeferredHandler next = done;
                try
                {
                    work(args);
                }
                catch (Exception e)
                {
                    next = a => { throw new TargetInvocationException(e); };
                }
                lock (Gate)
                {
                    _workers--;
                    Queue.Enqueue(new KeyValuePair<DeferredHandler, object>(next, args));
                    Monitor.PulseAll(Gate);
                }
            });
        }

        /// <summary>Runs the queued calls on this thread until none is queued and no worker runs.</summary>
        public static void RunUntilIdle()
        {
            ApplicationThread = Thread.CurrentThread;
            while (true)
            {
                KeyValuePair<DeferredHandler, object> call;
                lock (Gate)
                {
                    while (Queue.Count == 0 && _workers > 0)
                        Monitor.Wait(Gate);
                    if (Queue.Count == 0)
                        return;
                    call = Queue.Dequeue();
                }
                call.Key(call.Value);
            }
        }
    }
}
