/*
 * Checks that Communication reports a failure through the right event when no server can be
 * reached. A loopback listener accepts each connection and closes it at once, and the proxy
 * settings route traffic there. For each request type from 0 to 4, the test calls SetParameters
 * and then Run, and expects exactly one event, the one matching that type, carrying "Connection
 * Error".
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GalbeLor.Tests
{
    public class CommunicationTests
    {
        [Fact]
        public async Task Run_WithTheServerOutOfReach_AnswersEachRequestTypeWithConnectionError()
        {
            // The proxy setting points at a listener on this machine that closes every connection.
            TcpListener refusing = new TcpListener(IPAddress.Loopback, 0);
            refusing.Start();
            int accepted = 0;
            // The loop accepts on a background task until Stop makes AcceptTcpClient throw
            // SocketException; that ends the loop, so the task can be awaited.
            Task closer = Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        refusing.AcceptTcpClient().Close();
                        Interlocked.Increment(ref accepted);
                    }
                }
                catch (SocketException)
                {
                }
            });
            // Binding to port 0 above lets the OS pick a free port, which is read back here from
            // LocalEndpoint.
            ProxySettingsStruct proxy = new ProxySettingsStruct(true, "127.0.0.1", ((IPEndPoint)refusing.LocalEndpoint).Port, "", "");

            Communication communication = new Communication();
            List<string> raised = new List<string>();
            communication.SigCreditResponse += value => raised.Add("credit " + value);
            communication.SigExportResponse += value => raised.Add("export " + value);
            communication.SigUpdateResponse += value => raised.Add("update " + value);
            communication.SigSignInResponse += value => raised.Add("signin " + value);
            communication.SigAnalyticResponse += value => raised.Add("analytics " + value);
            // The order matters: index i is the request type passed to SetParameters, so events[i]
            // names the event that type must raise.
            string[] events = { "credit", "export", "update", "signin", "analytics" };

            try
            {
                for (int type = 0; type < events.Length; type++)
                {
                    raised.Clear();
                    communication.SetParameters("{}", type, true, proxy);
                    communication.Run();
                    // The check runs straight after Run, so the event must already have been
                    // raised when Run returns.
                    Assert.Equal(new[] { events[type] + " Connection Error" }, raised);
                }
            }
            finally
            {
                refusing.Stop();
                await closer;
            }
            // At least one accepted connection per request type shows that each failure came after
            // reaching the listener.
            Assert.True(accepted >= events.Length);
        }
    }
}
