/*
 * Runs one WlanAgent against one network in the air, without the main window. Each test builds the
 * WZC service, address monitor and log monitor, prepares the agent and connects through WZC. It
 * then pumps messages with MainFormTests.WaitFor until the agent reaches the expected state. The
 * outcome depends on what TestWebServer answers on port 80, or on nothing listening there when no
 * server is made. The score test needs no connection and reads GetScore straight after changing
 * the agent's saved settings.
 */
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;
using Xunit;

namespace Hitchhiker.Tests
{
    [Collection("Device")]
    public class WlanAgentTests
    {
        /// <summary>
        /// Only "HTTP/1.0 2" or "HTTP/1.1 2" is direct; otherwise the first Location decides: a host
        /// matching AcceptableRedirectedDomainsRegex is direct, any other host (a relative address
        /// is on the target's) or none is redirected.
        /// </summary>
        [Theory]
        [InlineData("HTTP/1.0 200 OK\r\n\r\n", AgentState.SuccessfulDirectConnection)]
        [InlineData("HTTP/1.0 302 Found\r\nLocation: http://portal.example/login\r\n\r\n", AgentState.SuccessfulRedirectedConnection)]
        [InlineData("HTTP/1.0 302 Found\r\nLocation: http://www.google.com/pda\r\n\r\n", AgentState.SuccessfulDirectConnection)]
        [InlineData("HTTP/1.1 200 OK\r\n\r\n", AgentState.SuccessfulDirectConnection)]
        [InlineData("HTTP/1.1 302 Found\r\nLocation: login.html\r\n\r\n", AgentState.SuccessfulRedirectedConnection)]
        [InlineData(null, AgentState.FailedConnectWebServer)]
        public void ConnectionTestEndsInItsOutcome(string response, AgentState outcome)
        {
            MainFormTests.UseAir("Outcome 02:00:00:00:02:01 -60 open - 192.168.1.20");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            using (IPAddressMonitor ipAddressMonitor = new IPAddressMonitor(wzc.AdapterName))
            using (WzcMessageQueueMonitor logMonitor = new WzcMessageQueueMonitor())
            using (TestWebServer server = (response == null) ? null : new TestWebServer(response))
            {
                WlanConfig config = wzc.GetVisibleNetworks()[0];
                WlanAgent agent = new WlanAgent(config, ipAddressMonitor, logMonitor, false, false);
                // The agent is prepared before WZC connects, an order every test here keeps.
                agent.Prepare();
                wzc.Connect(config);
                MainFormTests.WaitFor(delegate { return agent.State == outcome; });
                // This is the address the air line hands out.
                Assert.Equal("192.168.1.20", agent.IPAddress);
                agent.Dispose();
            }
        }

        [Fact]
        public void WithoutDhcpTheTestGoesOnWithDns()
        {
            MainFormTests.UseAir("Static 02:00:00:00:02:02 -60 open - 192.168.1.20");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            using (IPAddressMonitor ipAddressMonitor = new IPAddressMonitor(wzc.AdapterName))
            using (WzcMessageQueueMonitor logMonitor = new WzcMessageQueueMonitor())
            using (TestWebServer server = new TestWebServer("HTTP/1.0 200 OK\r\n\r\n"))
            {
                WlanConfig config = wzc.GetVisibleNetworks()[0];
                WlanAgent agent = new WlanAgent(config, ipAddressMonitor, logMonitor, false, false);
                // With DHCP off, the agent reports no address yet still reaches the server.
                agent.Settings.EnableDhcp = false;
                agent.Prepare();
                wzc.Connect(config);
                MainFormTests.WaitFor(delegate { return agent.State == AgentState.SuccessfulDirectConnection; });
                Assert.Null(agent.IPAddress);
                agent.Dispose();
            }
        }

        [Fact]
        public void ScoreAddsSignalHistoryAndPriorityUnderTheFlags()
        {
            MainFormTests.UseAir("Score 02:00:00:00:03:01 -60 open - none");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            using (WzcMessageQueueMonitor logMonitor = new WzcMessageQueueMonitor())
            {
                // Null is passed as the address monitor, and the air line hands out no address.
                WlanAgent agent = new WlanAgent(wzc.GetVisibleNetworks()[0], null, logMonitor, false, false);
                agent.Settings.NumberOfSuccessfulConnections = 3;
                agent.Settings.NumberOfFailedConnections = 1;
                // Meter 4, 3 successes to 1 failure, Normal priority: 50 + 4 + 5 + 20.
                Assert.Equal(79, agent.GetScore());
                agent.Settings.Priority = Priority.Low;
                // Low priority adds nothing: 50 + 4 + 5 + 0 = 59.
                Assert.Equal(59, agent.GetScore());
                agent.BoostPriority();
                agent.Settings.IsIgnored = true;
                // Boosting adds 5000 and ignoring takes 1000: 59 + 5000 - 1000 = 4059.
                Assert.Equal(59 + 5000 - 1000, agent.GetScore());
                agent.Dispose();
            }
        }
    }
}
