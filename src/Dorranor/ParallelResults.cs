/*
 * Runs a singleton WCF service that fans a batch of CallSets out and, once each has reported,
 * passes all of their results to one result CallSet. New forwards to the result call's host, where
 * NewWork opens a client to the service and calls NewBatch. NewBatch stamps each call's last
 * method with the service address, a batch key and an index, adds one open row per call and runs
 * them. Each finished call reports through Result and SubmitResult, which fill in its row; the
 * submit that closes the last open row runs MakeResultsCall and clears the batch. Both service
 * methods share the table and the dictionary under one lock.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Dorranor.Data;

using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dorranor
{
	/// <summary>
	/// InstanceContextMode.Single keeps one instance for every client, so the batch state kept in
	/// fields lasts across calls.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class ParallelResults : IParallelResults
	{
		/// <summary>
		/// Maps each batch key to the CallSet that receives that batch's combined results.
		/// </summary>
		private Dictionary<string, CallSet> ResultCalls;
		private DataSet DataSet;
		private object Lock = new object();

		public ParallelResults()
		{
			ResultCalls = new Dictionary<string, CallSet>();

			// One row per call in a batch; EndTime stays null until that call reports.
			DataTable dataTable = TextTable.ReadText(new string[]{
				"MrKey\t\tCallIndex\tStartTime\tEndTime\t\tResult",
				"String*\tInt32*\t\tDateTime\tDateTime\tString[]"
			});

			DataSet = ADO.WireDataSet(dataTable);

			Log.Info("ParallelResults; Created");
		}

		public static ServiceHost Host()
		{
			ServiceHost host = new ServiceHost(new ParallelResults());
			// Hosts and MakeClient take the same address and binding from
			// Config.RemotingAddress("ParallelResults"), so both ends must agree.
			host.AddServiceEndpoint(typeof(IParallelResults), new NetTcpBinding(SecurityMode.Transport), Config.RemotingAddress("ParallelResults"));
			host.Open();
			return host;
		}

		public static IParallelResults MakeClient()
		{
			string url = Config.RemotingAddress("ParallelResults");

			NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
			EndpointAddress address = new EndpointAddress(url);
			ChannelFactory<IParallelResults> factory = new ChannelFactory<IParallelResults>(binding, address);
			return factory.CreateChannel();
		}

		public static string New(string description, CallSet[] calls, CallSet resultCall)
		{
			// The request runs on the host of the result call's first method, so the service there
			// is the one that tracks the batch.
			string host = resultCall.Calls[0].Host;

			if (resultCall.Calls[0].PrevResultParamIndex == -1)
			{
				// MakeResultsCall writes the encoded results at PrevResultParamIndex, so -1 would
				// leave no slot for them.
				throw new ApplicationException("The ResultCall's first method must have PrevResultParamIndex set to recieve the array of results.");
			}

			return (string)Call.Now(host, "Dorranor", "Dorranor.ParallelResults", "NewWork",
				new object[] { description, calls, resultCall }
			);
		}

		public static string NewWork(string description, CallSet[] calls, CallSet resultCall)
		{
			IParallelResults client = MakeClient();
			try
			{
				return client.NewBatch(description, calls, resultCall);
			}
			finally
			{
				ServiceModels.Close(client);
			}
		}

		public static void Result(string[] result, string mrKey, int mrIndex)
		{
			IParallelResults client = MakeClient();
			try
			{
				client.SubmitResult(result, mrKey, mrIndex);
			}
			finally
			{
				ServiceModels.Close(client);
			}
		}

		public string NewBatch(string description, CallSet[] calls, CallSet resultCall)
		{
			lock (Lock)
			{
				string key = Guid.NewGuid().ToString();
				DateTime startTime = DateTime.Now;

				ResultCalls.Add(key, resultCall);

				for (int i = 0; i < calls.Length; i++)
				{
					CallSet set = calls[i];
					CallMethod call = set.LastMethod;

					// These three fields tell the worker where to report, under which batch and at
					// which index; the index matches the row's CallIndex.
					call.ManagedResultsAddress = resultCall.LastMethod.Address;
					call.ManagedResultsKey = key;
					call.ManagedResultsIndex = i;


					// Rows are added before any call runs, so a result that comes back early finds
					// its row.
					DataSet.Tables[0].Rows.Add(
						key,
						i,
						startTime,
						DBNull.Value,
						DBNull.Value
							);
				}

				Log.Info("ParallelResults; New Batch:\t" + calls + "\t" + key);

				// The lock is held while each call is run, so a SubmitResult for this batch waits
				// until every call has been sent and the key returned.
				foreach (CallSet set in calls)
				{
					Call.Run(set);
				}

				Log.Info("ParallelResults; Submitted:\t" + key);

				return key;
			}
		}

		public void SubmitResult(string[] result, string mrKey, int mrIndex)
		{
			lock (Lock)
			{
				DataTable table = DataSet.Tables[0];

				// Looks the row up by both batch key and call index; a missing row throws and
				// leaves the table unchanged.
				DataRow row = table.Rows.Find(new object[] { mrKey, mrIndex });

				if (row == null)
				{
					throw new ApplicationException("ParallelResults; row not found:\t" + mrKey + "\t" + mrIndex.ToString());
				}

				row["EndTime"] = DateTime.Now;
				row["Result"] = result;

				Log.Info("ParallelResults; SubmitResult:\t" + mrKey + "\t" + mrIndex.ToString());

				// Doubles single quotes so the key can sit inside a quoted DataTable filter
				// expression.
				string filterKey = mrKey.Replace("'", "''");

				DataRow[] rows = table.Select("(MrKey = '" + filterKey + "') AND (EndTime IS NULL)");

				// No open rows left means this was the last result, so the batch completes on this
				// call.
				if (rows.Length == 0)
				{
					rows = table.Select("(MrKey = '" + filterKey + "')");

					MakeResultsCall(rows, mrKey);

					for (int i = 0; i < rows.Length; i++)
					{
						rows[i].Delete();
					}

					// AcceptChanges removes the deleted rows from the table, so a finished batch
					// leaves no rows behind.
					table.AcceptChanges();

					ResultCalls.Remove(mrKey);

					Log.Info("ParallelResults; Removed:\t" + mrKey);
				}
			}
		}

		private void MakeResultsCall(DataRow[] rows, string mrKey)
		{
			List<string[]> resultsArray = new List<string[]>();

			foreach (DataRow row in rows)
			{
				// Results are collected in the order Select returned the rows.
				resultsArray.Add((string[])row["Result"]);
			}

			string[] encoded = Parameters.EncodeResultsArray(resultsArray.ToArray(), false, false);

			CallSet resultCall = ResultCalls[mrKey];
			CallMethod call = resultCall.CurrentMethod;
			// The ConstructorIndex flag decides whether the slot at PrevResultParamIndex belongs
			// to the method parameters or to the constructor arguments.
			if (!call.Flags.HasFlag(CallFlags.ConstructorIndex))
			{
				call.Parameters[call.PrevResultParamIndex] = encoded;
			}
			else
			{
				call.ConstructorArguments[call.PrevResultParamIndex] = encoded;
			}

			Log.Info("ParallelResults; Result:\t" + mrKey);

			Call.Run(resultCall);
		}
	}
}
