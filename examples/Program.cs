/*
 * Reads the sizes given on the command line into a native array of 40-byte sub-rects and sorts
 * them largest first. It then gives each rect to the first texture whose AddAtEmptySpotAutoGrow
 * accepts it, or else to a new sheet pushed onto the placer's vector. It prints each rect's place
 * and a summary of each texture, and registers FreeTextures on the app-domain exit list so the
 * placer is destroyed at exit.
 */
using System;
using RectPlacement;
using std;

// Places rects on as few textures as it can: Example.exe maxW maxH WxH [WxH ...]
internal static unsafe class Program
{
    private static RectPlacer* placer;

    private static int Main(string[] args)
    {
        // Without maxW, maxH and at least one size there is nothing to place, so the exit code is
        // 2.
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: Example.exe maxW maxH WxH [WxH ...]");
            return 2;
        }

        int maxW = int.Parse(args[0]);
        int maxH = int.Parse(args[1]);
        int count = args.Length - 2;
        RectPlacer.TSubRect* rects = (RectPlacer.TSubRect*)Module1.@new((uint)(count * 40));
        for (int i = 0; i < count; i++)
        {
            string[] size = args[i + 2].Split('x');
            // The argument position i is stored in the sub-rect, so that after sorting the rect
            // can still find its own argument text.
            Module1.InitSubRect(At(rects, i), int.Parse(size[0]), int.Parse(size[1]), i, 0L);
        }

        // Largest first, by the longer side.
        for (int i = 1; i < count; i++)
        {
            // This is an insertion sort: each rect moves down while IsRectGreater ranks it above
            // its neighbour.
            for (int j = i; j > 0 && Module1.IsRectGreater((CRectPlacement.TRect*)At(rects, j), (CRectPlacement.TRect*)At(rects, j - 1)); j--)
            {
                Swap(At(rects, j), At(rects, j - 1));
            }
        }

        placer = (RectPlacer*)Module1.@new(40);
        // The placement vector sits at the start of the placer and the sub-rect vector at byte 16.
        _Container_base1* textures = Module1.InitPlacementVector((_Container_base1*)placer);
        Module1.InitSubRectVector((_Vector_base40*)((byte*)placer + 16));
        Module1.SetMaxSize(placer, maxW, maxH);
        for (int i = 0; i < count; i++)
        {
            RectPlacer.TSubRect* rect = At(rects, i);
            int texture = -1;
            // The loop ends at the first texture that accepts the rect, because of the texture < 0
            // test.
            for (int t = 0; t < Module1.GetTextureCount(placer) && texture < 0; t++)
            {
                if (Module1.AddAtEmptySpotAutoGrow(Module1.PlacementAt(textures, (uint)t), (CRectPlacement.TRect*)rect, maxW, maxH))
                {
                    texture = t;
                }
            }

            if (texture < 0)
            {
                // No texture takes it: a new sheet that starts at 1x1 and grows as needed.
                CRectPlacement* sheet = Module1.InitPlacement((CRectPlacement*)Module1.@new(64), 1, 1);
                if (Module1.AddAtEmptySpotAutoGrow(sheet, (CRectPlacement.TRect*)rect, maxW, maxH))
                {
                    Module1.PushBackPlacement(textures, sheet);
                    // The new sheet was pushed last, so its index is the count minus one.
                    texture = Module1.GetTextureCount(placer) - 1;
                }

                // The local sheet is deleted whether or not it was pushed.
                Module1.DeletePlacement(sheet, 1u);
            }

            *(int*)((byte*)rect + 28) = texture;
            string name = args[*(int*)((byte*)rect + 24) + 2];
            if (texture < 0)
            {
                Console.WriteLine("rect {0} does not fit in {1}x{2}", name, maxW, maxH);
            }
            else
            {
                Console.WriteLine("rect {0} on texture {1} at ({2},{3})", name, texture, *(int*)rect, *(int*)((byte*)rect + 4));
            }
        }

        for (int t = 0; t < Module1.GetTextureCount(placer); t++)
        {
            CRectPlacement* sheet = Module1.PlacementAt(textures, (uint)t);
            // Offsets 8 and 12 are the width and height of the sheet's size rect.
            Console.WriteLine("texture {0}: {1}x{2}, {3} rects", t, *(int*)((byte*)sheet + 8), *(int*)((byte*)sheet + 12), Module1.GetRectCount(placer, t));
        }

        Module1.delete(rects);

        // The textures are freed by the app-domain exit list when the process ends.
        fixed (uint* size = &Module1.__exit_list_size_app_domain)
        fixed (void*** end = &Module1.__onexitend_app_domain)
        fixed (void*** begin = &Module1.__onexitbegin_app_domain)
        {
            // FreeTextures reads the static placer field when it runs at exit.
            Module1._atexit_helper(&FreeTextures, size, end, begin);
        }

        return 0;
    }

    private static void FreeTextures()
    {
        Console.WriteLine("at exit: freeing {0} textures", Module1.GetTextureCount(placer));
        Module1.DeleteRectPlacer(placer, 1u);
    }

    private static RectPlacer.TSubRect* At(RectPlacer.TSubRect* rects, int index)
    {
        // For example, index 3 is 120 bytes from the start.
        return (RectPlacer.TSubRect*)((byte*)rects + index * 40);
    }

    private static void Swap(RectPlacer.TSubRect* a, RectPlacer.TSubRect* b)
    {
        // The swap exchanges all 40 bytes as ten 4-byte words.
        for (int offset = 0; offset < 40; offset += 4)
        {
            int word = *(int*)((byte*)a + offset);
            *(int*)((byte*)a + offset) = *(int*)((byte*)b + offset);
            *(int*)((byte*)b + offset) = word;
        }
    }
}
