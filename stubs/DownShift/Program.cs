// Stand-in for the racing game `Down Shift.exe` that the station launcher starts: a plain console
// program that stays open until it is closed or killed.
using System;
using System.Threading;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine("Down Shift stand-in running in " + Environment.CurrentDirectory);
        Thread.Sleep(Timeout.Infinite);
    }
}
