/*
 * Starts the agent either as a Windows service or, when the first argument is /debug in any letter
 * case, inside an AgentTester window. The ProcessLists setting chooses GlobalIndexListService or
 * GlobalIndexService, and the same choice holds in both modes.
 */
namespace GlobalIndex.Agent
{
    using AlneDex.GlobalIndex.Agent.Test;
    using Service;
    using System.Configuration;
    using System.ServiceProcess;
    using System.Windows.Forms;

    static class GlobalIndexAgentProgram
    {
        static void Main(string[] args)
        {
            bool processLists = true;
            // A missing or empty setting keeps true. A value that TryParse rejects turns it false,
            // because a failed TryParse writes false to its out parameter.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ProcessLists"]))
                bool.TryParse(ConfigurationManager.AppSettings["ProcessLists"], out processLists);

            if (args.Length > 0 && args[0].ToLower().Equals("/debug"))
            {
                if (processLists)
                    Application.Run(new AgentTester(new GlobalIndexListService()));
                else
                    Application.Run(new AgentTester(new Service.GlobalIndexService()));
            }
            else
            {
                // Only one service is ever placed in the array, so the process hosts just the
                // chosen one.
                ServiceBase[] ServicesToRun;
                if (processLists)
                    ServicesToRun = new ServiceBase[] { new GlobalIndexListService() };
                else
                    ServicesToRun = new ServiceBase[] { new Service.GlobalIndexService() };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
