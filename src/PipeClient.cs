// Line format on the pipe, one UTF-8 line a message, fields split by a tab:
// the client sends "<id>\t<command>"; the helper answers "<id>\t<PipeResult>" at once and,
// after Pending, later "<id>\tSuccess" or "<id>\tFailed" as the response.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace App
{
    public enum PipeResult
    {
        Success,
        Pending,
        Failed
    }

    public sealed class PipeConfig
    {
        public string Name { get; set; }
        public int ConnectTimeout { get; set; }

        public static PipeConfig GetDefault()
        {
            return new PipeConfig { Name = "App.AdminHelper", ConnectTimeout = 1000 };
        }
    }

    public sealed class PipeRequest
    {
        public PipeRequest(string command)
        {
            Id = Guid.NewGuid().ToString("N");
            Command = command;
        }

        public string Id { get; private set; }
        public string Command { get; private set; }
    }

    public sealed class PipeResponse
    {
        public bool Success { get; set; }
    }

    public sealed class PipeClient : IDisposable
    {
        private readonly NamedPipeClientStream stream;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;
        private Task<string> pendingLine;

        private PipeClient(NamedPipeClientStream stream)
        {
            this.stream = stream;
            reader = new StreamReader(stream);
            writer = new StreamWriter(stream) { AutoFlush = true };
        }

        /// <summary>
        /// Throws when no helper answers within the config's timeout.
        /// </summary>
        public static PipeClient Connect(PipeConfig config)
        {
            NamedPipeClientStream stream = new NamedPipeClientStream(".", config.Name, PipeDirection.InOut);
            try
            {
                stream.Connect(config.ConnectTimeout);
            }
            catch
            {
                stream.Dispose();
                throw;
            }
            return new PipeClient(stream);
        }

        /// <summary>
        /// Sends the request and returns the helper's immediate answer to it.
        /// </summary>
        public PipeResult Send(PipeRequest request)
        {
            writer.WriteLine(request.Id + "\t" + request.Command);
            return (PipeResult)Enum.Parse(typeof(PipeResult), ReadAnswer(request, true));
        }

        /// <summary>
        /// The helper's later answer to the request; null when wait is false and it hasn't come yet.
        /// </summary>
        public PipeResponse Receive(PipeRequest request, bool wait)
        {
            string answer = ReadAnswer(request, wait);
            return answer == null ? null : new PipeResponse { Success = answer == PipeResult.Success.ToString() };
        }

        private string ReadAnswer(PipeRequest request, bool wait)
        {
            while (true)
            {
                if (pendingLine == null)
                {
                    pendingLine = reader.ReadLineAsync();
                }
                if (!pendingLine.Wait(wait ? Timeout.Infinite : 0))
                {
                    return null;
                }
                string line = pendingLine.Result;
                pendingLine = null;
                if (line == null)
                {
                    throw new IOException("The helper closed the pipe.");
                }
                string[] fields = line.Split('\t');
                if (fields[0] == request.Id && fields.Length == 2)
                {
                    return fields[1];
                }
            }
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
