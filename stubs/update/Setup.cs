using System;
using System.IO;
using System.Reflection;

// Stand-in for the HomeCloud server installer that the update feed offers: there is nothing to
// install here, so a run appends one line to "<this file>.log" (its arguments and the time).
static class Setup
{
    static void Main(string[] args)
    {
        File.AppendAllText(Assembly.GetExecutingAssembly().Location + ".log",
            DateTime.Now.ToString("s") + " setup ran " + string.Join(" ", args) + Environment.NewLine);
    }
}
