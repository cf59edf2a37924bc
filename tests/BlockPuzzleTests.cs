using YodaStoriesNG.Engine.Bot;
using Xunit;

public class BlockPuzzleTests
{
    static readonly Func<ushort, bool> IsBlock = g => g == 2, IsSolid = g => g == 1;

    // The block at (2,1) closes the corridor; pushed right, it lets the hero step down to (3,2).
    static readonly ushort[,] Corridor = Grid(
        "########",
        "#.B..#.#",
        "###.####");

    static ushort[,] Grid(params string[] rows)
    {
        var grid = new ushort[rows[0].Length, rows.Length];
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[0].Length; x++)
                grid[x, y] = (ushort)(rows[y][x] switch { '#' => 1, 'B' => 2, _ => 0xFFFF });
        return grid;
    }

    [Fact]
    public void FirstMove_PushesTheBlockOutOfTheWay() =>
        Assert.Equal(new BlockPuzzle.Move(2, 1, 1, 0, false),
            BlockPuzzle.FirstMove(Corridor, IsBlock, IsSolid, (1, 1), [(3, 2)]));

    [Fact]
    public void FirstMove_PullsTheBlockOutOfADeadEnd()
    {
        var grid = Grid(
            "######",
            "#.B..#",
            "###..#",
            "######");
        Assert.Equal(new BlockPuzzle.Move(2, 1, 1, 0, true),
            BlockPuzzle.FirstMove(grid, IsBlock, IsSolid, (4, 2), [(1, 1)]));

        // A tile that is neither stops the pulled block, but not the hero stepping back.
        grid[3, 1] = 3;
        Assert.Null(BlockPuzzle.FirstMove(grid, IsBlock, IsSolid, (4, 2), [(1, 1)]));
        grid[3, 1] = 0xFFFF;
        grid[4, 1] = 3;
        Assert.Equal(new BlockPuzzle.Move(2, 1, 1, 0, true),
            BlockPuzzle.FirstMove(grid, IsBlock, IsSolid, (4, 2), [(1, 1)]));
    }

    [Theory]
    [InlineData(4, 1, 3, 2, 20000)] // goal already reachable
    [InlineData(1, 1, 6, 1, 20000)] // goal walled off
    [InlineData(1, 1, 8, 0, 20000)] // no goal inside the grid
    [InlineData(1, 1, 3, 2, 1)]     // maxStates too small
    public void FirstMove_ReturnsNull(int heroX, int heroY, int goalX, int goalY, int maxStates) =>
        Assert.Null(BlockPuzzle.FirstMove(Corridor, IsBlock, IsSolid, (heroX, heroY), [(goalX, goalY)], maxStates));

    [Fact]
    public void FirstMove_BlockRules()
    {
        // A tile that is both block and solid is a block, and moves.
        Assert.Equal(new BlockPuzzle.Move(2, 1, 1, 0, false),
            BlockPuzzle.FirstMove(Corridor, IsBlock, g => g is 1 or 2, (1, 1), [(3, 2)]));

        // A tile that is neither stops the block, though the hero walks over it.
        var grid = (ushort[,])Corridor.Clone();
        grid[3, 1] = 3;
        Assert.Contains((3, 1), BlockPuzzle.Reach(grid, IsBlock, IsSolid, (4, 1)));
        Assert.Null(BlockPuzzle.FirstMove(grid, IsBlock, IsSolid, (1, 1), [(3, 2)]));
    }

    [Fact]
    public void Reach_StepsDiagonallyAndStopsAtBlocksAndWalls()
    {
        var grid = Grid(
            "B#.",
            "#.B",
            ".#.");
        Assert.Equal(new HashSet<(int, int)> { (0, 0), (1, 1), (2, 0), (0, 2), (2, 2) },
            BlockPuzzle.Reach(grid, IsBlock, IsSolid, (0, 0)));
    }

    [Fact]
    public void SelfTest_SolvesTheBoulderRow() => BlockPuzzle.SelfTest();
}
