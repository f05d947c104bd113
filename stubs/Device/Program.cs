// Stand-in for the phone: starts the app against the news site given as the first argument and
// reads typed touches from standard input.
using Lornezo.Device;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Lornezo.Device NEWS_URL [--data DIR]");
    return 2;
}
int dataAt = Array.IndexOf(args, "--data");
string data = dataAt >= 0 && dataAt + 1 < args.Length ? args[dataAt + 1] : Path.Combine(Path.GetTempPath(), "lornezo-phone");

var phone = new Phone(args[0], Path.GetFullPath(data), Console.Out);
phone.Run("show");
Console.WriteLine("commands: show, tap N, type N TEXT, refresh, back, menu, go ROUTE, quit");
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    phone.Run(line);
}
return 0;
