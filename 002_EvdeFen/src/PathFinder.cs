/*
 * Runs Dijkstra's shortest-path search on a square adjacency matrix, recording each vertex's
 * distance and route from the source, and appends a text report to OutputSt. Solve clears
 * OutputSt, prints the graph and then searches. FindShortestPath on its own appends to whatever
 * OutputSt already holds. Paths is rebuilt on every search.
 */
using System;
using System.Collections.Generic;

namespace EvdeFen
{
    public class PathFinder
    {
        /// <summary>
        /// After a search, Paths[i] lists the vertices from the source to i; it stays empty for the
        /// source itself and for unreachable vertices.
        /// </summary>
        public List<List<Int32>> Paths = new List<List<Int32>>();
        /// <summary>
        /// Text accumulates across calls until Solve or Test resets it; appending to a null string
        /// works because C# concatenation treats null as empty.
        /// </summary>
        public String OutputSt;

        /// <summary>
        /// Scans linearly for the unvisited vertex with the smallest distance. Because it uses
        /// &lt;=, ties go to the highest index, and an unvisited vertex still at Int32.MaxValue can
        /// be picked. It returns 0 when every vertex is visited.
        /// </summary>
        private Int32 MinimumDistance(Int32[] distance, Boolean[] shortestPathTreeSet, Int32 verticesCount)
        {
            //initialize min value
            Int32 min = Int32.MaxValue;
            Int32 minIndex = 0;

            for (Int32 v = 0; v < verticesCount; ++v)
            {
                if (shortestPathTreeSet[v] == false && distance[v] <= min)
                {
                    min = distance[v];
                    minIndex = v;
                }
            }

            return minIndex;
        }

        private void WriteOutput(Int32[] distance, Int32 verticesCount)
        {
            OutputSt += "Vertex\tDistance from source\n";
            for (Int32 i = 0; i < verticesCount; ++i)
            {
                // Unreachable vertices print 2147483647 as their distance, followed by an empty
                // path.
                OutputSt += $"{i}\t{distance[i]}\t";

                for (Int32 j = 0; j < Paths[i].Count; j++)
                {
                    OutputSt += $"[{Paths[i][j]}]" +
                                $"{(j < Paths[i].Count - 1 ? ", " : "")}";
                }

                OutputSt += "\n";
            }
        }

        public void FindShortestPath(Int32[,] graph, Int32 source)
        {
            // The graph must be V×V. Each entry is an edge weight, 0 means no edge, and weights
            // must be non-negative for the search to be correct.
            Int32 verticesCount = graph.GetLength(0);
            OutputSt += $"Find shortest path from source v[{source}]\n\n";

            Paths = new List<List<Int32>>();
            //initialize paths
            for (Int32 i = 0; i < graph.GetLength(0); i++)
            {
                Paths.Add(new List<Int32>());
            }

            //O(V)
            //array to hold the resulting minimum distance from source
            Int32[] distance = new Int32[verticesCount];

            //array to hold boolean value for the visited vertices
            Boolean[] shortestPathTreeSet = new Boolean[verticesCount];

            //initialize all distances as INFINITE
            for (Int32 i = 0; i < verticesCount; ++i)
            {
                // Int32.MaxValue marks "not reached yet". The main loop then runs V-1 times,
                // because the last vertex left needs no relaxation once all the others are
                // settled.
                distance[i] = Int32.MaxValue;
                shortestPathTreeSet[i] = false;
            }

            //set the source vertex distance to O
            distance[source] = 0;

            //O(V)
            for (Int32 i = 0; i < verticesCount - 1; ++i)
            {
                //get the minimum distance from the vertex 'source'
                Int32 currentVertexIndex = MinimumDistance(distance, shortestPathTreeSet, verticesCount);

                //set the visited vertex to true
                shortestPathTreeSet[currentVertexIndex] = true;

                //visit all the vertices that are not visited and calculate the distance from source
                //O(V)
                for (Int32 visitVertextIndex = 0; visitVertextIndex < verticesCount; ++visitVertextIndex)
                {
                    // An edge is relaxed only if the target is unvisited, the weight is nonzero
                    // (Convert.ToBoolean), the current vertex has been reached, which also keeps
                    // MaxValue + weight from overflowing, and the new total is shorter.
                    if (shortestPathTreeSet[visitVertextIndex] == false &&
                        Convert.ToBoolean(graph[currentVertexIndex, visitVertextIndex]) &&
                        distance[currentVertexIndex] != Int32.MaxValue &&
                        distance[currentVertexIndex] + graph[currentVertexIndex, visitVertextIndex] <
                        distance[visitVertextIndex])
                    {
                        distance[visitVertextIndex] = distance[currentVertexIndex] +
                                                      graph[currentVertexIndex, visitVertextIndex];
                        // The route is copied from the current vertex's path and the target
                        // appended, so no two vertices share a list.
                        Paths[visitVertextIndex] = new List<Int32>();
                        Paths[visitVertextIndex].AddRange(Paths[currentVertexIndex]);
                        Paths[visitVertextIndex].Add(visitVertextIndex);
                    }
                }
            }

            //move all paths one index to the right
            //O(V)
            for (Int32 i = 0; i < Paths.Count; i++)
            {
                // The source is prepended to each non-empty path. In Test with source 5, Paths[7]
                // goes from [6, 7] to [5, 6, 7].
                List<Int32> tempVertexList = new List<int>();
                tempVertexList.AddRange(Paths[i]);
                Paths[i] = new List<Int32>();

                if (tempVertexList.Count > 0)
                {
                    Paths[i].Add(source);
                    Paths[i].AddRange(tempVertexList);
                }
            }

            #region Print output

            WriteOutput(distance, verticesCount);

            #endregion
        }


        public void ShowGraph(Int32[,] graph)
        {
            OutputSt += "Graph structure:\n\n";
            for (Int32 i = 0; i < graph.GetLength(0); i++)
            {
                // Only positive entries are listed as [from, to, weight], so a symmetric matrix
                // shows each undirected edge twice.
                OutputSt += $"v[{i}] = ";

                for (Int32 j = 0; j < graph.GetLength(0); j++)
                {
                    if (graph[i, j] > 0)
                    {
                        OutputSt += $"[{i}, {j}, {graph[i, j]}], ";
                    }
                }

                OutputSt += "\n";
            }

            OutputSt += "\n\n";
        }

        public void Test()
        {
            OutputSt = "";
           // A symmetric matrix, so every edge works in both directions, searched from vertex 5.
           Int32[,] graph = new Int32[,]
                        {
                            {0, 6, 0, 0, 0, 0, 0, 9, 0},
                            {6, 0, 9, 0, 0, 0, 0, 11, 0},
                            {0, 9, 0, 5, 0, 6, 0, 0, 2},
                            {0, 0, 5, 0, 9, 16, 0, 0, 0},
                            {0, 0, 0, 9, 0, 10, 0, 0, 0},
                            {0, 0, 6, 16, 10, 0, 2, 0, 0},
                            {0, 0, 0, 0, 0, 2, 0, 1, 6},
                            {9, 11, 0, 0, 0, 0, 1, 0, 5},
                            {0, 0, 2, 0, 0, 0, 6, 5, 0}
                        };
               
            ShowGraph(graph);
                        
            FindShortestPath(graph, 5);
        }

        public void Solve(Int32[,] graph, Int32 source)
        {
            OutputSt = "";
            ShowGraph(graph);

            FindShortestPath(graph, source);
        }
    }

}
