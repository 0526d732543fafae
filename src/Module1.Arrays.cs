using System.Runtime.InteropServices;

namespace RectPlacement
{
    using std;

    internal partial class Module1
    {
        internal static unsafe CRectPlacement.TPos* NewPositions(uint count, CRectPlacement.TPos* tag)
        {
            return (CRectPlacement.TPos*)@new(count * 8u);
        }

        internal static unsafe CRectPlacement.TRect* NewRects(uint count, CRectPlacement.TRect* tag)
        {
            return (CRectPlacement.TRect*)@new(count * 24u);
        }

        internal static unsafe CRectPlacement* NewPlacements(uint count, CRectPlacement* tag)
        {
            return (CRectPlacement*)@new(count * 64u);
        }

        internal static unsafe RectPlacer.TSubRect* NewSubRects(uint count, RectPlacer.TSubRect* tag)
        {
            return (RectPlacer.TSubRect*)@new(count * 40u);
        }

        /// <summary>
        /// Gives the released rect vector a fresh block of n rects, empty: begin and end at the
        /// block, end of capacity n * 24 bytes on. With n 0 the vector is left all zero and the
        /// result is false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool AllocateRectStorage(_Vector_base12* self, uint n)
        {
            int block = n == 0u ? 0 : (int)AllocateRects((allocator6*)((byte*)self + 12), n);
            *(int*)self = block;
            *(int*)((byte*)self + 4) = block;
            *(int*)((byte*)self + 8) = block + (int)(n * 24u);
            return n != 0u;
        }

        /// <summary>
        /// Same as AllocateRectStorage, for 8-byte positions.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool AllocatePosStorage(_Vector_base2* self, uint n)
        {
            int block = n == 0u ? 0 : (int)AllocatePositions((_Allocator_base2*)((byte*)self + 12), n);
            *(int*)self = block;
            *(int*)((byte*)self + 4) = block;
            *(int*)((byte*)self + 8) = block + (int)(n * 8u);
            return n != 0u;
        }

        /// <summary>
        /// Makes room for n more placements. When the capacity is short, the placements are
        /// copied to a block sized by GrowPlacementCapacity and the old ones destroyed with their
        /// block, so pointers into the array are stale afterwards.
        /// </summary>
        internal static unsafe void MakeRoomForPlacements(_Container_base1* self, uint n)
        {
            uint count = PlacementCount(self);
            if (PlacementCapacity(self) - count < n)
            {
                uint capacity = GrowPlacementCapacity(self, count + n);
                CRectPlacement* block = AllocatePlacements((allocator12*)((byte*)self + 12), capacity);
                CRectPlacement* end = CopyPlacements(self, (CRectPlacement*)*(int*)self, (CRectPlacement*)*(int*)((byte*)self + 4), block);
                TidyPlacements(self);
                *(int*)self = (int)block;
                *(int*)((byte*)self + 4) = (int)end;
                *(int*)((byte*)self + 8) = (int)block + (int)(capacity * 64u);
            }
        }

        /// <summary>
        /// Constructs at dest a copy of the sheet at src that owns its own rect and position
        /// storage.
        /// </summary>
        internal static unsafe void CopyConstructPlacement(allocator12* _Alval, CRectPlacement* dest, CRectPlacement* src)
        {
            InitRectVector((_Vector_base12*)((byte*)dest + 24));
            InitPosVector((_Vector_base2*)((byte*)dest + 40));
            AssignPlacement(dest, src);
        }

        /// <summary>
        /// Copies the size rect of _Right and assigns its rect and position vectors onto self's.
        /// </summary>
        private static unsafe CRectPlacement* AssignPlacement(CRectPlacement* self, CRectPlacement* _Right)
        {
            CopyWords(_Right, (byte*)_Right + 24, self);
            AssignRects((_Vector_base12*)((byte*)self + 24), (_Vector_base12*)((byte*)_Right + 24));
            AssignPositions((_Vector_base2*)((byte*)self + 40), (_Vector_base2*)((byte*)_Right + 40));
            return self;
        }

        /// <summary>
        /// Copies [first, last) to dest a 4-byte word at a time, front to back, so dest may lie
        /// below first within the same block. Returns the end of the copy. Rects, positions and
        /// sub-rects are plain words, so this is also how they are moved and assigned.
        /// </summary>
        private static unsafe void* CopyWords(void* first, void* last, void* dest)
        {
            int* target = (int*)dest;
            for (int* source = (int*)first; source != last; source++)
            {
                *target = *source;
                target++;
            }

            return target;
        }

        internal static unsafe void UninitializedFillPositions(CRectPlacement.TPos* _First, uint _Count, CRectPlacement.TPos* _Pval, _Allocator_base2* _Al, CRectPlacement.TPos* value, _Nonscalar_ptr_iterator_tag tag)
        {
            for (uint index = 0u; index < _Count; index++)
            {
                CopyWords(_Pval, (byte*)_Pval + 8, (byte*)_First + (int)(index * 8u));
            }
        }

        internal static unsafe CRectPlacement.TPos* UninitializedCopyPositions(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Dest, _Allocator_base2* _Al, CRectPlacement.TPos* value, _Nonscalar_ptr_iterator_tag tag)
        {
            return (CRectPlacement.TPos*)CopyWords(_First, _Last, _Dest);
        }

        internal static unsafe CRectPlacement.TRect* UninitializedCopyRects(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Dest, allocator6* _Al, CRectPlacement.TRect* value, _Nonscalar_ptr_iterator_tag tag)
        {
            return (CRectPlacement.TRect*)CopyWords(_First, _Last, _Dest);
        }

        internal static unsafe CRectPlacement* UninitializedCopyPlacements(CRectPlacement* _First, CRectPlacement* _Last, CRectPlacement* _Dest, allocator12* _Al, CRectPlacement* value, _Nonscalar_ptr_iterator_tag tag)
        {
            for (; _First != _Last; _First = (CRectPlacement*)((byte*)_First + 64))
            {
                CopyConstructPlacement(_Al, _Dest, _First);
                _Dest = (CRectPlacement*)((byte*)_Dest + 64);
            }

            return _Dest;
        }

        internal static unsafe RectPlacer.TSubRect* UninitializedCopySubRects(RectPlacer.TSubRect* _First, RectPlacer.TSubRect* _Last, RectPlacer.TSubRect* _Dest, allocator2* _Al, RectPlacer.TSubRect* value, _Nonscalar_ptr_iterator_tag tag)
        {
            return (RectPlacer.TSubRect*)CopyWords(_First, _Last, _Dest);
        }

        internal static unsafe CRectPlacement.TRect* UninitializedCopyRectRange(_Rect_node _First, _Rect_node _Last, CRectPlacement.TRect* _Dest, allocator6* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
            return (CRectPlacement.TRect*)CopyWords(RectIteratorTarget(&_First), RectIteratorTarget(&_Last), _Dest);
        }

        internal static unsafe CRectPlacement.TPos* UninitializedCopyPosRange(_Pos_const_node _First, _Pos_const_node _Last, CRectPlacement.TPos* _Dest, _Allocator_base2* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
            return (CRectPlacement.TPos*)CopyWords(ConstPosIteratorTarget(&_First), ConstPosIteratorTarget(&_Last), _Dest);
        }

        internal static unsafe CRectPlacement.TRect* UninitializedMoveRects(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Dest, allocator6* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
            return (CRectPlacement.TRect*)CopyWords(_First, _Last, _Dest);
        }

        internal static unsafe CRectPlacement.TPos* UninitializedMovePositions(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Dest, _Allocator_base2* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
            return (CRectPlacement.TPos*)CopyWords(_First, _Last, _Dest);
        }

        internal static unsafe CRectPlacement.TRect* AssignRectRange(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Dest)
        {
            return (CRectPlacement.TRect*)CopyWords(_First, _Last, _Dest);
        }

        internal static unsafe CRectPlacement.TPos* AssignPosRange(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Dest)
        {
            return (CRectPlacement.TPos*)CopyWords(_First, _Last, _Dest);
        }

        /// <summary>
        /// Assigns each sheet of [first, last) onto the constructed sheet at dest in turn and
        /// returns dest's end.
        /// </summary>
        internal static unsafe CRectPlacement* AssignPlacementRange(CRectPlacement* _First, CRectPlacement* _Last, CRectPlacement* _Dest, _Nonscalar_ptr_iterator_tag tag)
        {
            for (; _First != _Last; _First = (CRectPlacement*)((byte*)_First + 64))
            {
                AssignPlacement(_Dest, _First);
                _Dest = (CRectPlacement*)((byte*)_Dest + 64);
            }

            return _Dest;
        }

        /// <summary>
        /// Destroys a texture set: its sub-rect storage is freed, and each placement goes through
        /// DestroyPlacement before the placement block is freed.
        /// </summary>
        internal static unsafe void DestroyRectPlacer(RectPlacer* self)
        {
            DestroySubRects((_Vector_base40*)((byte*)self + 16));
            DestroyPlacements((_Container_base1*)self);
        }
    }
}
