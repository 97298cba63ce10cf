using System;
using System.Collections.Generic;
using UnityEngine;

public static class Program
{
    // The scenes in the build, each with the one script that runs it; SC_P0 comes first.
    public static readonly Dictionary<string, Type> Scenes = new Dictionary<string, Type>
    {
        { "SC_P0", typeof(procSCP0) },
        { "SCt_P1", typeof(procSCtP1) },
        { "SCt_P2", typeof(procSCtP2) },
        { "SC_P3", typeof(procSCP3) },
        { "SC_P4", typeof(procSCP4) },
    };

    static void Main()
    {
        Player.Run(Scenes, "SC_P0");
    }
}
