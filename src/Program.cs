using System;
using System.ServiceProcess;

namespace AutoImportSvc
{
    static class Program
    {
        /// <summary>
        /// With no arguments the service is handed to the service host. With /DEBUG it runs in the
        /// console until Enter is pressed.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0].ToUpper() == "/DEBUG")
            {
                var servico = new AutoImportSvc();
                servico.Debug();
                Console.ReadLine();
                servico.Stop();
            }
            else
            {
                ServiceBase.Run(new AutoImportSvc());
            }
        }
    }
}
