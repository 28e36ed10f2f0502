/*
 * Command-line switches (/name, case-insensitive) and the updater's progress display.
 */
using System;
using System.Linq;

namespace DLibCommon
{
    public static class MiscUtils
    {
        public static class Cmd
        {
            public class Params
            {
                private readonly string[] args;

                public Params(string[] args)
                {
                    this.args = args;
                }

                /// <summary>
                /// A match must be the whole argument: "/installnow" matches InstallNow, while
                /// "-InstallNow" or "/InstallNow:x" do not.
                /// </summary>
                public bool HasSimpleParam(string name)
                {
                    return args.Any(arg => string.Equals(arg, "/" + name, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        public static class Progress
        {
            public static class ProgressUtils
            {
                /// <summary>
                /// False until Init runs, so Show prints nothing before then.
                /// </summary>
                private static bool displayProgress;

                /// <summary>
                /// Turns the progress display on when /DisplayProgress is given.
                /// </summary>
                public static void Init(string[] args)
                {
                    // Only the exact switch /DisplayProgress, in any case, turns printing on.
                    displayProgress = new Cmd.Params(args).HasSimpleParam("DisplayProgress");
                }

                public static void Show(string format, params object[] args)
                {
                    if (displayProgress)
                    {
                        Console.WriteLine(format, args);
                    }
                }
            }
        }
    }
}
