namespace YodaStoriesNG.Engine.Bot;

/// <summary>Sokoban move planner for block/boulder puzzles.
/// Pure logic: works on a grid, returns the next move.
/// Hero pushes (1 step) or pulls (move away; block follows) - these puzzles allow both.</summary>
public static class BlockPuzzle
{
    /// <summary>A single push/pull move: where the hero moves and how the block shifts.</summary>
    public readonly record struct Move(int X, int Y, int Dx, int Dy, bool Pull);

    static readonly (int dx, int dy)[] Straight = [(0, -1), (0, 1), (-1, 0), (1, 0)];
    static readonly (int dx, int dy)[] Around = [(0, -1), (0, 1), (-1, 0), (1, 0), (-1, -1), (1, -1), (-1, 1), (1, 1)];

    /// <summary>First move of a solution that moves blocks until the hero can reach any goal.
    /// `grid[x,y]` is the tile id, 65535 = empty. Blocks slide 1 tile per move.
    /// `isBlock` decides which tiles count as blocks.
    /// `isSolid` marks walls. Returns null when unsolvable within `maxStates`.</summary>
    public static Move? FirstMove(ushort[,] grid, Func<ushort, bool> isBlock, Func<ushort, bool> isSolid,
        (int x, int y) hero, HashSet<(int, int)> goals, int maxStates = 20000)
    {
        int w = grid.GetLength(0), h = grid.GetLength(1);
        goals = goals.Where(g => InBounds(g.Item1, g.Item2)).ToHashSet();
        if (goals.Count == 0) return null;

        // Collect blocks and walls
        var blocks = new List<(int, int)>();
        var walls = new bool[w, h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                var id = grid[x, y];
                if (id == 0xFFFF) continue;
                // A tile matching both predicates counts as a block, not a wall.
                if (isBlock(id)) blocks.Add((x, y));
                else if (isSolid(id)) walls[x, y] = true;
            }

        var seen = new HashSet<string>();
        var queue = new Queue<(HashSet<(int, int)> blocks, (int x, int y) hero, Move? first)>();
        queue.Enqueue((blocks.ToHashSet(), hero, null));
        bool InBounds(int x, int y) => x >= 0 && y >= 0 && x < w && y < h;
        // A block may slide only onto a cell that was empty in the grid, or that held a block
        // originally and is now vacant. Other non-solid tiles stop blocks even though the hero
        // walks over them.
        bool Passable(int x, int y, HashSet<(int, int)> bs) =>
            InBounds(x, y) && !bs.Contains((x, y)) && (grid[x, y] == 0xFFFF || isBlock(grid[x, y]));

        HashSet<(int, int)> HeroReach(HashSet<(int, int)> bs, (int, int) from)
        {
            var reach = new HashSet<(int, int)> { from };
            var q = new Queue<(int, int)>(reach);
            while (q.Count > 0)
            {
                var (x, y) = q.Dequeue();
                // Diagonal steps are taken without checking the two orthogonal neighbours, while
                // blocks only ever slide straight.
                foreach (var (dx, dy) in Around)
                {
                    var nx = x + dx; var ny = y + dy;
                    if (!InBounds(nx, ny) || walls[nx, ny] || bs.Contains((nx, ny))) continue;
                    if (reach.Add((nx, ny))) q.Enqueue((nx, ny));
                }
            }
            return reach;
        }

        // maxStates caps the number of distinct keys, not the queue length.
        while (queue.Count > 0 && seen.Count < maxStates)
        {
            var (bs, at, first) = queue.Dequeue();
            // success when the hero can reach any goal
            var reach = HeroReach(bs, at);
            // This is checked before the seen test. If the start state already reaches a goal,
            // first is still null, so null means both "already reachable" and "no solution".
            if (goals.Any(reach.Contains)) return first;

            // Hero positions inside one connected region share a key, because the smallest
            // reachable cell names the region. This stops plain walking from multiplying states.
            if (!seen.Add(Key(bs, reach))) continue;

            // Enumerate all possible slides: player stands behind a block and pushes,
            // or stands in front of it (pull) so the block follows one tile.
            foreach (var (bx, by) in bs)
                foreach (var (dx, dy) in Straight)
                {
                    // Push: hero at (bx-dx, by-dy); target lane must be passable
                    if (reach.Contains((bx - dx, by - dy)) && Passable(bx + dx, by + dy, bs))
                        EnqueueSlide(bs, (bx, by), (bx + dx, by + dy), (bx, by), new Move(bx, by, dx, dy, false));
                    // Pull: the hero stands on the cell ahead and steps one further. E.g. with a
                    // block at (3,1) and dx=1, the hero must reach (4,1) and (5,1), and (4,1) must
                    // be passable; the block lands on (4,1) and the hero on (5,1).
                    if (reach.Contains((bx + dx, by + dy)) && Passable(bx + dx, by + dy, bs) && reach.Contains((bx + 2 * dx, by + 2 * dy)))
                        EnqueueSlide(bs, (bx, by), (bx + dx, by + dy), (bx + 2 * dx, by + 2 * dy), new Move(bx, by, dx, dy, true));
                }

            void EnqueueSlide(HashSet<(int, int)> from, (int, int) block, (int, int) to, (int, int) heroAfter, Move m)
            {
                // The parent set is still being enumerated, so each queued state gets its own
                // copy.
                var next = new HashSet<(int, int)>(from);
                next.Remove(block);
                next.Add(to);
                // first ?? m keeps the move taken from the start state, so every descendant
                // reports the root move of its path. Breadth-first order makes that move begin a
                // solution with the fewest slides.
                queue.Enqueue((next, heroAfter, first ?? m));
            }
        }
        return null;
    }

    /// <summary>Cells the hero can reach from `hero`, moving in eight directions over empty tiles
    /// or tiles that are neither blocks nor solid.</summary>
    public static HashSet<(int, int)> Reach(ushort[,] grid, Func<ushort, bool> isBlock, Func<ushort, bool> isSolid,
        (int x, int y) hero)
    {
        int w = grid.GetLength(0), h = grid.GetLength(1);
        // The start cell is always included, even when its own tile blocks.
        var reach = new HashSet<(int, int)> { hero };
        var q = new Queue<(int, int)>(reach);
        while (q.Count > 0)
        {
            var (x, y) = q.Dequeue();
            foreach (var (dx, dy) in Around)
            {
                var nx = x + dx; var ny = y + dy;
                if (nx < 0 || ny < 0 || nx >= w || ny >= h) continue;
                var id = grid[nx, ny];
                if (id != 0xFFFF && (isBlock(id) || isSolid(id))) continue;
                if (reach.Add((nx, ny))) q.Enqueue((nx, ny));
            }
        }
        return reach;
    }

    /// <summary>Canonical state key: sorted block positions + min reachable hero cell.</summary>
    internal static string Key(HashSet<(int, int)> bs, HashSet<(int, int)> reach)
    {
        var ordered = bs.OrderBy(b => b).Select(b => $"{b.Item1},{b.Item2}");
        return string.Join(";", ordered) + "|" + reach.Min().ToString();
    }

    public static void SelfTest()
    {
        // Row of boulders: the hero must clear the goal cell under the leftmost boulder
        string[] rows =
        [
            "###..####",
            "#BBB....#",
            "###..####",
            "#.......#",
            "###..####"
        ];
        int w = rows[0].Length, h = rows.Length;
        var grid = new ushort[w, h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                grid[x, y] = (ushort)(rows[y][x] switch { '#' => 1, 'B' => 2, _ => 0xFFFF });

        var goals = new HashSet<(int, int)> { (1, 1) };
        var hero = (1, 3);
        int moves = 0;
        for (; moves < 30; moves++)
        {
            var mv = FirstMove(grid, g => g == 2, g => g == 1, hero, goals);
            // FirstMove also returns null once the goal is reachable, which ends the loop after a
            // solution.
            if (mv is not { } m) break;
            var to = (m.X + m.Dx, m.Y + m.Dy);
            grid[to.Item1, to.Item2] = 2;
            grid[m.X, m.Y] = 0xFFFF;
            hero = m.Pull ? (m.X + 2 * m.Dx, m.Y + 2 * m.Dy) : (m.X, m.Y);
        }
        if (moves == 0 || moves >= 30 || grid[1, 1] != 0xFFFF)
            throw new Exception($"BlockPuzzle: boulder row not solved ({moves} moves)");
    }
}
