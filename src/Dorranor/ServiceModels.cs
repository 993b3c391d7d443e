/*
 * Closes a WCF communication object, aborting it instead when it is faulted or when Close throws,
 * so the object is still released.
 */
using System;
using System.ServiceModel;

namespace Dorranor
{
	public class ServiceModels
	{
		public static void Close(object channel)
		{
			ICommunicationObject communication = (ICommunicationObject)channel;

			if (communication.State == CommunicationState.Faulted)
			{
				communication.Abort();
				return;
			}

			try
			{
				communication.Close();
			}
			catch (Exception)
			{
				communication.Abort();
			}
		}
	}
}
