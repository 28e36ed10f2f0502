/*
 * Hosts one DLibService instance under the Windows service control manager.
 */
using System.ServiceProcess;

namespace DLibSvc
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new DLibService() 
			};
            // Blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
