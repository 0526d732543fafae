using System.Runtime.InteropServices;

// The native records of the module. Members read and write them through byte offsets, so each
// type only fixes its size; the comments give the layout those offsets use.
namespace RectPlacement
{
    /// <summary>
    /// A sheet: the size rect at 0 (24 bytes), the vector of placed rects at 24 and the vector of
    /// free anchor positions at 40.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    internal struct CRectPlacement
    {
        /// <summary>
        /// x at 0, y at 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct TPos
        {
        }

        /// <summary>
        /// x at 0, y at 4, width at 8, height at 12 and the 64-bit user data at 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct TRect
        {
        }
    }

    /// <summary>
    /// A set of textures: the placement vector at 0, the sub-rect vector at 16, maxW at 32 and
    /// maxH at 36.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct RectPlacer
    {
        /// <summary>
        /// A TRect (its user data holds the id), the id at 24, the texture at 28 and the user data
        /// at 32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 40)]
        internal struct TSubRect
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct _GUID
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _s__ThrowInfo
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _EXCEPTION_POINTERS
    {
    }
}

// The standard library's containers as the module lays them out: a vector is begin at 0, end at
// 4, end of capacity at 8 and its allocator at 12; an iterator is one 4-byte pointer.
namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct _Vector_base2
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct _Vector_base12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct _Vector_base40
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct _Container_base1
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _Vec_base_types1
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _Vec_base_types2
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _Vec_base_types6
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _Vec_base_types12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Rect_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Rect_const_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Pos_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Pos_const_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _SubRect_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _SubRect_const_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Placement_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Placement_const_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _SubRect_ptr_pair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _SubRect_pair
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Container_base0
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Iterator_base0
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Iterator_base24
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator2
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Allocator_base2
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator6
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Nonscalar_ptr_iterator_tag
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Container_base12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Iterator_base12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct exception
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Exception_ptr
    {
    }
}
