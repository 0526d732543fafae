/*
 * Tests the module's vector handling on hand-built native vectors: copy-assignment of rect and
 * position vectors, capacity growth of the sheet array, and pushing and deleting the sheets of a
 * texture set. MakeVector and AssertHolds write and read the begin/end/capacity words directly,
 * filling each element with its index plus a seed so that any misplaced copy is seen. MakePlacer
 * builds a texture set whose sheets hold known rect counts. The delete test records every block a
 * texture set owns, then checks the order in which the allocator gets them back.
 */
using System.Collections.Generic;
using RectPlacement;
using std;
using Xunit;

public unsafe class ArrayTests
{
    /// <summary>
    /// A vector with count elements of size bytes, each word holding its own element's index plus
    /// seed, and room for capacity.
    /// </summary>
    private static void* MakeVector(uint size, int count, int capacity, int seed)
    {
        // The header is 16 bytes: begin, end and end of capacity as 4-byte words. With zero
        // capacity, begin, end and capacity all stay 0.
        int* vector = (int*)Module1.@new(16);
        int block = capacity == 0 ? 0 : (int)Module1.@new((uint)(capacity * size));
        vector[0] = block;
        vector[1] = block + (int)(count * size);
        vector[2] = block + (int)(capacity * size);
        // word * 4 / size turns a word index into its element index: with size 8, words 2 and 3
        // both give element 1.
        for (int word = 0; word < count * size / 4; word++)
        {
            ((int*)block)[word] = (int)(word * 4 / size) + seed;
        }

        return vector;
    }

    private static void AssertHolds(void* vector, uint size, int count, int seed)
    {
        int* words = (int*)*(int*)vector;
        // End minus begin must be count * size bytes, so a wrong element count fails here before
        // the contents are checked.
        Assert.Equal((int)(count * size), *(int*)((byte*)vector + 4) - *(int*)vector);
        for (int word = 0; word < count * size / 4; word++)
        {
            Assert.Equal((int)(word * 4 / size) + seed, words[word]);
        }
    }

    [Theory]
    [InlineData(3, 4, 2)]
    [InlineData(2, 4, 3)]
    [InlineData(2, 2, 5)]
    [InlineData(3, 4, 0)]
    public void AssignCopiesTheRightSideInEachCase(int count, int capacity, int rightCount)
    {
        // Each case runs for both 24-byte rects and 8-byte positions, so both assignments are
        // checked against the same rules.
        foreach (uint size in new uint[] { 24u, 8u })
        {
            void* self = MakeVector(size, count, capacity, 100);
            void* right = MakeVector(size, rightCount, rightCount, 200);
            // The old storage is kept so the test can tell whether the assignment allocated new
            // storage.
            int block = *(int*)self;
            if (size == 24u)
            {
                Module1.AssignRects((_Vector_base12*)self, (_Vector_base12*)right);
            }
            else
            {
                Module1.AssignPositions((_Vector_base2*)self, (_Vector_base2*)right);
            }

            AssertHolds(self, size, rightCount, 200);
            int room = (*(int*)((byte*)self + 8) - *(int*)self) / (int)size;
            // Room ends as the larger of the right side's count and the old capacity: (2, 2, 5)
            // gives 5, and (3, 4, 2) keeps 4.
            Assert.Equal(rightCount > capacity ? rightCount : capacity, room);
            // New storage appears only when the right side does not fit in the old capacity.
            Assert.Equal(rightCount > capacity, block != *(int*)self);
            // The right side must be left as it was.
            AssertHolds(right, size, rightCount, 200);
        }
    }

    [Theory]
    [InlineData(0u, 1u, 1u)]
    [InlineData(10u, 11u, 15u)]
    [InlineData(10u, 16u, 16u)]
    public void CapacityGrowsByHalfOrToTheCountAsked(uint capacity, uint count, uint grown)
    {
        // Only begin and end of capacity are set; capacity is counted in 64-byte sheets, so 10
        // means 640 bytes.
        int* vector = stackalloc int[4];
        vector[0] = 0x1000;
        vector[2] = 0x1000 + (int)(capacity * 64u);
        // 10 grows by half to 15 when 11 is asked; when 16 is asked, 15 is too few, so the count
        // asked is used. From 0, the count asked, 1, is used.
        Assert.Equal(grown, Module1.GrowPlacementCapacity((_Container_base1*)vector, count));
    }

    /// <summary>
    /// A texture set of sheets where sheet i holds i + 1 rects of 8x8.
    /// </summary>
    internal static RectPlacer* MakePlacer(int sheets)
    {
        // The texture set is 40 bytes; its placement array starts at offset 0 and its sub-rect
        // vector at offset 16.
        RectPlacer* placer = (RectPlacer*)Module1.@new(40);
        Module1.InitPlacementVector((_Container_base1*)placer);
        Module1.InitSubRectVector((_Vector_base40*)((byte*)placer + 16));
        Module1.SetMaxSize(placer, 64, 64);
        for (int i = 0; i < sheets; i++)
        {
            CRectPlacement* sheet = SheetTests.NewSheet(64, 64);
            for (int r = 0; r <= i; r++)
            {
                // Sheet i holds i + 1 rects of 8x8, so every sheet's rect count names its index.
                Assert.True(Module1.AddAtEmptySpotAutoGrow(sheet, SheetTests.NewRect(8, 8), 64, 64));
            }

            // The pushed sheet becomes a copy with its own storage, so the local sheet is deleted
            // straight after.
            Module1.PushBackPlacement((_Container_base1*)placer, sheet);
            Module1.DeletePlacement(sheet, 1u);
        }

        return placer;
    }

    [Fact]
    public void PushBackGrowsTheArrayAndKeepsEverySheetsRects()
    {
        RectPlacer* placer = MakePlacer(6);
        _Container_base1* sheets = (_Container_base1*)placer;
        // Six pushes leave the array exactly full.
        Assert.Equal(6u, Module1.PlacementCapacity(sheets));

        // The array is full, so the seventh sheet, a copy of the second, is taken from the array
        // while it grows.
        Module1.PushBackPlacement(sheets, Module1.PlacementAt(sheets, 1u));
        Assert.Equal(7, Module1.GetTextureCount(placer));
        // Growth by half turns 6 into 9.
        Assert.Equal(9u, Module1.PlacementCapacity(sheets));
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal(i + 1, Module1.GetRectCount(placer, i));
        }

        Assert.Equal(2, Module1.GetRectCount(placer, 6));
        // Each sheet's rect vector lies at offset 24.
        _Vector_base12* copied = (_Vector_base12*)((byte*)Module1.PlacementAt(sheets, 6u) + 24);
        _Vector_base12* original = (_Vector_base12*)((byte*)Module1.PlacementAt(sheets, 1u) + 24);
        // The copy owns separate rect storage.
        Assert.NotEqual(*(int*)original, *(int*)copied);
        // The second 8x8 rect sits at x = 8, beside the first.
        Assert.Equal(8, *(int*)Module1.RectAt(copied, 1u));

        Module1.DeleteRectPlacer(placer, 1u);
    }

    [Fact]
    public void DeleteRectPlacerFreesEverySheetAndTheSubRects()
    {
        RectPlacer* placer = MakePlacer(3);
        int* subRects = (int*)((byte*)placer + 16);
        // One 80-byte block holds two 40-byte sub-rects.
        subRects[0] = (int)Module1.@new(80);
        subRects[1] = subRects[0] + 40;
        subRects[2] = subRects[0] + 80;

        // The order in which the blocks are freed, with their sizes.
        var freed = new List<(int block, uint size)> { (subRects[0], 80u) };
        for (uint i = 0; i < 3; i++)
        {
            int* sheet = (int*)Module1.PlacementAt((_Container_base1*)placer, i);
            freed.Add((sheet[6], (uint)(sheet[8] - sheet[6])));
            freed.Add((sheet[10], (uint)(sheet[12] - sheet[10])));
        }

        int* placements = (int*)placer;
        freed.Add((placements[0], (uint)(placements[2] - placements[0])));
        freed.Add(((int)placer, 40u));

        Module1.DeleteRectPlacer(placer, 1u);

        // The stand-in hands a freed block of a size out again before any other, so asking for the
        // same sizes in the reverse order gets every block back.
        for (int i = freed.Count - 1; i >= 0; i--)
        {
            // Getting back the recorded block for each recorded size shows that the block was
            // freed with exactly that size.
            Assert.Equal(freed[i].block, (int)Module1.@new(freed[i].size));
        }
    }
}
