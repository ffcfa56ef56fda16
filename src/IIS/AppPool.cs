/*
 * Creates, starts, stops and reconfigures IIS application pools by name through appcmd, ignoring
 * its output.
 */
using System;

namespace BelmeRex.API.IIS
{
    public static class AppPool
    {
        public static void CreateAppPool(String appPoolName)
        {
            // New pools use .NET 4.0 in Classic pipeline mode; SetAppPoolToIntegrated switches a
            // pool to Integrated.
            AppCmd.GetOutput("add apppool /name:" + AppCmd.Quote(appPoolName) + " /managedRuntimeVersion:4.0 /managedPipelineMode:Classic");
        }

        public static void StartAppPool(String appPoolName)
        {
            AppCmd.GetOutput("start apppool /apppool.name: " + AppCmd.Quote(appPoolName));
            // Start and stop also set autoStart, so the pool stays started or stopped when IIS
            // itself restarts.
            AppCmd.GetOutput("set apppool /apppool.name: " + AppCmd.Quote(appPoolName) + " /autoStart:true");
        }

        public static void StopAppPool(String appPoolName)
        {
            AppCmd.GetOutput("stop apppool /apppool.name: " + AppCmd.Quote(appPoolName));
            AppCmd.GetOutput("set apppool /apppool.name: " + AppCmd.Quote(appPoolName) + " /autoStart:false");
        }

        public static void SetAppPoolToIntegrated(String appPoolName)
        {
            AppCmd.GetOutput("set apppool /apppool.name: " + AppCmd.Quote(appPoolName) + " /managedPipelineMode:Integrated");
        }
    }
}
