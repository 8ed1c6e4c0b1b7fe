// Stand-in for the program's elevated helper, a separate program that is not part of this source.
// It serves the pipe named by PipeConfig until it is stopped and answers each request Success when
// it runs with administrator rights (root under Mono), else Failed.
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using App;

namespace AdminHelper
{
    public static class Program
    {
        public static void Main()
        {
            Serve(PipeConfig.GetDefault().Name);
        }

        public static void Serve(string pipeName)
        {
            while (true)
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
                {
                    server.WaitForConnection();
                    StreamReader reader = new StreamReader(server);
                    StreamWriter writer = new StreamWriter(server) { AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(line.Split('\t')[0] + "\t" + (IsAdministrator() ? PipeResult.Success : PipeResult.Failed));
                    }
                }
            }
        }

        private static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
