/*
 * Tests AdminClient against the WebServiceAdmin service hosted in this process. The xunit class
 * fixture opens one WCF host at a fixed local address for every test in the class and closes it
 * when disposed. Each test instance builds its own client over BasicHttpBinding. Pool states carry
 * over between calls, so the single test reads back the result of each stop, start and recycle in
 * order.
 */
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
            // C is never touched and keeps Started from the host's arguments; A and B, stopped
            // just before, are Started again by the recycle.
            Assert.Equal(new[] { "A=Started", "B=Started", "C=Started" }, States(admin.WebQueryAll(Key)));
        }
    }
}
