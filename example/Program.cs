// Starts the game as the engine would and reads commands, one a line, from standard input.
using System;
using UnityEngine;

public static class Program {
    public static void Main(string[] args) {
        var host = new Host();
        host.Wait(1f);
        Console.Write(host.Show());
        string line;
        while ((line = Console.ReadLine()) != null) {
            Console.WriteLine("> " + line);
            if (!host.Run(line)) break;
        }
        Engine.Quit();
    }
}
