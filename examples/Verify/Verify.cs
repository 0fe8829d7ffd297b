using System;

/// <summary>Runs the licence activation check and prints what it returns (0: refused, 1: activated).</summary>
static class Verify
{
    [STAThread]
    static void Main()
    {
        Console.WriteLine("Acme.Activation.Verify() returned {0}", Acme.Activation.Verify());
    }
}
