/*
 * Runs three short demos in order. It prints PathFinder's report for a three-node weighted graph
 * solved from node 0, steps a five-node chain hung from (200, 50) 100 times and prints its last
 * node, and prints 350° plus 20°, which wraps to 10°.
 */
using System;
using System.Drawing;
using EvdeFen;

// A short tour of EvdeFen: a shortest-path report and a hanging chain of springs.
class Program
{
    static void Main()
    {
        var finder = new PathFinder();
        finder.Solve(new int[,] { { 0, 4, 1 }, { 4, 0, 2 }, { 1, 2, 0 } }, 0);
        Console.Write(finder.OutputSt);

        var springs = new SpringSystem2D(new Rectangle(0, 0, 400, 400));
        springs.AddChain(200, 50, 5, 20, true, false);
        for (int step = 0; step < 100; step++) springs.Update();
        Node2D end = springs.Nodes[springs.Nodes.Count - 1];
        Console.WriteLine("Chain end after 100 steps: ({0:0.0}, {1:0.0})", end.P.X, end.P.Y);
        Console.WriteLine("Angle 350 deg + 20 deg = {0:0} deg", (Angle.Deg(350) + Angle.Deg(20)).Deg());
    }
}
