/*
 * Gets the shared CWoWFuncInterface instance, asks it for the supported NIC type, and prints that
 * or any exception it throws.
 */
using System;
using System.Threading;
using LanvaBex;

namespace nic
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                CWoWFuncInterface wol = CWoWFuncInterface.getInstance();
                
                WoWSupportedNICType supportType = wol.CheckSupportWoW();

                Console.Write(supportType.ToString());
            }
            catch (System.Exception ex)
            {
                Console.Write(ex.ToString());

            }
            // Runs after success and failure alike, keeping the process alive five seconds before
            // it exits.
            Thread.Sleep(5000);

        }
    }
}
