using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

namespace App.Tests
{
    public class PipeClientTests
    {
        [Fact]
        public void TheStandInHelperGrantsARequestWhenRunAsAdministrator()
        {
            // Main serves forever, so it runs on a background thread; the expected Success only
            // comes when the tests run with administrator rights.
            Thread helper = new Thread(() => AdminHelper.Program.Main()) { IsBackground = true };
            helper.Start();

            using (PipeClient client = PipeClient.Connect(PipeConfig.GetDefault()))
            {
                Assert.Equal(PipeResult.Success, client.Send(new PipeRequest("scan")));
            }
        }

        [Fact]
        public void APendingAnswerIsFollowedByTheResponseToThatRequest()
        {
            // A fresh pipe name for each test keeps it from reaching another test's server or the
            // helper.
            PipeConfig config = new PipeConfig { Name = "App.Tests." + Guid.NewGuid().ToString("N"), ConnectTimeout = 5000 };
            Thread server = new Thread(() =>
            {
                using (NamedPipeServerStream stream = new NamedPipeServerStream(config.Name, PipeDirection.InOut, 1))
                {
                    stream.WaitForConnection();
                    StreamReader reader = new StreamReader(stream);
                    StreamWriter writer = new StreamWriter(stream) { AutoFlush = true };
                    string id = reader.ReadLine().Split('\t')[0];
                    writer.WriteLine(id + "\tPending");
                    // A line for another id, which ReadAnswer has to skip before it finds this
                    // request's Success.
                    writer.WriteLine("other\tFailed");
                    writer.WriteLine(id + "\tSuccess");
                    // This blocks until the client closes the pipe, so the stream stays open until
                    // every line has been read.
                    reader.ReadLine();
                }
            }) { IsBackground = true };
            server.Start();

            using (PipeClient client = PipeClient.Connect(config))
            {
                PipeRequest request = new PipeRequest("scan");
                Assert.Equal(PipeResult.Pending, client.Send(request));
                Assert.True(client.Receive(request, true).Success);
            }
        }

        [Fact]
        public void ConnectingWithNoHelperListeningThrows()
        {
            // No server uses this name, so Connect throws once the 200 ms timeout runs out.
            PipeConfig config = new PipeConfig { Name = "App.Tests." + Guid.NewGuid().ToString("N"), ConnectTimeout = 200 };

            Assert.ThrowsAny<Exception>(() => PipeClient.Connect(config));
        }
    }
}
