// Stand-in for AutoImportWorker.exe and AIViewWorker.exe, other programs of the product that are
// not rebuilt here: it appends its own file name and its arguments, tab-separated, as one line of
// disparos.log in its working directory, and exits.
using System;
using System.IO;

static class Worker
{
    static void Main(string[] args)
    {
        File.AppendAllText("disparos.log", AppDomain.CurrentDomain.FriendlyName + "\t" + string.Join("\t", args) + Environment.NewLine);
    }
}
