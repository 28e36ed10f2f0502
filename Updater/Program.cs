/*
 * Validates optional command-line switches, sets up progress reporting when any arguments are
 * given, then runs a single update pass.
 */
using System;
using DLibCommon;
using UpdaterLib;
using UpdaterLib.Utils;

namespace Updater
{
    class Program
    {
        private static UpdaterProcess updateProcess;

        static void Main(string[] args)
        {
            MiscUtils.Cmd.Params p = new MiscUtils.Cmd.Params(args);
            if (args.Length > 0)
            {
                // The list is rejected only when none of the three switches is found, so other
                // arguments next to a recognized switch are not checked.
                if ((!p.HasSimpleParam("InstallNow") && !p.HasSimpleParam("DisplayProgress")) &&
                    !p.HasSimpleParam("IgnoreRunningProcesses"))
                {
                    LANDETROLog.LogError("Unexpected parameter list. Supoorted parameters are: /InstallNow /DisplayProgress /IgnoreRunningProcesses");
                    Console.WriteLine("Unexpected parameter list. Supoorted parameters are: /InstallNow /DisplayProgress /IgnoreRunningProcesses");
                    return;
                }
                
                MiscUtils.Progress.ProgressUtils.Init(args);
            }

            updateProcess = new UpdaterProcess();
            // DisplayProgress is not passed here; it reaches the progress setup only through the
            // arguments given to Init.
            updateProcess.Update(p.HasSimpleParam("InstallNow"), p.HasSimpleParam("IgnoreRunningProcesses"));
        }
    }
}
