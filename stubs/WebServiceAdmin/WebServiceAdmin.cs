// Stand-in for the web-service admin service, the server that Dorranor.DorranorWebServiceAdmin.AdminClient calls:
// it starts, stops and recycles IIS application pools and Windows services on a server and reads its event logs.
// This one hosts the same contract over BasicHttpBinding and keeps named pools, sites and services in memory,
// logging its own actions (and refused calls) as its event log.
// Usage: WebServiceAdmin.exe <address> <securityKey> [pools=A,B] [sites=S] [services=X,Y]
// e.g.   mono WebServiceAdmin.exe http://localhost:8795/Admin secret pools=DefaultAppPool "sites=Default Web Site" services=W3SVC
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace WebServiceAdmin
{
    // Sync-only twin of Dorranor.DorranorWebServiceAdmin.IAdmin (same name, namespace and actions): Mono's WCF cannot
    // host a contract that pairs Task-based ...Async operations with sync ones.
    [ServiceContract(Name = "IAdmin", Namespace = "http://tempuri.org/")]
    public interface IAdmin
    {
        [OperationContract] void SetSecurityKey(string oldSecurityKey, string newSecurityKey);
        [OperationContract] int UpdateWebServiceAdmin(string securityKey);
        [OperationContract] string WebQuery(string securityKey, string applicationPoolName);
        [OperationContract] DataSet WebQueryAll(string securityKey);
        [OperationContract] DataSet WebQueries(string securityKey, string[] applicationPoolNames);
        [OperationContract] void WebRecycle(string securityKey, string applicationPoolName);
        [OperationContract] void WebRecycles(string securityKey, string[] applicationPoolNames);
        [OperationContract] void WebStart(string securityKey, string applicationPoolName);
        [OperationContract] void WebStarts(string securityKey, string[] applicationPoolNames);
        [OperationContract] void WebStop(string securityKey, string applicationPoolName);
        [OperationContract] void WebStops(string securityKey, string[] applicationPoolNames);
        [OperationContract] string ServiceQuery(string securityKey, string serviceName);
        [OperationContract] DataSet ServiceQueryAll(string securityKey);
        [OperationContract] DataSet ServiceQueries(string securityKey, string[] serviceNames);
        [OperationContract] void ServiceStart(string securityKey, string serviceName);
        [OperationContract] void ServiceStarts(string securityKey, string[] serviceNames);
        [OperationContract] void ServiceStop(string securityKey, string serviceName);
        [OperationContract] void ServiceStops(string securityKey, string[] serviceNames);
        [OperationContract] DataSet WebQuerySites(string securityKey);
        [OperationContract] string[] QueryEventLogs(string securityKey, int daysBack, bool includeEverything);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Admin : IAdmin
    {
        string key;
        /// <summary>
        /// Pool, site and service states live only in these dictionaries, seeded by the
        /// constructor; unlike IIS or the Windows service manager, nothing here touches a real pool
        /// or service, and every state is lost when the host stops.
        /// </summary>
        readonly Dictionary<string, string> pools = new Dictionary<string, string>(), sites = new Dictionary<string, string>(), services = new Dictionary<string, string>();
        readonly List<KeyValuePair<DateTime, string>> log = new List<KeyValuePair<DateTime, string>>();

        public Admin(string securityKey, IEnumerable<string> names)
        {
            key = securityKey;
            foreach (var arg in names)
            {
                var kind = arg.Substring(0, arg.IndexOf('='));
                var states = kind == "pools" ? pools : kind == "sites" ? sites : kind == "services" ? services : null;
                foreach (var name in arg.Substring(kind.Length + 1).Split(','))
                    states[name] = kind == "services" ? "Running" : "Started";
            }
        }

        void Write(string type, string text)
        {
            log.Add(new KeyValuePair<DateTime, string>(DateTime.Now, DateTime.Now.ToString("s") + "\t" + type + "\t" + text));
        }

        FaultException Fault(string text)
        {
            Write("Error", text);
            return new FaultException(text);
        }

        void Check(string securityKey)
        {
            if (securityKey != key)
                throw Fault("Wrong security key");
        }

        string State(Dictionary<string, string> states, string name)
        {
            if (!states.ContainsKey(name))
                throw Fault("Not found:\t" + name);
            return states[name];
        }

        void Set(string securityKey, Dictionary<string, string> states, string[] names, string action, string state)
        {
            Check(securityKey);
            foreach (var name in names)
            {
                State(states, name);
                states[name] = state;
                Write("Information", action + "\t" + name);
            }
        }

        DataSet Table(string securityKey, Dictionary<string, string> states, IEnumerable<string> names, string table)
        {
            Check(securityKey);
            var data = new DataTable(table);
            data.Columns.Add("Name");
            data.Columns.Add("State");
            foreach (var name in names)
                data.Rows.Add(name, State(states, name));
            var set = new DataSet();
            set.Tables.Add(data);
            return set;
        }

        public void SetSecurityKey(string oldSecurityKey, string newSecurityKey)
        {
            Check(oldSecurityKey);
            key = newSecurityKey;
            Write("Information", "SetSecurityKey");
        }

        public int UpdateWebServiceAdmin(string securityKey)
        {
            Check(securityKey);
            Write("Information", "UpdateWebServiceAdmin\tnothing to update");
            return 0;
        }

        public string WebQuery(string securityKey, string applicationPoolName) { Check(securityKey); return State(pools, applicationPoolName); }
        public DataSet WebQueryAll(string securityKey) { return Table(securityKey, pools, pools.Keys, "ApplicationPools"); }
        public DataSet WebQueries(string securityKey, string[] applicationPoolNames) { return Table(securityKey, pools, applicationPoolNames, "ApplicationPools"); }
        public void WebRecycle(string securityKey, string applicationPoolName) { WebRecycles(securityKey, new[] { applicationPoolName }); }
        public void WebRecycles(string securityKey, string[] applicationPoolNames) { Set(securityKey, pools, applicationPoolNames, "Recycle", "Started"); }
        public void WebStart(string securityKey, string applicationPoolName) { WebStarts(securityKey, new[] { applicationPoolName }); }
        public void WebStarts(string securityKey, string[] applicationPoolNames) { Set(securityKey, pools, applicationPoolNames, "Start", "Started"); }
        public void WebStop(string securityKey, string applicationPoolName) { WebStops(securityKey, new[] { applicationPoolName }); }
        public void WebStops(string securityKey, string[] applicationPoolNames) { Set(securityKey, pools, applicationPoolNames, "Stop", "Stopped"); }
        public DataSet WebQuerySites(string securityKey) { return Table(securityKey, sites, sites.Keys, "Sites"); }
        public string ServiceQuery(string securityKey, string serviceName) { Check(securityKey); return State(services, serviceName); }
        public DataSet ServiceQueryAll(string securityKey) { return Table(securityKey, services, services.Keys, "Services"); }
        public DataSet ServiceQueries(string securityKey, string[] serviceNames) { return Table(securityKey, services, serviceNames, "Services"); }
        public void ServiceStart(string securityKey, string serviceName) { ServiceStarts(securityKey, new[] { serviceName }); }
        public void ServiceStarts(string securityKey, string[] serviceNames) { Set(securityKey, services, serviceNames, "ServiceStart", "Running"); }
        public void ServiceStop(string securityKey, string serviceName) { ServiceStops(securityKey, new[] { serviceName }); }
        public void ServiceStops(string securityKey, string[] serviceNames) { Set(securityKey, services, serviceNames, "ServiceStop", "Stopped"); }

        public string[] QueryEventLogs(string securityKey, int daysBack, bool includeEverything)
        {
            Check(securityKey);
            // Unlike a Windows event log, entries come only from this instance's own log list;
            // daysBack counts back from midnight today, and without includeEverything only entries
            // written with type Error, such as refused calls, are returned.
            return log.Where(e => e.Key >= DateTime.Today.AddDays(-daysBack) && (includeEverything || e.Value.Contains("\tError\t")))
                .Select(e => e.Value).ToArray();
        }
    }

    public static class Program
    {
        public static ServiceHost Start(string[] args)
        {
            var host = new ServiceHost(new Admin(args[1], args.Skip(2)));
            host.AddServiceEndpoint(typeof(IAdmin), new BasicHttpBinding(), args[0]);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Start(args);
            Console.WriteLine("WebServiceAdmin listening at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
