using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using PelvaTec.App;

namespace PelvaTec.Infrastructure.Helper
{
    /// <summary>
    /// Keeps one copy of the app running. The first copy creates a named mutex and listens on a
    /// named pipe, both named after the GUID; a later copy finds the mutex already there and
    /// sends its command line through the pipe to the first copy.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        #region Fields

        /// <summary>
        /// How long a later copy waits for the first copy's pipe before giving up.
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 5000;

        private readonly string _pipeName;
        private Mutex _mutex;
        private bool _ownsMutex;
        private Thread _listenerThread;
        private SynchronizationContext _receiverContext;
        private volatile bool _disposed;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates (or opens) the mutex named after the GUID. The copy that created it is the
        /// first instance.
        /// </summary>
        public SingleInstance(Guid guid)
        {
            var name = guid.ToString("D");
            _pipeName = name;

            bool createdNew;
            _mutex = new Mutex(true, name, out createdNew);
            // Ownership is only given when this call created the mutex.
            _ownsMutex = createdNew;
            IsFirstInstance = createdNew;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Raised in the first instance with the arguments a later copy passed. It is raised on
        /// the synchronization context that called ListenForArgumentsFromSuccessiveInstances (the
        /// UI thread in the app), or on the listener thread when there was none.
        /// </summary>
        public event Action<object, ArgumentsReceivedEventArgs> ArgumentsReceived;

        public bool IsFirstInstance { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts a background thread that accepts later copies on the pipe, one at a time, until
        /// Dispose. Calling it again while it listens does nothing.
        /// </summary>
        public void ListenForArgumentsFromSuccessiveInstances()
        {
            if (_disposed || _listenerThread != null)
            {
                return;
            }

            _receiverContext = SynchronizationContext.Current;
            _listenerThread = new Thread(ListenLoop)
            {
                IsBackground = true,
                Name = "SingleInstance pipe listener"
            };
            _listenerThread.Start();
        }

        /// <summary>
        /// Connects to the first instance's pipe and sends the arguments. Returns without sending
        /// when the first instance does not answer within the time-out.
        /// </summary>
        public void PassArgumentsToFirstInstance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeoutMilliseconds);
                    WriteArguments(client, args ?? new string[0]);
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        // Keeps the pipe open until the first instance has read everything.
                        client.WaitForPipeDrain();
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Stops listening and releases the mutex when this instance owns it.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            if (_listenerThread != null)
            {
                WakeListener();
                _listenerThread.Join(1000);
                _listenerThread = null;
            }

            if (_mutex != null)
            {
                if (_ownsMutex)
                {
                    try
                    {
                        _mutex.ReleaseMutex();
                    }
                    catch (ApplicationException)
                    {
                        // Released from a thread that does not own it; closing below frees it.
                    }
                    _ownsMutex = false;
                }
                _mutex.Close();
                _mutex = null;
            }
        }

        private void ListenLoop()
        {
            while (!_disposed)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        if (_disposed)
                        {
                            return;
                        }

                        var args = ReadArguments(server);
                        if (args != null)
                        {
                            RaiseArgumentsReceived(args);
                        }
                    }
                }
                catch (IOException)
                {
                    // A client that broke off mid-message; wait for the next one.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        private void RaiseArgumentsReceived(string[] args)
        {
            var eventArgs = new ArgumentsReceivedEventArgs { Args = args };
            if (_receiverContext != null)
            {
                _receiverContext.Post(state => ArgumentsReceived?.Invoke(this, eventArgs), null);
            }
            else
            {
                ArgumentsReceived?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Connects once to our own pipe with no message, so a blocked WaitForConnection returns
        /// and the loop sees the disposed flag.
        /// </summary>
        private void WakeListener()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                {
                    client.Connect(500);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The message is the argument count followed by each argument (BinaryWriter's
        /// length-prefixed UTF-8 strings).
        /// </summary>
        private static void WriteArguments(Stream stream, string[] args)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(args.Length);
                foreach (var arg in args)
                {
                    writer.Write(arg ?? string.Empty);
                }
                writer.Flush();
            }
        }

        /// <summary>
        /// Returns null for an empty or malformed message.
        /// </summary>
        private static string[] ReadArguments(Stream stream)
        {
            try
            {
                using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    var count = reader.ReadInt32();
                    if (count < 0 || count > 1024)
                    {
                        return null;
                    }

                    var args = new List<string>(count);
                    for (int i = 0; i < count; i++)
                    {
                        args.Add(reader.ReadString());
                    }
                    return args.ToArray();
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        #endregion Methods
    }
}
