// Stand-in for the book server, which can't be had here: serves the sample data folder.
using BookServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
using var host = new BookServerHost(port, dataFolder, Console.Out);
host.Start();
Console.WriteLine("book server: " + host.Url);
Console.Out.Flush();

using var done = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
done.Wait();
