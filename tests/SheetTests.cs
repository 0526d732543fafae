/*
 * Places rects on single sheets through AddAtEmptySpotAutoGrow and checks the positions, sheet
 * growth, refusals and reset, reading the native records by byte offset. It also checks the edge
 * cases of the rect predicates and of InitRect. The assembly attribute runs the test classes one
 * at a time because they share the module's static fields and its allocator.
 */
using RectPlacement;
using std;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class SheetTests
{
    internal static CRectPlacement* NewSheet(int w, int h)
    {
        // Allocates a 64-byte sheet and initializes its size rect to w by h.
        return Module1.InitPlacement((CRectPlacement*)Module1.@new(64), w, h);
    }

    internal static CRectPlacement.TRect* NewRect(int w, int h)
    {
        // A 24-byte rect at the origin with user data 0.
        return Module1.InitRect((CRectPlacement.TRect*)Module1.@new(24), 0, 0, w, h, 0L);
    }

    private static int Width(void* rect) => *(int*)((byte*)rect + 8);

    private static int Height(void* rect) => *(int*)((byte*)rect + 12);

    /// <summary>
    /// The placed rects vector is at offset 24.
    /// </summary>
    private static _Vector_base12* Rects(CRectPlacement* sheet) => (_Vector_base12*)((byte*)sheet + 24);

    [Fact]
    public void RectsOfSeveralSizesLandInsideTheSheetWithoutOverlap()
    {
        CRectPlacement* sheet = NewSheet(64, 64);
        int[] sizes = { 40, 30, 24, 24, 16, 50, 10, 20, 8, 33, 12, 12 };
        for (int i = 0; i < sizes.Length; i++)
        {
            // Each height is taken from three entries later, so the shapes vary: the first rect is
            // 40x24. The 1024 limits let the sheet grow as needed.
            Assert.True(Module1.AddAtEmptySpotAutoGrow(sheet, NewRect(sizes[i], sizes[(i + 3) % sizes.Length]), 1024, 1024));
        }

        _Vector_base12* rects = Rects(sheet);
        Assert.Equal((uint)sizes.Length, Module1.RectCount(rects));
        for (uint i = 0; i < Module1.RectCount(rects); i++)
        {
            // The sheet can be passed as a rect because its size rect sits at offset 0.
            Assert.True(Module1.RectContains((CRectPlacement.TRect*)sheet, Module1.RectAt(rects, i)));
            for (uint j = i + 1; j < Module1.RectCount(rects); j++)
            {
                // Every pair is checked once, since j starts after i.
                Assert.False(Module1.RectIntersects(Module1.RectAt(rects, i), Module1.RectAt(rects, j)));
            }
        }

        Module1.DeletePlacement(sheet, 1u);
    }

    [Fact]
    public void RectsThatFitGoToTheFarCornersOfThoseBeforeAndKeepTheSheetSize()
    {
        CRectPlacement* sheet = NewSheet(64, 64);
        // The expected (x, y) pairs are (0,0), (32,0), (0,32) and (32,32): four 32x32 rects fill
        // 64x64 exactly.
        int[] expected = { 0, 0, 32, 0, 0, 32, 32, 32 };
        for (int i = 0; i < 4; i++)
        {
            CRectPlacement.TRect* rect = NewRect(32, 32);
            Assert.True(Module1.AddAtEmptySpotAutoGrow(sheet, rect, 1024, 1024));
            Assert.Equal(expected[2 * i], *(int*)rect);
            Assert.Equal(expected[2 * i + 1], *(int*)((byte*)rect + 4));
        }

        // The rects fit, so the sheet did not grow.
        Assert.Equal(64, Width(sheet));
        Assert.Equal(64, Height(sheet));
    }

    [Theory]
    [InlineData(300, 100, 512, 256)]
    [InlineData(100, 300, 256, 512)]
    [InlineData(300, 300, 512, 512)]
    public void AGrowingSheetDoublesTheShorterSideFirst(int w, int h, int grownW, int grownH)
    {
        // In the cases shown, only a side too short for the rect doubles from 256 to 512: 300x100
        // gives 512x256, and 300x300 doubles both sides.
        CRectPlacement* sheet = NewSheet(256, 256);
        CRectPlacement.TRect* rect = NewRect(w, h);
        Assert.True(Module1.AddAtEmptySpotAutoGrow(sheet, rect, 1024, 1024));
        Assert.Equal(grownW, Width(sheet));
        Assert.Equal(grownH, Height(sheet));
        // A single rect on a grown sheet is placed at x = 0.
        Assert.Equal(0, *(int*)rect);
        Assert.Equal(1u, Module1.RectCount(Rects(sheet)));
    }

    [Fact]
    public void ARectLargerThanTheMaximumIsRefusedAndTheSizeKept()
    {
        CRectPlacement* sheet = NewSheet(256, 256);
        Assert.True(Module1.AddAtEmptySpotAutoGrow(sheet, NewRect(100, 100), 512, 512));
        // The anchor count is recorded so the test can show that the refusal adds no anchors.
        uint anchors = Module1.PositionCount((_Vector_base2*)((byte*)sheet + 40));

        // A width of 600 exceeds the 512 limit, so the call fails, and the size, rects and anchors
        // stay unchanged.
        Assert.False(Module1.AddAtEmptySpotAutoGrow(sheet, NewRect(600, 10), 512, 512));
        Assert.Equal(256, Width(sheet));
        Assert.Equal(256, Height(sheet));
        Assert.Equal(1u, Module1.RectCount(Rects(sheet)));
        Assert.Equal(anchors, Module1.PositionCount((_Vector_base2*)((byte*)sheet + 40)));
    }

    [Fact]
    public void AZeroWidthRectIsAcceptedWithNoChange()
    {
        CRectPlacement* sheet = NewSheet(16, 16);
        // A zero-width rect returns true but is not stored, and its height of 500 causes no growth
        // even though it exceeds the limit of 16.
        Assert.True(Module1.AddAtEmptySpotAutoGrow(sheet, NewRect(0, 500), 16, 16));
        Assert.Equal(0u, Module1.RectCount(Rects(sheet)));
        Assert.Equal(16, Height(sheet));
    }

    [Fact]
    public void ResetPlacementEmptiesTheSheetAndZeroesOnlyTheWidth()
    {
        CRectPlacement* sheet = NewSheet(64, 32);
        Module1.AddAtEmptySpotAutoGrow(sheet, NewRect(10, 10), 64, 64);
        int storage = *(int*)Rects(sheet);

        Module1.ResetPlacement(sheet);
        Assert.Equal(0u, Module1.RectCount(Rects(sheet)));
        Assert.Equal(0u, Module1.PositionCount((_Vector_base2*)((byte*)sheet + 40)));
        // Reset empties the vectors but keeps their storage.
        Assert.Equal(storage, *(int*)Rects(sheet));
        Assert.Equal(0, Width(sheet));
        Assert.Equal(32, Height(sheet));
    }

    [Fact]
    public void RectRulesHoldAtTheirEdges()
    {
        CRectPlacement.TRect* outer = Module1.InitRect(NewRect(0, 0), 0, 0, 64, 64, 7L);
        Assert.True(Module1.RectContains(outer, Module1.InitRect(NewRect(0, 0), 32, 32, 32, 32, 0L)));
        // 33 + 32 = 65 passes the right edge at 64.
        Assert.False(Module1.RectContains(outer, Module1.InitRect(NewRect(0, 0), 33, 32, 32, 32, 0L)));
        // A zero-size rect on the far corner still counts as contained.
        Assert.True(Module1.RectContains(outer, Module1.InitRect(NewRect(0, 0), 64, 64, 0, 0, 0L)));

        CRectPlacement.TRect* left = Module1.InitRect(NewRect(0, 0), 0, 0, 10, 10, 0L);
        // Rects that only touch along an edge do not intersect.
        Assert.False(Module1.RectIntersects(left, Module1.InitRect(NewRect(0, 0), 10, 0, 10, 10, 0L)));
        // A 1x1 overlap at (9,9) counts as an intersection.
        Assert.True(Module1.RectIntersects(left, Module1.InitRect(NewRect(0, 0), 9, 9, 10, 10, 0L)));
        // A zero-width rect does not intersect, even inside the outer rect.
        Assert.False(Module1.RectIntersects(outer, Module1.InitRect(NewRect(0, 0), 5, 5, 0, 5, 0L)));

        // 10x2 is greater than 8x8, but not the reverse; 5x5 against 5x3 is not greater.
        Assert.True(Module1.IsRectGreater(NewRect(10, 2), NewRect(8, 8)));
        Assert.False(Module1.IsRectGreater(NewRect(8, 8), NewRect(10, 2)));
        Assert.False(Module1.IsRectGreater(NewRect(5, 5), NewRect(5, 3)));

        // A negative width and a zero height come out as 0, x keeps its negative value, and all 64
        // bits of the user data are kept at offset 16.
        CRectPlacement.TRect* clamped = Module1.InitRect(NewRect(0, 0), -3, 4, -5, 0, long.MaxValue);
        Assert.Equal(-3, *(int*)clamped);
        Assert.Equal(0, Width(clamped));
        Assert.Equal(0, Height(clamped));
        Assert.Equal(long.MaxValue, *(long*)((byte*)clamped + 16));
    }
}
