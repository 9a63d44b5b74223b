[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

using System;
using System.Reflection;
using System.Windows.Forms;

/// <summary>Reads the programs' private fields and pumps a form's messages, as its own loop would.</summary>
public static class Forms
{
    public static T Get<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public static void PumpUntil(Func<bool> done, int milliseconds)
    {
        int start = Environment.TickCount;
        while (!done() && Environment.TickCount - start < milliseconds)
        {
            Application.DoEvents();
        }
    }
}
