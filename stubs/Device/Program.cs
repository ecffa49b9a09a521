// Stand-in for the phone's owner: reads the options, starts the phone and types each line of standard input into it.
using System.Globalization;
using SelteDex.Device;

string data = "phone", picture = null;
bool online = true;
double latitude = 0, longitude = 0;
for (int i = 0; i < args.Length; i++)
{
    string value = i + 1 < args.Length ? args[i + 1] : null;
    switch (args[i])
    {
        case "--data":
            data = value;
            i++;
            break;
        case "--picture":
            picture = value;
            i++;
            break;
        case "--lat":
            latitude = double.Parse(value, CultureInfo.InvariantCulture);
            i++;
            break;
        case "--lon":
            longitude = double.Parse(value, CultureInfo.InvariantCulture);
            i++;
            break;
        case "--offline":
            online = false;
            break;
        default:
            Console.Error.WriteLine("usage: Device [--data DIR] [--offline] [--lat DEGREES] [--lon DEGREES] [--picture FILE]");
            return 2;
    }
}
var phone = Phone.Start(data, online, latitude, longitude, picture);
Console.Write(phone.Run("show"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.Write(phone.Run(line));
}
phone.Stop();
return 0;
