/// <summary>
/// Numbers the kingdom grid as a square spiral around the origin. Index 1 is kingdom (0,0); each
/// loop n (n >= 1) is the ring of edge 2n+1 around it, starting just right of the ring's top-right
/// corner's lower neighbour and running clockwise (down, left, up, right) with Y pointing up:
/// 2 (1,0), 3 (1,-1), 4 (0,-1), 5 (-1,-1), 6 (-1,0), 7 (-1,1), 8 (0,1), 9 (1,1), 10 (2,1), ...
/// The last index of loop n is (2n+1)^2, at the ring's top-right corner.
/// </summary>
public static class HelixArrayCalaculater
{
    /// <summary>
    /// Edge length of loop n: 1, 3, 5, ...
    /// </summary>
    public static int GetEdgeCount(int loopIndex)
    {
        return 2 * loopIndex + 1;
    }

    /// <summary>
    /// Loop holding the index; indices up to 1 are in loop 0.
    /// </summary>
    public static int GetLoopIndex(int index)
    {
        int loop = 0;
        while ((long)GetEdgeCount(loop) * GetEdgeCount(loop) < index)
        {
            loop++;
        }
        return loop;
    }

    public static WorldCoordinate GetCoordinate(int index)
    {
        if (index <= 1)
        {
            return new WorldCoordinate(0, 0);
        }
        int n = GetLoopIndex(index);
        int edge = GetEdgeCount(n);
        int last = edge * edge;
        if (index >= last - 2 * n)
        {
            // top side, running right to the corner
            return new WorldCoordinate(n - (last - index), n);
        }
        if (index >= last - 4 * n)
        {
            // left side, running up
            return new WorldCoordinate(-n, -n + (index - (last - 4 * n)));
        }
        if (index >= last - 6 * n)
        {
            // bottom side, running left
            return new WorldCoordinate(n - (index - (last - 6 * n)), -n);
        }
        // right side, running down
        return new WorldCoordinate(n, -n + (last - 6 * n - index));
    }

    public static int GetIndex(int x, int y)
    {
        int n = System.Math.Max(System.Math.Abs(x), System.Math.Abs(y));
        if (n == 0)
        {
            return 1;
        }
        int edge = GetEdgeCount(n);
        int last = edge * edge;
        if (y == n)
        {
            return last - (n - x);
        }
        if (x == -n)
        {
            return last - 4 * n + (y + n);
        }
        if (y == -n)
        {
            return last - 6 * n + (n - x);
        }
        return last - 6 * n - (y + n);
    }
}
