/*
 * Builds direct format names for private MSMQ queues and moves CallSet objects through them with
 * BinaryMessageFormatter. Each method that takes a host only hands the same operation to that host
 * through Call.Now, and the matching method without a host does the work against the local
 * machine. Send can refuse a message whose MD5 label is already present in the queue, scanning
 * with the same cursor walk that MessageCount uses. Query turns each queued CallSet into a row
 * describing its current method, and the remaining methods create, give permissions on, purge and
 * delete queues.
 */
using System;
using System.Messaging;
using System.Text;
using System.Data;

using Dorranor.Data;

namespace Dorranor
{
	public class MessageQueues
	{
		/// <summary>
		/// Takes the namespace from the "Dorranor.QueueNamespace" setting, so every queue this
		/// class names lives under that one prefix unless a caller passes another.
		/// </summary>
		public static string Path(string host, string queue)
		{
			return Path(host, queue, Config.Get("Dorranor.QueueNamespace"));
		}

		/// <summary>
		/// For host "srv", queue "Jobs" and namespace "App", the result is
		/// FORMATNAME:DIRECT=OS:srv\Private$\App.Jobs; a host of "." addresses the local machine.
		/// </summary>
		public static string Path(string host, string queue, string queueNamespace)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("FORMATNAME:DIRECT=OS:");
			sb.Append(host);
			sb.Append("\\Private$\\");

			sb.Append(queueNamespace);
			sb.Append(".");

			sb.Append(queue);

			return sb.ToString();
		}

		public static void Send(CallSet info, string host, string queue)
		{
			// Flags are read from the method at CallIndex, so duplicate checking follows whichever
			// call in the set is current.
			CallMethod method = info.Calls[info.CallIndex];

			string path = Path(host, queue);

			// An empty label is never matched by LabelExists, so messages sent without
			// DontDuplicate never block later ones.
			string label = "";
			if (method.Flags.HasFlag(CallFlags.DontDuplicate))
			{
				// Hashes the whole CallSet, so two sets count as duplicates only when all their
				// calls and the index hash the same.
				label = Hashing.MD5HexObject(info);
				
				if (LabelExists(host, queue, label))
				{
					Log.Warning("MessageQueues; DontDuplicate: " + queue + ", " + label);
					return;
				}
			}

			using (MessageQueue q = new MessageQueue(path))
			{
				using (Message msg = new Message(info, new BinaryMessageFormatter()))
				{
					msg.Label = label;

					// Recoverable makes MSMQ store the message on disk, so it survives a restart
					// of the queue service.
					msg.Recoverable = true;

					q.Send(msg);
				}
			}
		}

		public static CallSet Peek(string host, string queue, string messageId)
		{
			return (CallSet)Call.Now(host, "Dorranor", "Dorranor.MessageQueues", "Peek", new string[] { queue, messageId });
		}

		/// <summary>
		/// Builds the path with the machine's own name rather than ".", and the message stays in
		/// the queue after the peek.
		/// </summary>
		public static CallSet Peek(string queue, string messageId)
		{
			string path = Path(Environment.MachineName, queue);

			using (MessageQueue q = new MessageQueue(path))
			{
				q.Formatter = new BinaryMessageFormatter();

				using (Message msg = q.PeekById(messageId))
				{
					if (msg == null)
					{
						throw new ApplicationException("Peek Message By Id; Message not there:\t" + messageId);
					}

					return (CallSet)msg.Body;
				}
			}
		}

		public static CallSet PeekPath(string path)
		{
			using (MessageQueue q = new MessageQueue(path))
			{
				q.Formatter = new BinaryMessageFormatter();

				// Peek with no timeout blocks until a message arrives, so this waits on an empty
				// queue instead of returning.
				using (Message msg = q.Peek())
				{
					if (msg == null)
					{
						throw new ApplicationException("Peek Message By Id; Message not there");
					}

					return (CallSet)msg.Body;
				}
			}
		}

		public static CallSet ReceivePath(string path)
		{
			using (MessageQueue q = new MessageQueue(path))
			{
				q.Formatter = new BinaryMessageFormatter();

				// Receive removes the message from the queue, unlike PeekPath, and it also blocks
				// while the queue is empty.
				using (Message msg = q.Receive())
				{
					if (msg == null)
					{
						throw new ApplicationException("Peek Message By Id; Message not there");
					}

					return (CallSet)msg.Body;
				}
			}
		}
		/// <summary>
		/// Starts an asynchronous peek and blocks on its wait handle, so this also waits until a
		/// message is present; the caller owns the returned Message.
		/// </summary>
		public static Message Peek(MessageQueue queue)
		{
			IAsyncResult a = queue.BeginPeek();
			a.AsyncWaitHandle.WaitOne();
			return queue.EndPeek(a);
		}

		public static void Create(string queueNamespace, string[] queueNames, string receiveUser)
		{
			foreach (string queueName in queueNames)
			{
				Create(queueNamespace, queueName, receiveUser);
			}
		}

		public static bool Exists(string queueNamespace, string queueName)
		{
			// Checks the local path form ".\Private$\namespace.name", which Create builds in the
			// same way.
			return MessageQueue.Exists(@".\Private$\" + queueNamespace + "." + queueName);
		}

		/// <summary>
		/// The namespace is passed explicitly here, unlike Path's config-based overload, so callers
		/// must pass the configured value for Send and Query to find the queue.
		/// </summary>
		public static void Create(string queueNamespace, string queueName, string receiveUser)
		{
			string path = "Private$\\" + queueNamespace + "." + queueName;
			string queuePath = @".\" + path;

			Console.WriteLine("Creating:\t" + queuePath);

			using (MessageQueue q = MessageQueue.Create(queuePath))
			{
				q.Label = path;

				// The receiving user gets peek, delete (receive), write and property rights, but
				// not full control.
				q.SetPermissions(receiveUser, MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage | MessageQueueAccessRights.DeleteJournalMessage | MessageQueueAccessRights.GetQueueProperties | MessageQueueAccessRights.GetQueuePermissions);

				string[] users = { "Everyone", "ANONYMOUS LOGON" };

				foreach (string user in users)
				{
					// GenericWrite for everyone, including unauthenticated senders, lets any
					// machine post calls to the queue.
					q.SetPermissions(user, MessageQueueAccessRights.GenericWrite);
				}
			}

			Console.WriteLine("Created:\t" + queuePath);
		}

		public static void AddReceiveUser(string queueNamespace, string queueName, string receiveUser)
		{
			string path = @".\Private$\" + queueNamespace + "." + queueName;

			using (MessageQueue q = new MessageQueue(path))
			{
				q.SetPermissions(receiveUser, MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage | MessageQueueAccessRights.DeleteJournalMessage | MessageQueueAccessRights.GetQueueProperties | MessageQueueAccessRights.GetQueuePermissions);
			}
		}

		/// <summary>
		/// Purges before deleting, and resolves the name through the configured namespace.
		/// </summary>
		public static void Delete(string queueName)
		{
			Purge(queueName);

			MessageQueue.Delete(Path(".", queueName));
		}

		/// <summary>
		/// Deletes without purging and uses the namespace given rather than the configured one.
		/// </summary>
		public static void DeleteQueue(string queueNamespace, string queueName)
		{
			MessageQueue.Delete(Path(".", queueName, queueNamespace));
		}

		public static int MessageCount(string queueName)
		{
			int count = 0;

			using (MessageQueue q = new MessageQueue(Path(".", queueName)))
			{
				using (Cursor c = q.CreateCursor())
				{
					try
					{
						//Peek all messages
						for (PeekAction a = PeekAction.Current; q.Peek(TimeSpan.FromSeconds(0.25), c, a) != null; a = PeekAction.Next)
						{
							count++;
						}
					}
					catch (MessageQueueException ex)
					{
						// Peeking past the last message raises an IOTimeout error, which ends the
						// walk with the count so far; any other error is rethrown.
						if (ex.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
						{
							throw ex;
						}
					}
				}
			}

			return count;
		}

		public static bool LabelExists(string queueName, string label)
		{
			return LabelExists(".", queueName, label);
		}

		/// <summary>
		/// Walks the queue with a cursor like MessageCount and returns on the first label equal to
		/// the given one; a timeout means the walk reached the end without a match.
		/// </summary>
		public static bool LabelExists(string host, string queueName, string label)
		{
			using (MessageQueue q = new MessageQueue(Path(host, queueName)))
			{
				using (Cursor c = q.CreateCursor())
				{
					try
					{
						//Peek all messages
						Message message;
						for (PeekAction a = PeekAction.Current; ((message = q.Peek(TimeSpan.FromSeconds(0.25), c, a)) != null); a = PeekAction.Next)
						{
							if (message.Label != null && message.Label.Length > 0 && message.Label == label)
							{
								return true;
							}
						}
					}
					catch (MessageQueueException ex)
					{
						if (ex.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
						{
							throw ex;
						}
					}

					return false;
				}
			}
		}

		public static DataSet Query(string host, string queueName)
		{
			// LargeResult is passed because the returned DataSet holds one row per queued message.
			return (DataSet)Call.Now(host, "Dorranor", "Dorranor.MessageQueues", "Query", new object[] { queueName }, CallFlags.LargeResult);
		}

		public static DataSet Query(string queueName)
		{
			// The first line of the spec names the columns and the second gives their types, one
			// type per column.
			DataTable results = TextTable.ReadText(new string[]{
				"Id\t\t\tArrivedTime\tHost\tQueue\tMethodCount\tMethodIndex\tAssembly\tType\tMethod\tParameters\tConstructor",
				"String*\tDateTime\tString\tString\tInt32\t\tInt32\t\tString\t\tString\tString\tString\t\tString"
			});

			using (MessageQueue q = new MessageQueue(Path(".", queueName)))
			{
				q.MessageReadPropertyFilter.ArrivedTime = true;
				q.Formatter = new BinaryMessageFormatter();

				// GetAllMessages returns a snapshot, so messages that arrive during the loop are
				// not listed.
				Message[] messages = q.GetAllMessages();

				foreach (Message message in messages)
				{
					CallSet callSet;

					try
					{
						callSet = (CallSet)message.Body;
					}
					catch (Exception ex)
					{
						// A body that is not a CallSet stops the whole query rather than being
						// skipped.
						throw new ApplicationException("Casting Body, " + ex.Message, ex);
					}

					CallMethod callMethod = callSet.CurrentMethod;

					results.Rows.Add(
						message.Id,
						message.ArrivedTime,
						Environment.MachineName,
						queueName,
						callSet.Calls.Length,
						callSet.CallIndex,
						callMethod.Assembly,
						callMethod.Type,
						callMethod.Method,
						Parameters.ShortText(callMethod.Parameters),
						Parameters.ShortText(callMethod.ConstructorArguments)
							);

					// Each Message is disposed as soon as its row is built, so handles don't build
					// up across a long queue.
					message.Dispose();
				}
			}

			return ADO.WireDataSet(results);
		}

		public static DataSet Query(string host, string queueName, int pageIndex, int pageSize)
		{
			return (DataSet)Call.Now(host, "Dorranor", "Dorranor.MessageQueues", "Query", new object[] { queueName, pageIndex, pageSize }, CallFlags.LargeResult);
		}

		public static DataSet Query(string queueName, int pageIndex, int pageSize)
		{
			DataTable results = TextTable.ReadText(new string[]{
				"Id\t\t\tArrivedTime\tHost\tQueue\tMethodCount\tMethodIndex\tAssembly\tType\tMethod\tParameters\tConstructor",
				"String*\tDateTime\tString\tString\tInt32\t\tInt32\t\tString\t\tString\tString\tString\t\tString"
			});

			string path = Path(".", queueName);

			// With pageIndex 2 and pageSize 10, start is 20 and end is 29 inclusive, so the page
			// covers messages 20 to 29.
			int start = pageIndex * pageSize;
			int end = start + pageSize - 1;

			using (MessageQueue q = new MessageQueue(path))
			{
				q.MessageReadPropertyFilter.ArrivedTime = true;
				q.Formatter = new BinaryMessageFormatter();

				Message[] messages = q.GetAllMessages();

				int i = 0;
				// Every message is still fetched and disposed, but only bodies inside the page are
				// deserialized.
				foreach (Message message in messages)
				{
					if (i >= start && i <= end)
					{
						CallSet callSet;

						try
						{
							callSet = (CallSet)message.Body;
						}
						catch (Exception ex)
						{
							throw new ApplicationException("Casting Body, " + ex.Message, ex);
						}

						CallMethod callMethod = callSet.CurrentMethod;

						results.Rows.Add(
							message.Id,
							message.ArrivedTime,
							Environment.MachineName,
							queueName,
							callSet.Calls.Length,
							callSet.CallIndex,
							callMethod.Assembly,
							callMethod.Type,
							callMethod.Method,
							Parameters.ShortText(callMethod.Parameters),
							Parameters.ShortText(callMethod.ConstructorArguments)
							);
					}

					message.Dispose();

					i++;
				}
			}

			return ADO.WireDataSet(results);
		}

		public static void Delete(string host, string queueName, string[] ids)
		{
			Call.Now(host, "Dorranor", "Dorranor.MessageQueues", "Delete", new object[] { queueName, ids }, CallFlags.LargeParameters);
		}

		public static void Delete(string queueName, string[] ids)
		{
			using (MessageQueue q = new MessageQueue(Path(".", queueName)))
			{
				foreach (string id in ids)
				{
					// Each id is removed by receiving it, with a 0.25 second wait per id.
					q.ReceiveById(id, TimeSpan.FromSeconds(0.25));
				}
			}
		}

		public static void Purge(string host, string queueName)
		{
			Call.Now(host, "Dorranor", "Dorranor.MessageQueues", "Purge", new object[] { queueName });
		}

		public static void Purge(string queueName)
		{
			using (MessageQueue q = new MessageQueue(Path(".", queueName)))
			{
				q.Purge();
			}
		}
	}
}
