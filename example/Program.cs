/*
 * Runs BlockPuzzle's self-test, then reads a text grid from the first argument and applies each
 * move FirstMove suggests to its own grid and hero until it returns null, then reports whether a
 * goal is reachable.
 */
using YodaStoriesNG.Engine.Bot;

BlockPuzzle.SelfTest();
Console.WriteLine("self-test passed");

// '#' solid (id 1), 'B' block (id 2), 'H' hero, 'G' goal, anything else empty.
var rows = File.ReadAllLines(args[0]);
int w = rows[0].Length, h = rows.Length;
var grid = new ushort[w, h];
var hero = (0, 0);
var goals = new HashSet<(int, int)>();
for (int y = 0; y < h; y++)
    for (int x = 0; x < w; x++)
    {
        // Hero, goal and any other character become 0xFFFF, which neither predicate matches.
        grid[x, y] = (ushort)(rows[y][x] switch { '#' => 1, 'B' => 2, _ => 0xFFFF });
        if (rows[y][x] == 'H') hero = (x, y);
        if (rows[y][x] == 'G') goals.Add((x, y));
    }

Func<ushort, bool> isBlock = g => g == 2, isSolid = g => g == 1;
Console.WriteLine($"hero reaches {BlockPuzzle.Reach(grid, isBlock, isSolid, hero).Count} cells");

int moves = 0;
while (BlockPuzzle.FirstMove(grid, isBlock, isSolid, hero, goals) is { } m)
{
    Console.WriteLine($"{(m.Pull ? "pull" : "push")} block at ({m.X},{m.Y}) by ({m.Dx},{m.Dy})");
    grid[m.X + m.Dx, m.Y + m.Dy] = 2;
    grid[m.X, m.Y] = 0xFFFF;
    // A pull leaves the hero two tiles past the block's old tile, so (2,1) by (1,0) gives (4,1).
    hero = m.Pull ? (m.X + 2 * m.Dx, m.Y + 2 * m.Dy) : (m.X, m.Y);
    moves++;
}
var reachable = goals.Overlaps(BlockPuzzle.Reach(grid, isBlock, isSolid, hero));
Console.WriteLine($"{(reachable ? "goal reachable" : "no solution")} after {moves} moves");
