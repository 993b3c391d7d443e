/*
 * Tests the MessageQueues helpers against MSMQ private queues in the "dorranortest" namespace,
 * which Path takes from configuration. Fresh deletes and recreates a queue so each test starts
 * empty. Set builds a CallSet holding one call, used as the message body, so the method names that
 * Query returns show the message order. The tests cover creating queues with permissions, sending
 * through different host names, peeking and receiving, skipping duplicates by label, paged
 * queries, deleting messages by id, and purging and deleting queues.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Dorranor.Tests
{
    public class MessageQueuesTests
    {
        /// <summary>
        /// Must equal the configured namespace, because Path adds that one while the other calls
        /// here pass this constant.
        /// </summary>
        const string Ns = "dorranortest";

        static void Fresh(string queue)
        {
            if (MessageQueues.Exists(Ns, queue))
            {
                MessageQueues.DeleteQueue(Ns, queue);
            }
            // "root" is the user given rights when the queue is created.
            MessageQueues.Create(Ns, queue, "root");
        }

        static CallSet Set(string method, CallFlags flags = CallFlags.None)
        {
            // The parameters 1 and "a" appear as "1, a" in Query's Parameters column.
            return new CallSet(new CallMethod(null, "Dorranor", "Dorranor.Maths", method, new object[] { 1, "a" }, flags));
        }

        static string[] Methods(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Method"]).ToArray();
        }

        [Fact]
        public void PathUsesNamespaceSetting()
        {
            // A direct format name over the OS host, for a private queue named namespace dot
            // queue.
            Assert.Equal(@"FORMATNAME:DIRECT=OS:h\Private$\dorranortest.q", MessageQueues.Path("h", "q"));
        }

        [Fact]
        public void CreateWithPermissionsAddReceiveUserDeleteQueue()
        {
            string[] queues = { "mqt.c1", "mqt.c2" };
            // Queues left over from earlier runs are removed first, so Create starts from nothing.
            foreach (string q in queues.Where(q => MessageQueues.Exists(Ns, q)))
            {
                MessageQueues.DeleteQueue(Ns, q);
            }
            MessageQueues.Create(Ns, queues, "root");
            MessageQueues.AddReceiveUser(Ns, "mqt.c1", "worker");
            Assert.True(MessageQueues.Exists(Ns, "mqt.c2"));

            // Rights are read from a per-queue file under the MSMQ store folder, which MSMQ_STORE
            // can override.
            string store = Environment.GetEnvironmentVariable("MSMQ_STORE") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSMQ");
            string rights = File.ReadAllText(Path.Combine(store, "dorranortest.mqt.c1", "permissions.txt"));
            // The creating user gets receive rights, Everyone may write, and AddReceiveUser adds
            // delete rights for worker.
            Assert.Contains("root\tDeleteMessage, PeekMessage,", rights);
            Assert.Contains("Everyone\tGenericWrite", rights);
            Assert.Contains("worker\tDeleteMessage,", rights);

            MessageQueues.DeleteQueue(Ns, "mqt.c1");
            Assert.False(MessageQueues.Exists(Ns, "mqt.c1"));
        }

        [Fact]
        public void SendPeekReceiveCount()
        {
            Fresh("mqt.s");
            string path = MessageQueues.Path("localhost", "mqt.s");
            // ReceivePath waits until a message arrives, so it runs on a task.
            Task<CallSet> receive = Task.Run(() => MessageQueues.ReceivePath(path));
            Thread.Sleep(200);
            // After 200 ms the empty queue has given nothing.
            Assert.False(receive.IsCompleted);

            MessageQueues.Send(Set("A"), "localhost", "mqt.s");
            // Result waits for the receive to finish, which returns A.
            Assert.Equal("A", receive.Result.CurrentMethod.Method);

            // The machine name, "." and "localhost" all reach the same local queue.
            MessageQueues.Send(Set("B"), Environment.MachineName, "mqt.s");
            MessageQueues.Send(Set("C"), ".", "mqt.s");
            // A has already been taken, so two messages remain.
            Assert.Equal(2, MessageQueues.MessageCount("mqt.s"));
            Assert.Equal("B", MessageQueues.PeekPath(path).CurrentMethod.Method);
            using (MessageQueue q = new MessageQueue(path))
            {
                q.Formatter = new BinaryMessageFormatter();
                // Peek on an open queue returns the raw Message; the binary formatter is needed to
                // read its Body back as a CallSet.
                Assert.Equal("B", ((CallSet)MessageQueues.Peek(q).Body).CurrentMethod.Method);
            }
            // Receiving removes B and leaves C.
            Assert.Equal("B", MessageQueues.ReceivePath(path).CurrentMethod.Method);
            Assert.Equal(1, MessageQueues.MessageCount("mqt.s"));
        }

        [Fact]
        public void DontDuplicateSkipsIdenticalSet()
        {
            Fresh("mqt.d");
            CallSet set = Set("A", CallFlags.DontDuplicate);
            // Each message is labeled with the MD5 hex of its set, and the second A is dropped
            // while B is queued, since it is new.
            MessageQueues.Send(set, "localhost", "mqt.d");
            MessageQueues.Send(Set("A", CallFlags.DontDuplicate), "localhost", "mqt.d");
            MessageQueues.Send(Set("B", CallFlags.DontDuplicate), "localhost", "mqt.d");

            Assert.Equal(new[] { "A", "B" }, Methods(MessageQueues.Query("mqt.d")));
            Assert.True(MessageQueues.LabelExists("mqt.d", Hashing.MD5HexObject(set)));
            Assert.False(MessageQueues.LabelExists("mqt.d", Hashing.MD5HexObject(Set("C", CallFlags.DontDuplicate))));
            // The skipped send is logged to Dorranor.log with the queue and the label.
            Assert.Contains("MessageQueues; DontDuplicate: mqt.d, " + Hashing.MD5HexObject(set), File.ReadAllText(Path.Combine(Config.ProgramData, "Logs", "Dorranor.log")));
        }

        [Fact]
        public void QueryAndPeekByIdHereAndWithHost()
        {
            Fresh("mqt.q");
            string c = new string('C', 40000); // a result over Parameters.MinUploadLength comes back through a parameter file
            foreach (string m in new[] { "A", "B", c })
            {
                MessageQueues.Send(Set(m), "localhost", "mqt.q");
            }
            // Query returns a DataSet whose first table has one row per message, in arrival order.
            DataTable all = MessageQueues.Query("mqt.q").Tables[0];
            Assert.Equal(new[] { "A", "B", c }, Methods(all.DataSet));
            Assert.Equal(Environment.MachineName, all.Rows[0]["Host"]);
            Assert.InRange((DateTime)all.Rows[0]["ArrivedTime"], DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal("1, a", all.Rows[0]["Parameters"]);
            // With three messages, (1, 2) returns only the third and (0, 2) the first two.
            Assert.Equal(new[] { c }, Methods(MessageQueues.Query("mqt.q", 1, 2)));
            Assert.Equal(new[] { "A", "B", c }, Methods(MessageQueues.Query("localhost", "mqt.q")));
            Assert.Equal(new[] { "A", "B" }, Methods(MessageQueues.Query(Environment.MachineName, "mqt.q", 0, 2)));

            // The id of the second message, B.
            string id = (string)all.Rows[1]["Id"];
            Assert.Equal("B", MessageQueues.Peek("mqt.q", id).CurrentMethod.Method);
            Assert.Equal("B", MessageQueues.Peek("localhost", "mqt.q", id).CurrentMethod.Method);
            // An id that no message has makes Peek throw.
            Assert.Throws<InvalidOperationException>(() => MessageQueues.Peek("mqt.q", id + "0"));
        }

        [Fact]
        public void DeleteAndPurgeHereAndWithHost()
        {
            Fresh("mqt.x");
            foreach (string m in new[] { "A", "B", "C", "D" })
            {
                MessageQueues.Send(Set(m), "localhost", "mqt.x");
            }
            string[] ids = MessageQueues.Query("mqt.x").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Id"]).ToArray();
            // Removes A and then C by their ids; the overload that takes a host works the same
            // way.
            MessageQueues.Delete("mqt.x", new[] { ids[0] });
            MessageQueues.Delete("localhost", "mqt.x", new[] { ids[2] });
            Assert.Equal(new[] { "B", "D" }, Methods(MessageQueues.Query("mqt.x")));

            // Purge empties the queue but keeps it; Delete with only a name removes the queue
            // itself, messages and all.
            MessageQueues.Purge("localhost", "mqt.x");
            Assert.Equal(0, MessageQueues.MessageCount("mqt.x"));
            MessageQueues.Send(Set("E"), "localhost", "mqt.x");
            MessageQueues.Purge("mqt.x");
            Assert.Equal(0, MessageQueues.MessageCount("mqt.x"));

            MessageQueues.Send(Set("F"), "localhost", "mqt.x");
            MessageQueues.Delete("mqt.x");
            Assert.False(MessageQueues.Exists(Ns, "mqt.x"));
        }
    }
}
