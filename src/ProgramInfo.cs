/*
 * Gives the version to display: the ClickOnce deployment version when the application was
 * network-deployed, otherwise the version stamped on the executing assembly.
 */
using System;
using System.Reflection;
using System.Deployment.Application;

namespace melriza
{
    public class ProgramInfo
    {
        public ProgramInfo() { }

        public string Version
        {
            get
            {
                if (!ApplicationDeployment.IsNetworkDeployed)
                {
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
        }
    }
}
