// Stand-in for DispColorSet.exe, the Lorvolin PC's screen-colour helper (a renderer, the maker's,
// not to be had). It connects to BraveLia's named pipe, writes one line per code it receives to
// the console and to DispColorSet.log beside it, and exits at "End" or when the pipe closes. It
// changes no screen colour.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace DispColorSet
{
    class Program
    {
        static void Main()
        {
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DispColorSet.log");
            using (var pipe = new NamedPipeClientStream(".", "DayNightModePipe" + Environment.UserName, PipeDirection.In))
            {
                pipe.Connect();
                var buffer = new byte[64];
                int count;
                // BraveLia writes one code at a time and waits until it has been read, so each
                // read holds one code.
                while ((count = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string code = Encoding.UTF8.GetString(buffer, 0, count);
                    string line = code == "End" ? "end" : "colour effect " + code;
                    Console.WriteLine(line);
                    File.AppendAllText(logPath, line + Environment.NewLine);
                    if (code == "End")
                    {
                        break;
                    }
                }
            }
        }
    }
}
