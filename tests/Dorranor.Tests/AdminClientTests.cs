using System;
using System.Data;
using System.Linq;
using System.ServiceModel;
using Dorranor.DorranorWebServiceAdmin;
using Xunit;

namespace Dorranor.Tests
{
    // Hosts the stand-in admin service (stubs/WebServiceAdmin) in the test process for AdminClient to call.
    public class AdminServer : IDisposable
    {
        public const string Address = "http://localhost:8795/Admin", Key = "key1";
        readonly ServiceHost host = WebServiceAdmin.Program.Start(new[] { Address, Key, "pools=A,B,C", "sites=Default Web Site", "services=X,Y" });

        public void Dispose()
        {
            host.Close();
        }
    }

    public class AdminClientTests : IClassFixture<AdminServer>
    {
        const string Key = AdminServer.Key;
        readonly AdminClient admin = new AdminClient(new BasicHttpBinding(), new EndpointAddress(AdminServer.Address));

        static string[] States(DataSet set)
        {
            return set.Tables[0].Rows.Cast<DataRow>().Select(row => row["Name"] + "=" + row["State"]).ToArray();
        }

        [Fact]
        public void SetSecurityKeyReplacesTheKeyAndAWrongKeyIsAFault()
        {
            admin.SetSecurityKey(Key, "key2");
            Assert.Throws<FaultException>(() => admin.WebQuery(Key, "C"));
            Assert.Equal("Started", admin.WebQuery("key2", "C"));
            admin.SetSecurityKey("key2", Key);
            Assert.Throws<FaultException>(() => admin.SetSecurityKey("key2", "key3"));
        }

        [Fact]
        public void UpdateWebServiceAdminHasNothingToUpdate()
        {
            Assert.Equal(0, admin.UpdateWebServiceAdmin(Key));
        }

        [Fact]
        public void WebStartsStopsAndRecyclesPools()
        {
            admin.WebStops(Key, new[] { "A", "B" });
            admin.WebStart(Key, "A");
            Assert.Equal(new[] { "A=Started", "B=Stopped" }, States(admin.WebQueries(Key, new[] { "A", "B" })));
            admin.WebStarts(Key, new[] { "B" });
            admin.WebStop(Key, "A");
            Assert.Equal("Stopped", admin.WebQuery(Key, "A"));
            admin.WebRecycle(Key, "A");
            Assert.Equal("Started", admin.WebQuery(Key, "A"));
            admin.WebStops(Key, new[] { "A", "B" });
            admin.WebRecycles(Key, new[] { "A", "B" });
            Assert.Equal(new[] { "A=Started", "B=Started", "C=Started" }, States(admin.WebQueryAll(Key)));
        }

        [Fact]
        public void WebQuerySitesListsSites()
        {
            Assert.Equal(new[] { "Default Web Site=Started" }, States(admin.WebQuerySites(Key)));
        }

        [Fact]
        public void ServiceStartsAndStopsServices()
        {
            admin.ServiceStops(Key, new[] { "X", "Y" });
            admin.ServiceStart(Key, "X");
            Assert.Equal(new[] { "X=Running", "Y=Stopped" }, States(admin.ServiceQueries(Key, new[] { "X", "Y" })));
            admin.ServiceStop(Key, "X");
            Assert.Equal("Stopped", admin.ServiceQuery(Key, "X"));
            admin.ServiceStarts(Key, new[] { "X", "Y" });
            Assert.Equal(new[] { "X=Running", "Y=Running" }, States(admin.ServiceQueryAll(Key)));
        }

        [Fact]
        public void QueryEventLogsGivesActionsOnlyWithEverything()
        {
            admin.WebRecycle(Key, "C");
            Assert.Throws<FaultException>(() => admin.WebRecycle("wrong", "C"));
            Assert.Contains(admin.QueryEventLogs(Key, 1, true), entry => entry.EndsWith("\tInformation\tRecycle\tC"));
            var errors = admin.QueryEventLogs(Key, 1, false);
            Assert.Contains(errors, entry => entry.EndsWith("\tError\tWrong security key"));
            Assert.All(errors, entry => Assert.Contains("\tError\t", entry));
        }
    }
}
