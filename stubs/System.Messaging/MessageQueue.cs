// Stands in for MSMQ and System.Messaging (only the members Dorranor.MessageQueues calls).
// Private queues live on disk, one folder per queue under the store folder (environment variable MSMQ_STORE,
// else <common application data>/MSMQ), so every process on this machine sees the same queues.
// Each message is one file, named by arrival time (ticks) and a Guid: that name is its Id and gives arrival order.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace System.Messaging
{
    public enum MessageQueueErrorCode { IOTimeout, QueueNotFound, QueueExists, IllegalQueuePathName }

    [Flags]
    public enum MessageQueueAccessRights
    {
        DeleteMessage = 1, PeekMessage = 2, WriteMessage = 4, DeleteJournalMessage = 8, GetQueueProperties = 32,
        GetQueuePermissions = 131072, GenericWrite = 131108
    }

    public enum PeekAction { Current, Next }

    public class MessageQueueException : ExternalException
    {
        public MessageQueueErrorCode MessageQueueErrorCode { get; }

        internal MessageQueueException(MessageQueueErrorCode code, string what) : base(code + ":\t" + what)
        {
            MessageQueueErrorCode = code;
        }
    }

    public class MessagePropertyFilter
    {
        public bool ArrivedTime { get; set; } = true;
    }

    public class Cursor : IDisposable
    {
        internal string Position;

        public void Dispose()
        {
            Position = null;
        }
    }

    public interface IMessageFormatter
    {
        object Read(Message message);
        void Write(Message message, object obj);
    }

    public class BinaryMessageFormatter : IMessageFormatter
    {
        public object Read(Message message)
        {
            return new BinaryFormatter().Deserialize(new MemoryStream(message.Data));
        }

        public void Write(Message message, object obj)
        {
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, obj);
            message.Data = ms.ToArray();
        }
    }

    public class Message : Component
    {
        internal byte[] Data;
        internal object BodyObject;
        internal IMessageFormatter Formatter;
        internal DateTime? Arrived;

        internal Message()
        {
        }

        public Message(object body, IMessageFormatter formatter)
        {
            BodyObject = body;
            Formatter = formatter;
        }

        public object Body
        {
            get { return BodyObject ?? (BodyObject = Formatter.Read(this)); }
        }

        public string Label { get; set; } = "";

        /// <summary>
        /// Send ignores this: every message is written to disk, whereas MSMQ keeps a message that
        /// is not recoverable only in memory.
        /// </summary>
        public bool Recoverable { get; set; }

        public string Id { get; internal set; }

        public DateTime ArrivedTime
        {
            get { return Arrived ?? throw new InvalidOperationException("Property ArrivedTime was not retrieved when receiving the message."); }
        }
    }

    public class MessageQueue : Component
    {
        static long lastTicks;

        readonly string dir;

        public IMessageFormatter Formatter { get; set; }

        public MessagePropertyFilter MessageReadPropertyFilter { get; } = new MessagePropertyFilter();

        public MessageQueue(string path)
        {
            dir = Folder(path);
        }

        // "FORMATNAME:DIRECT=OS:host\Private$\name" or "host\Private$\name", host being this machine.
        static string Folder(string path)
        {
            const string direct = "FORMATNAME:DIRECT=OS:";
            string[] parts = (path.StartsWith(direct, StringComparison.OrdinalIgnoreCase) ? path.Substring(direct.Length) : path).Split('\\');
            string host = parts[0].ToLowerInvariant();
            // Only private queues on this machine are accepted; MSMQ also takes public queues and
            // direct names of other hosts, which this code rejects as IllegalQueuePathName.
            if (parts.Length != 3 || !parts[1].Equals("Private$", StringComparison.OrdinalIgnoreCase)
                || (host != "." && host != "localhost" && host != Environment.MachineName.ToLowerInvariant()))
            {
                throw new MessageQueueException(MessageQueueErrorCode.IllegalQueuePathName, path);
            }
            string store = Environment.GetEnvironmentVariable("MSMQ_STORE");
            if (string.IsNullOrEmpty(store))
            {
                store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSMQ");
            }
            return Path.Combine(store, parts[2].ToLowerInvariant());
        }

        public static MessageQueue Create(string path)
        {
            string folder = Folder(path);
            if (Directory.Exists(folder))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueExists, path);
            }
            Directory.CreateDirectory(folder);
            return new MessageQueue(path);
        }

        public static bool Exists(string path)
        {
            return Directory.Exists(Folder(path));
        }

        public static void Delete(string path)
        {
            Directory.Delete(new MessageQueue(path).Dir, true);
        }

        string Dir
        {
            get
            {
                if (!Directory.Exists(dir))
                {
                    throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound, dir);
                }
                return dir;
            }
        }

        /// <summary>
        /// This property is write-only here, while MSMQ's Label can also be read.
        /// </summary>
        public string Label
        {
            set { File.WriteAllText(Path.Combine(Dir, "label.txt"), value); }
        }

        /// <summary>
        /// This only records the grant in permissions.txt and nothing checks it, unlike MSMQ, which
        /// sets the queue's access control and refuses callers that lack the right.
        /// </summary>
        public void SetPermissions(string user, MessageQueueAccessRights rights)
        {
            File.AppendAllText(Path.Combine(Dir, "permissions.txt"), user + "\t" + rights + Environment.NewLine);
        }

        public void Send(Message message)
        {
            message.Formatter.Write(message, message.BodyObject);
            long ticks;
            lock (typeof(MessageQueue))
            {
                ticks = lastTicks = Math.Max(DateTime.UtcNow.Ticks, lastTicks + 1);
            }
            // Ids here are nineteen-digit ticks, a dash and a Guid; MSMQ message Ids are a Guid, a
            // backslash and a number.
            string id = ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Dir, id);
            using (BinaryWriter w = new BinaryWriter(File.Create(file + ".tmp")))
            {
                w.Write(message.Label ?? "");
                w.Write(message.Data);
            }
            File.Move(file + ".tmp", file + ".msg");
            message.Id = id;
        }

        string[] Ids()
        {
            return Directory.GetFiles(Dir, "*.msg").Select(Path.GetFileNameWithoutExtension).OrderBy(id => id, StringComparer.Ordinal).ToArray();
        }

        Message Load(string id, byte[] bytes)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(bytes));
            Message m = new Message { Id = id, Label = r.ReadString(), Formatter = Formatter };
            m.Data = r.ReadBytes(bytes.Length);
            if (MessageReadPropertyFilter.ArrivedTime)
            {
                m.Arrived = new DateTime(long.Parse(id.Substring(0, 19)), DateTimeKind.Utc).ToLocalTime();
            }
            return m;
        }

        // The message, or null once another reader has taken it.
        Message Read(string id)
        {
            try
            {
                return Load(id, File.ReadAllBytes(Path.Combine(Dir, id + ".msg")));
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        // Takes the message out of the queue, or null. The lock file (created only if absent) lets one process have it.
        Message Take(string id)
        {
            string file = Path.Combine(Dir, id);
            try
            {
                File.Open(file + ".lock", FileMode.CreateNew).Dispose();
            }
            catch (IOException)
            {
                return null;
            }
            try
            {
                Message m = Read(id);
                File.Delete(file + ".msg");
                return m;
            }
            finally
            {
                File.Delete(file + ".lock");
            }
        }

        static Message Wait(TimeSpan timeout, Func<Message> find)
        {
            Stopwatch watch = Stopwatch.StartNew();
            for (;;)
            {
                Message m = find();
                if (m != null)
                {
                    return m;
                }
                if (watch.Elapsed >= timeout)
                {
                    throw new MessageQueueException(MessageQueueErrorCode.IOTimeout, "Timeout for the requested operation has expired.");
                }
                Thread.Sleep(20);
            }
        }

        Message First(bool take)
        {
            return Ids().Select(id => take ? Take(id) : Read(id)).FirstOrDefault(m => m != null);
        }

        public Message Peek()
        {
            return Wait(TimeSpan.MaxValue, () => First(false));
        }

        public Message Receive()
        {
            return Wait(TimeSpan.MaxValue, () => First(true));
        }

        public Message Peek(TimeSpan timeout, Cursor cursor, PeekAction action)
        {
            return Wait(timeout, () =>
            {
                string id = Ids().FirstOrDefault(i => cursor.Position == null || string.CompareOrdinal(i, cursor.Position) >= (action == PeekAction.Current ? 0 : 1));
                Message m = id == null ? null : Read(id);
                if (m != null)
                {
                    cursor.Position = id;
                }
                return m;
            });
        }

        public Message PeekById(string id)
        {
            return Read(id) ?? throw new InvalidOperationException("Message requested was not found in the queue specified:\t" + id);
        }

        public Message ReceiveById(string id, TimeSpan timeout)
        {
            return Wait(timeout, () => Take(id));
        }

        /// <summary>
        /// This runs a blocking Peek on a task and raises no PeekCompleted event, unlike MSMQ, so
        /// only EndPeek delivers the message.
        /// </summary>
        public IAsyncResult BeginPeek()
        {
            return Task.Run(() => Peek());
        }

        public Message EndPeek(IAsyncResult asyncResult)
        {
            return ((Task<Message>)asyncResult).Result;
        }

        public Message[] GetAllMessages()
        {
            return Ids().Select(Read).Where(m => m != null).ToArray();
        }

        public Cursor CreateCursor()
        {
            return new Cursor();
        }

        public void Purge()
        {
            foreach (string file in Directory.GetFiles(Dir, "*.msg"))
            {
                File.Delete(file);
            }
        }
    }
}
