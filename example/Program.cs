// The start: loads the plug-in as BepInEx does, builds the game's settings page, then plays
// the commands typed on standard input, one a line, until input ends.
using System;
using System.Globalization;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var page = new SettingsPage();
string line;
while ((line = Console.ReadLine()) != null)
{
    string output = page.Run(line);
    if (output != null)
        Console.WriteLine(output);
}
