using System;

namespace QuaviZo
{
    /// <summary>
    /// QuaviZo's command line, read by App.Application_Startup into commandLineMode and commandLineArg/1/2:
    ///   QuaviZo.exe                          the normal start
    ///   QuaviZo.exe N [arg [arg1 [arg2]]]     the head-less job N (1 to 11) of App.executeCommand, e.g.
    ///                                        "QuaviZo.exe 1 clip.mp4 D:\videos 30" imports D:\videos\clip.mp4, 30 s long
    ///   QuaviZo.exe demo N                   the demo set-up of App.startDemo(0, N) before the start
    ///   QuaviZo.exe newcloud LICENCE         a new cloud installation (App.newCloud, App.newCloudLicence)
    /// Anything else is the normal start.
    /// </summary>
    public class commandLine
    {
        public int mode = 0;
        public string arg = "";
        public string arg1 = "";
        public string arg2 = "";
        public int demo = -1;
        public bool newCloud = false;
        public string licence = "";

        public static commandLine parse(string[] args)
        {
            commandLine cl = new commandLine();
            if (args == null || args.Length == 0) return cl;
            string a(int i) { return args.Length > i ? args[i] : ""; }
            if (int.TryParse(args[0], out int mode) && mode >= 1 && mode <= 11)
            {
                cl.mode = mode;
                cl.arg = a(1);
                cl.arg1 = a(2);
                cl.arg2 = a(3);
            }
            else if (string.Equals(args[0], "demo", StringComparison.OrdinalIgnoreCase) && int.TryParse(a(1), out int demo))
            {
                cl.demo = demo;
            }
            else if (string.Equals(args[0], "newcloud", StringComparison.OrdinalIgnoreCase))
            {
                cl.newCloud = true;
                cl.licence = a(1);
            }
            return cl;
        }
    }
}
