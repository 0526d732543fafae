using System.Runtime.InteropServices;

namespace RectPlacement
{
    using std;

    internal partial class Module1
    {
        /// <summary>
        /// Makes the raw 64-byte block at self an empty sheet of size w x h: no placed rects and one
        /// free anchor at (0,0).
        /// </summary>
        internal static unsafe CRectPlacement* InitPlacement(CRectPlacement* self, int w, int h)
        {
            InitRect((CRectPlacement.TRect*)self, 0, 0, w, h, 0L);
            InitRectVector((_Vector_base12*)((byte*)self + 24));
            InitPosVector((_Vector_base2*)((byte*)self + 40));
            PushPosition((_Vector_base2*)((byte*)self + 40), 0, 0);
            return self;
        }

        /// <summary>
        /// Tries the free anchors in order. pRect fits at one when the sheet's size rect at offset 0
        /// contains it there and it meets no placed rect. The first fit writes the position into
        /// pRect, records the rect, uses up that anchor and adds the rect's far corners as anchors.
        /// Example: a 10x20 rect placed at (0,0) leaves anchors at (10,0) and (0,20). Without a fit
        /// the result is false and nothing changes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool AddAtEmptySpot(CRectPlacement* self, CRectPlacement.TRect* pRect)
        {
            _Vector_base12* rects = (_Vector_base12*)((byte*)self + 24);
            _Vector_base2* positions = (_Vector_base2*)((byte*)self + 40);
            uint count = PositionCount(positions);
            for (uint index = 0u; index < count; index++)
            {
                CRectPlacement.TPos* pos = (CRectPlacement.TPos*)((int)(index * 8u) + *(int*)positions);
                CRectPlacement.TRect placed;
                InitRect(&placed, *(int*)pos, *(int*)((byte*)pos + 4), *(int*)((byte*)pRect + 8), *(int*)((byte*)pRect + 12), *(long*)((byte*)pRect + 16));
                if (RectContains((CRectPlacement.TRect*)self, &placed) && !IntersectsPlaced(rects, &placed))
                {
                    int x = *(int*)&placed;
                    int y = *(int*)((byte*)&placed + 4);
                    *(int*)pRect = x;
                    *(int*)((byte*)pRect + 4) = y;
                    PushRect(rects, &placed);
                    ErasePosition(positions, index);
                    PushPosition(positions, x + *(int*)((byte*)&placed + 8), y);
                    PushPosition(positions, x, y + *(int*)((byte*)&placed + 12));
                    return true;
                }
            }

            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe bool IntersectsPlaced(_Vector_base12* rects, CRectPlacement.TRect* r)
        {
            uint count = RectCount(rects);
            for (uint index = 0u; index < count; index++)
            {
                if (RectIntersects(RectAt(rects, index), r))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empties the rect vector: end goes back to begin and the storage is kept.
        /// </summary>
        internal static unsafe void ClearRects(_Vector_base12* self)
        {
            *(int*)((byte*)self + 4) = *(int*)self;
        }

        /// <summary>
        /// Empties the position vector: end goes back to begin and the storage is kept.
        /// </summary>
        internal static unsafe void ClearPositions(_Vector_base2* self)
        {
            *(int*)((byte*)self + 4) = *(int*)self;
        }

        /// <summary>
        /// Destroys a sheet: its rect and position storage is freed and both vectors read as empty.
        /// The 64-byte block itself stays with the caller.
        /// </summary>
        internal static unsafe void DestroyPlacement(CRectPlacement* self)
        {
            TidyRects((_Vector_base12*)((byte*)self + 24));
            TidyPositions((_Vector_base2*)((byte*)self + 40));
        }

        private static unsafe void PushRect(_Vector_base12* self, CRectPlacement.TRect* rect)
        {
            if (*(int*)((byte*)self + 4) == *(int*)((byte*)self + 8))
            {
                ReserveRects(self, RectCount(self) + 1u);
            }

            *(int*)((byte*)self + 4) = (int)CopyRects(self, rect, (CRectPlacement.TRect*)((byte*)rect + 24), (CRectPlacement.TRect*)*(int*)((byte*)self + 4));
        }

        private static unsafe void PushPosition(_Vector_base2* self, int x, int y)
        {
            if (*(int*)((byte*)self + 4) == *(int*)((byte*)self + 8))
            {
                ReservePositions(self, PositionCount(self) + 1u);
            }

            InitPos((CRectPlacement.TPos*)*(int*)((byte*)self + 4), x, y);
            *(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 8;
        }

        /// <summary>
        /// The positions after index move down one place over it.
        /// </summary>
        private static unsafe void ErasePosition(_Vector_base2* self, uint index)
        {
            CRectPlacement.TPos* at = (CRectPlacement.TPos*)((int)(index * 8u) + *(int*)self);
            *(int*)((byte*)self + 4) = (int)AssignPosRange((CRectPlacement.TPos*)((byte*)at + 8), (CRectPlacement.TPos*)*(int*)((byte*)self + 4), at);
        }

        /// <summary>
        /// Moves the rects to a fresh block with room for at least count, sized by
        /// GrowRectCapacity, and frees the old block.
        /// </summary>
        private static unsafe void ReserveRects(_Vector_base12* self, uint count)
        {
            CRectPlacement.TRect* first = (CRectPlacement.TRect*)*(int*)self;
            CRectPlacement.TRect* last = (CRectPlacement.TRect*)*(int*)((byte*)self + 4);
            AllocateRectStorage(self, GrowRectCapacity(self, count));
            *(int*)((byte*)self + 4) = (int)MoveRects(self, first, last, (CRectPlacement.TRect*)*(int*)self);
            DeallocateRects((allocator6*)((byte*)self + 12), first, 0u);
        }

        private static unsafe void ReservePositions(_Vector_base2* self, uint count)
        {
            CRectPlacement.TPos* first = (CRectPlacement.TPos*)*(int*)self;
            CRectPlacement.TPos* last = (CRectPlacement.TPos*)*(int*)((byte*)self + 4);
            AllocatePosStorage(self, GrowPosCapacity(self, count));
            *(int*)((byte*)self + 4) = (int)MovePositions(self, first, last, (CRectPlacement.TPos*)*(int*)self);
            DeallocatePositions((_Allocator_base2*)((byte*)self + 12), first, 0u);
        }
    }
}
