// Stand-in for the local drive service (another program, not to be had): the console start of
// DriveService. Options: --attach-port N (3247), --files-port N (3245), --store DIR.
using System;

namespace DriveService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int attachPort = 3247;
            int filesPort = 3245;
            string store = DriveService.DefaultStore;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--attach-port") attachPort = int.Parse(args[i + 1]);
                else if (args[i] == "--files-port") filesPort = int.Parse(args[i + 1]);
                else if (args[i] == "--store") store = args[i + 1];
                else { Console.Error.WriteLine("usage: DriveService.exe [--attach-port N] [--files-port N] [--store DIR]"); return 2; }
            }
            DriveService service = new DriveService(store, attachPort, filesPort);
            service.Start();
            Console.WriteLine("DriveService listening on 127.0.0.1:{0} and :{1}, store {2}", attachPort, filesPort, store);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
