/*
 * Entry point: requires four arguments, new package, current package, product code and application
 * path, and passes them unchanged to UpdateApp.
 */
using System;
using CRSLUpdater;

class Program
{
    static void Main(string[] args)
    {
        // Arguments beyond the fourth are ignored.
        if (args.Length < 4)
        {
            Console.WriteLine("Usage: MyAppUpdater <latestMSIPath> <currentMSIPath> <productCode> <exePath>");
            return;
        }

        string latestMSIPath = args[0];
        string currentMSIPath = args[1];
        string productCode = args[2];
        string exePath = args[3];

        Updater.UpdateApp(latestMSIPath, currentMSIPath, productCode, exePath);
    }
}
