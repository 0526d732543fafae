/*
 * Provides the low-level helpers behind a rectangle packer, plus the start-up and shutdown support
 * of a mixed native and managed module. The packer helpers work on raw memory with fixed layouts.
 * A rect is 24 bytes (x, y, width, height, a 64-bit user value), a position is 8 bytes, a sub-rect
 * is 40 bytes and a placement is 64 bytes. Every vector is three 32-bit pointers (begin, end, end
 * of capacity) with its allocator at offset 12, and counts, growth, assignment and tidy-up are all
 * computed from those pointers. AddAtEmptySpotAutoGrow doubles a placement's sheet until a rect
 * fits. The module half counts domains in DomainCount, keeps a reference-counted lock object
 * behind LockHandle, keeps exit-callback lists whose pointers are stored encoded, and holds the
 * current load-failure message in a GC handle so that a ModuleLoadException reports the text set
 * by the last phase that ran.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace RectPlacement
{
    using CrtImplementationDetails;
    using std;

    internal partial class Module1
    {
        /// <summary>
        /// FixedAddressValueType keeps each of these static fields at one address for its whole
        /// lifetime, so raw pointers to them stay valid. Uninitialized changes from 0 to 1 through
        /// the Interlocked.Exchange in DomainUnload, and ResetUninitialized sets it back to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int Uninitialized;

        /// <summary>
        /// VtableState, NativeState, PerProcessState and PerAppDomainState each have a Reset method
        /// below that sets them back to Progress.State.NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress.State VtableState;

        [FixedAddressValueType]
        internal static bool IsDefaultDomain;

        [FixedAddressValueType]
        internal static Progress.State NativeState;

        /// <summary>
        /// DomainUnload ignores every unload event while this field is 0. ResetInitialized sets it
        /// back to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int Initialized;

        [FixedAddressValueType]
        internal static Progress.State PerProcessState;

        [FixedAddressValueType]
        internal static Progress.State PerAppDomainState;

        /// <summary>
        /// Capacity of the app-domain exit list, counted in entries. _initatexit_app_domain starts
        /// it at 32 to match its 128-byte block. _atexit_helper raises the size it is given each
        /// time it enlarges a block.
        /// </summary>
        [FixedAddressValueType]
        internal static uint __exit_list_size_app_domain;

        /// <summary>
        /// The begin and end pointers of the app-domain exit list are stored encoded.
        /// __exit_list_size_app_domain counts 4-byte entries. The entries are delegate*&lt;void&gt;
        /// values; the lists are typed void** because Mono cannot compile a pointer to one.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void** __onexitbegin_app_domain;

        /// <summary>
        /// Encoded end of the app-domain exit list. _initatexit_app_domain sets it equal to the
        /// begin pointer, which marks the list as empty. Each append writes the next entry at the
        /// decoded end and moves the end on by 4 bytes.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void** __onexitend_app_domain;

        /// <summary>
        /// A GCHandle kept as a raw pointer, or null when there is no handle. GetLockHandle turns
        /// it back into a GCHandle. AddLockRef and ResetLockObject null it before calling
        /// StoreLockObject.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void* LockHandle;

        /// <summary>
        /// Number of AddLockRef calls not yet matched by ReleaseLockRef or ReleaseLock. The release
        /// that brings it to 0 calls FreeLockHandle.
        /// </summary>
        [FixedAddressValueType]
        internal static int LockRefCount;

        /// <summary>
        /// Windows API that reverses EncodePointer. _atexit_helper decodes both list pointers
        /// before it measures or writes the list.
        /// </summary>
        [DllImport("KERNEL32.dll")]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        public static extern unsafe void* DecodePointer(void* Ptr);

        [DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* _encoded_null();

        /// <summary>
        /// Each begin and end pointer of the exit lists passes through this before it is stored, so
        /// the fields hold encoded values that must be decoded before use.
        /// </summary>
        [DllImport("KERNEL32.dll")]
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* EncodePointer(void* Ptr);

        /// <summary>
        /// The tidy, destroy and assign helpers below call this on a vector before its block is
        /// freed or overwritten.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void OrphanAll(_Container_base0* p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe exception* ConstructException(exception* p0, exception* p1);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* @new(uint p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void uv(sbyte* p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int __CxxQueryExceptionSize();

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxDetectRethrow(void* p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

        /// <summary>
        /// Frees a block by its begin address. The Deallocate helpers below pass it only the
        /// pointer, not the count.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void delete(void* p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void DestroyException(exception* p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe exception* ConstructException(exception* p0, sbyte** p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* _getFiberPtrId();

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _amsg_exit(int p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void __security_init_cookie();

        /// <summary>
        /// Windows Sleep. The argument is in milliseconds.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void Sleep(uint p0);

        /// <summary>
        /// C runtime exit processing that does not end the process. UninitializeDefaultDomain calls
        /// it only while NativeExitOwed is set.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _cexit();

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

        [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void terminate();

        /// <summary>
        /// Copies _Rhs into self through __ExceptionPtrCopy and returns self, so the result can be
        /// used the way an assignment expression is.
        /// </summary>
        [SpecialName]
        internal static unsafe _Exception_ptr* AssignExceptionPtr(_Exception_ptr* self, _Exception_ptr* _Rhs)
        {
            __ExceptionPtrCopy((void*)self, (void*)_Rhs);
            return self;
        }

        /// <summary>
        /// Allocates nothing and ignores size: it returns _Where unchanged, so the caller builds
        /// the object in memory it already owns.
        /// </summary>
        internal static unsafe void* @new(uint size, void* _Where)
        {
            return _Where;
        }

        internal static unsafe void delete(void* pointer, void* place)
        {
        }

        internal static unsafe void Adopt(_Iterator_base0* self, void* parent)
        {
        }

        /// <summary>
        /// A null parent leaves self unchanged. Otherwise the parent's first 4 bytes are copied
        /// into the iterator's first 4 bytes.
        /// </summary>
        internal static unsafe void Adopt(_Iterator_base12* self, _Container_base12* _Parent)
        {
            if (_Parent != null)
            {
                *(int*)self = *(int*)_Parent;
            }
        }

        [SpecialName]
        internal static unsafe _Iterator_base24* AssignIterator(_Iterator_base24* self, _Iterator_base24* other)
        {
            return self;
        }

        internal static unsafe CRectPlacement.TPos* InitPos(CRectPlacement.TPos* self)
        {
            return self;
        }

        /// <summary>
        /// x goes to offset 0 and y to offset 4. A TPos is 8 bytes, the stride used by
        /// PositionCount, NextPos and AdvancePos.
        /// </summary>
        internal static unsafe CRectPlacement.TPos* InitPos(CRectPlacement.TPos* self, int _x, int _y)
        {
            *(int*)self = _x;
            *(int*)((byte*)self + 4) = _y;
            return self;
        }

        internal static unsafe CRectPlacement.TRect* InitRect(CRectPlacement.TRect* self)
        {
            return self;
        }

        /// <summary>
        /// Lays out a 24-byte TRect: x at 0, y at 4, width at 8, height at 12 and the 64-bit ud at
        /// 16. A width or height of zero or below is stored as 0. For example, _w -3 and _h 4 give
        /// a 0-by-4 rect, which RectIntersects treats as empty.
        /// </summary>
        internal static unsafe CRectPlacement.TRect* InitRect(CRectPlacement.TRect* self, int _x, int _y, int _w, int _h, long ud)
        {
            *(int*)self = _x;
            *(int*)((byte*)self + 4) = _y;
            int width;
            if (_w <= 0)
            {
                width = 0;
            }
            else
            {
                width = _w;
            }

            *(int*)((byte*)self + 8) = width;
            int height;
            if (_h <= 0)
            {
                height = 0;
            }
            else
            {
                height = _h;
            }

            *(int*)((byte*)self + 12) = height;
            *(long*)((byte*)self + 16) = ud;
            return self;
        }

        /// <summary>
        /// True when r lies wholly inside self, edges included. Example: self (0,0,10,10) and r
        /// (2,3,8,7) give 2 ≥ 0, 3 ≥ 0, 2+8 = 10 ≤ 10 and 3+7 = 10 ≤ 10, so the result is true.
        /// With an r width of 9, the right edge 11 passes 10 and the result is false. Sizes are not
        /// checked, so a 0-by-0 r at a point inside self counts as contained.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool RectContains(CRectPlacement.TRect* self, CRectPlacement.TRect* r)
        {
            int x = *(int*)self;
            int y = *(int*)((byte*)self + 4);
            int rx = *(int*)r;
            int ry = *(int*)((byte*)r + 4);
            return rx >= x
                && ry >= y
                && *(int*)((byte*)r + 8) + rx <= *(int*)((byte*)self + 8) + x
                && *(int*)((byte*)r + 12) + ry <= *(int*)((byte*)self + 12) + y;
        }

        /// <summary>
        /// Tests overlap on open intervals, so rects that only share an edge do not intersect.
        /// Example: self (0,0,10,10) and r (10,0,5,5) give rx 10 ≥ x + width 10, so the result is
        /// false. With r at x 9 one column overlaps, and since 0 + 5 &gt; 0 and 0 &lt; 10 the
        /// result is true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool RectIntersects(CRectPlacement.TRect* self, CRectPlacement.TRect* r)
        {
            int width = *(int*)((byte*)self + 8);
            int height = *(int*)((byte*)self + 12);
            int otherWidth = *(int*)((byte*)r + 8);
            int otherHeight = *(int*)((byte*)r + 12);
            // A rect with zero or negative width or height never intersects anything, even a rect
            // that surrounds it.
            if (width <= 0 || height <= 0 || otherWidth <= 0 || otherHeight <= 0)
            {
                return false;
            }

            int x = *(int*)self;
            int rx = *(int*)r;
            if (rx + otherWidth <= x || rx >= x + width)
            {
                return false;
            }

            int y = *(int*)((byte*)self + 4);
            int ry = *(int*)((byte*)r + 4);
            return ry + otherHeight > y && ry < y + height;
        }

        /// <summary>
        /// True when either side of self is longer than both sides of other. Example: self 8x3
        /// against other 5x6 gives 8 &gt; 5 and 8 &gt; 6, so true. Swapped, neither 5 nor 6 beats
        /// 8, so false. Two 5x5 rects give false both ways, so equal sizes never count as greater.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsRectGreater(CRectPlacement.TRect* self, CRectPlacement.TRect* other)
        {
            int width = *(int*)((byte*)self + 8);
            int height = *(int*)((byte*)self + 12);
            int otherWidth = *(int*)((byte*)other + 8);
            int otherHeight = *(int*)((byte*)other + 12);
            return (width > otherWidth && width > otherHeight) || (height > otherWidth && height > otherHeight);
        }

        /// <summary>
        /// Builds a 40-byte TSubRect at position (0,0), with width and height clamped to 0 as in
        /// InitRect. _n is widened into the 64-bit slot at 16 and also copied to the int at 24. The
        /// int at 28 is zeroed and ud goes to 32. The 40-byte size matches the stride in
        /// SubRectCount and NextSubRect.
        /// </summary>
        internal static unsafe RectPlacer.TSubRect* InitSubRect(RectPlacer.TSubRect* self, int _w, int _h, int _n, long ud)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            int width;
            if (_w <= 0)
            {
                width = 0;
            }
            else
            {
                width = _w;
            }

            *(int*)((byte*)self + 8) = width;
            int height;
            if (_h <= 0)
            {
                height = 0;
            }
            else
            {
                height = _h;
            }

            *(int*)((byte*)self + 12) = height;
            *(long*)((byte*)self + 16) = _n;
            *(int*)((byte*)self + 24) = _n;
            *(int*)((byte*)self + 28) = 0;
            *(long*)((byte*)self + 32) = ud;
            return self;
        }

        /// <summary>
        /// Clears the position vector at offset 40 and the rect vector at offset 24 of the 64-byte
        /// placement, then zeroes the width at offset 8. The height at offset 12 keeps its value.
        /// </summary>
        internal static unsafe void ResetPlacement(CRectPlacement* self)
        {
            ClearPositions((_Vector_base2*)((byte*)self + 40));
            ClearRects((_Vector_base12*)((byte*)self + 24));
            *(int*)((byte*)self + 8) = 0;
        }

        /// <summary>
        /// Doubles the sheet until AddAtEmptySpot takes pRect or both sides reach maxW and
        /// maxH. A width of 0 or less returns true at once with no change; the height is not
        /// checked. On failure the sheet goes back to its size at entry; on success the grown size
        /// is kept.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool AddAtEmptySpotAutoGrow(CRectPlacement* self, CRectPlacement.TRect* pRect, int maxW, int maxH)
        {
            if (*(int*)((byte*)pRect + 8) <= 0)
            {
                return true;
            }

            // Only these entry sizes are restored on final failure. The per-pass oldWidth and
            // oldHeight below are read fresh each time round the loop.
            int originalWidth = *(int*)((byte*)self + 8);
            int originalHeight = *(int*)((byte*)self + 12);
            while (!AddAtEmptySpot(self, pRect))
            {
                int oldWidth = *(int*)((byte*)self + 8);
                int oldHeight = *(int*)((byte*)self + 12);
                // Picks the side to double first. A width already at maxW leaves only the height,
                // and with both sides at their limits the sheet is reset. Otherwise the width
                // doubles when it is the shorter side, or on a square sheet when the rect is at
                // least as wide as it is tall; in all other cases the height doubles. Example: a
                // 64x64 sheet with a 100x20 rect becomes 128x64.
                if (oldWidth >= maxW)
                {
                    if (oldHeight >= maxH)
                    {
                        *(int*)((byte*)self + 8) = originalWidth;
                        *(int*)((byte*)self + 12) = originalHeight;
                        return false;
                    }

                    *(int*)((byte*)self + 12) = oldHeight << 1;
                }
                else if (oldWidth < oldHeight || (oldWidth == oldHeight && *(int*)((byte*)pRect + 8) >= *(int*)((byte*)pRect + 12)))
                {
                    *(int*)((byte*)self + 8) = oldWidth << 1;
                }
                else
                {
                    *(int*)((byte*)self + 12) = oldHeight << 1;
                }

                // Success here keeps the enlarged sheet. On failure the code swaps which side is
                // doubled.
                if (AddAtEmptySpot(self, pRect))
                {
                    return true;
                }

                // When the width was the side doubled, it goes back and the height is doubled
                // instead, if below maxH. Otherwise the height goes back and the width is doubled,
                // if below maxW. Continuing the example, 128x64 becomes 64x128.
                if (oldWidth != *(int*)((byte*)self + 8))
                {
                    *(int*)((byte*)self + 8) = oldWidth;
                    if (oldHeight < maxH)
                    {
                        *(int*)((byte*)self + 12) = oldHeight << 1;
                    }
                }
                else
                {
                    *(int*)((byte*)self + 12) = oldHeight;
                    if (oldWidth < maxW)
                    {
                        *(int*)((byte*)self + 8) = oldWidth << 1;
                    }
                }

                // The second try runs only if the swap actually changed the size. When the other
                // side is already at its limit, the size equals the old one and the try is
                // skipped.
                if ((oldWidth != *(int*)((byte*)self + 8) || oldHeight != *(int*)((byte*)self + 12)) && AddAtEmptySpot(self, pRect))
                {
                    return true;
                }

                *(int*)((byte*)self + 8) = oldWidth;
                *(int*)((byte*)self + 12) = oldHeight;
                // As a last step both sides below their limits are doubled, and the loop condition
                // tries that size. In the example, 64x128 goes back to 64x64 and then becomes
                // 128x128; with limits of 256 the next pass starts from there.
                if (oldWidth < maxW)
                {
                    *(int*)((byte*)self + 8) = oldWidth << 1;
                }

                if (oldHeight < maxH)
                {
                    *(int*)((byte*)self + 12) = oldHeight << 1;
                }
            }

            // Reached only after AddAtEmptySpot accepts pRect in the loop condition.
            return true;
        }

        /// <summary>
        /// Stores the size limits at offsets 32 and 36, after the placement vector that starts at
        /// offset 0.
        /// </summary>
        internal static unsafe void SetMaxSize(RectPlacer* self, int maxW, int maxH)
        {
            *(int*)((byte*)self + 32) = maxW;
            *(int*)((byte*)self + 36) = maxH;
        }

        /// <summary>
        /// A RectPlacer begins with a vector of 64-byte placements. The subtraction happens before
        /// the shift, so a 192-byte span gives (192) &gt;&gt; 6 = 3.
        /// </summary>
        internal static unsafe int GetTextureCount(RectPlacer* self)
        {
            return *(int*)((byte*)self + 4) - *(int*)self >> 6;
        }

        internal static unsafe int GetRectCount(RectPlacer* self, int nTexIdx)
        {
            // Each placement is 64 bytes and its rect vector starts 24 bytes in, the same offset
            // ResetPlacement clears. nTexIdx is not range-checked and must be below
            // GetTextureCount. Example: nTexIdx 2 reads the vector at begin + 152.
            _Vector_base12* rects = (_Vector_base12*)(*(int*)self + nTexIdx * 64 + 24);
            return (*(int*)((byte*)rects + 4) - *(int*)rects) / 24;
        }

        /// <summary>
        /// All three pointers set to 0 mean an empty vector with no block. The tidy and destroy
        /// helpers test begin against 0 for this.
        /// </summary>
        internal static unsafe _Vector_base12* InitRectVector(_Vector_base12* self)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        /// <summary>
        /// Frees the block only when begin is non-zero, then zeroes all three pointers. A second
        /// call therefore finds begin 0 and frees nothing.
        /// </summary>
        internal static unsafe void TidyRects(_Vector_base12* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        /// <summary>
        /// An iterator here is a single 32-bit address. It is written into result, and result is
        /// returned so the call can be used inline.
        /// </summary>
        internal static unsafe _Rect_node* BeginRects(_Vector_base12* self, _Rect_node* result)
        {
            *(int*)result = *(int*)self;
            return result;
        }

        internal static unsafe _Rect_node* EndRects(_Vector_base12* self, _Rect_node* result)
        {
            *(int*)result = *(int*)((byte*)self + 4);
            return result;
        }

        /// <summary>
        /// Divides the byte span by the 24-byte rect size. Example: end − begin = 72 gives 3.
        /// </summary>
        internal static unsafe uint RectCount(_Vector_base12* self)
        {
            return (uint)((*(int*)((byte*)self + 4) - *(int*)self) / 24);
        }

        /// <summary>
        /// No bounds check: _Pos must be below RectCount. Example: _Pos 2 gives begin + 48.
        /// </summary>
        internal static unsafe CRectPlacement.TRect* RectAt(_Vector_base12* self, uint _Pos)
        {
            return (CRectPlacement.TRect*)((int)(_Pos * 24u) + *(int*)self);
        }

        internal static unsafe _Vector_base2* InitPosVector(_Vector_base2* self)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        internal static unsafe void TidyPositions(_Vector_base2* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        internal static unsafe _Pos_node* BeginPositions(_Vector_base2* self, _Pos_node* result)
        {
            *(int*)result = *(int*)self;
            return result;
        }

        internal static unsafe _Pos_node* EndPositions(_Vector_base2* self, _Pos_node* result)
        {
            *(int*)result = *(int*)((byte*)self + 4);
            return result;
        }

        /// <summary>
        /// When _Val points into this vector, its index is kept before MakeRoomForPlacements runs.
        /// The source is then recomputed from the begin pointer read after it returns, so the copy
        /// never uses a pointer taken before that call. Example: _Val at begin + 128 gives index 2.
        /// </summary>
        internal static unsafe void PushBackPlacement(_Container_base1* self, CRectPlacement* _Val)
        {
            // end is read once before any growth. Both the range test and the full-storage test
            // use this value.
            uint last = (uint)(*(int*)((byte*)self + 4));
            // Unsigned comparisons put _Val in the half-open range [begin, end). A pointer equal
            // to end does not count as inside.
            bool inside = !((uint)_Val >= last) && !((uint)(*(int*)self) > (uint)_Val);
            if (inside)
            {
                uint index = (uint)(((int)_Val - *(int*)self) >> 6);
                // end equal to the capacity end at offset 8 means there is no free slot, so room
                // for one more element is requested first.
                if ((int)last == *(int*)((byte*)self + 8))
                {
                    MakeRoomForPlacements(self, 1u);
                }

                // end moves on by one 64-byte element only after CopyConstructPlacement wrote it.
                CopyConstructPlacement((allocator12*)((byte*)self + 12), (CRectPlacement*)*(int*)((byte*)self + 4), (CRectPlacement*)((int)(index * 64u) + *(int*)self));
                *(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 64;
            }
            else
            {
                // A _Val outside the vector is passed to CopyConstructPlacement as given.
                if ((int)last == *(int*)((byte*)self + 8))
                {
                    MakeRoomForPlacements(self, 1u);
                }

                CopyConstructPlacement((allocator12*)((byte*)self + 12), (CRectPlacement*)*(int*)((byte*)self + 4), _Val);
                *(int*)((byte*)self + 4) = *(int*)((byte*)self + 4) + 64;
            }
        }

        /// <summary>
        /// The subtraction happens before the shift. Example: a 256-byte span holds 4 placements.
        /// </summary>
        internal static unsafe uint PlacementCount(_Container_base1* self)
        {
            return (uint)(*(int*)((byte*)self + 4) - *(int*)self >> 6);
        }

        internal static unsafe CRectPlacement* PlacementAt(_Container_base1* self, uint _Pos)
        {
            return (CRectPlacement*)((int)(_Pos * 64u) + *(int*)self);
        }

        internal static unsafe _SubRect_node* BeginSubRects(_Vector_base40* self, _SubRect_node* result)
        {
            *(int*)result = *(int*)self;
            return result;
        }

        internal static unsafe _SubRect_node* EndSubRects(_Vector_base40* self, _SubRect_node* result)
        {
            *(int*)result = *(int*)((byte*)self + 4);
            return result;
        }

        /// <summary>
        /// Divides the byte span by 40. Example: 120 bytes give 3 sub-rects.
        /// </summary>
        internal static unsafe uint SubRectCount(_Vector_base40* self)
        {
            return (uint)((*(int*)((byte*)self + 4) - *(int*)self) / 40);
        }

        /// <summary>
        /// The iterator's stored address is the element address, so dereferencing it is a cast.
        /// </summary>
        internal static unsafe CRectPlacement.TRect* DerefRect(_Rect_node* self)
        {
            return (CRectPlacement.TRect*)*(int*)self;
        }

        /// <summary>
        /// Moves one 24-byte rect forward. NextPos moves 8 bytes and NextSubRect moves 40; each
        /// stride must match its element size.
        /// </summary>
        internal static unsafe _Rect_node* NextRect(_Rect_node* self)
        {
            *(int*)self = *(int*)self + 24;
            return self;
        }

        /// <summary>
        /// Compares only the stored addresses, so iterators over different vectors can compare
        /// unequal even when empty.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool RectIteratorsDiffer(_Rect_node* self, _Rect_node* _Right)
        {
            return *(int*)self != *(int*)_Right;
        }

        internal static unsafe _Pos_node* InitPosIterator(_Pos_node* self)
        {
            *(int*)self = 0;
            return self;
        }

        internal static unsafe CRectPlacement.TPos* DerefPos(_Pos_node* self)
        {
            return (CRectPlacement.TPos*)*(int*)self;
        }

        internal static unsafe _Pos_node* NextPos(_Pos_node* self)
        {
            *(int*)self = *(int*)self + 8;
            return self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ConstPosIteratorsDiffer(_Pos_const_node* self, _Pos_const_node* _Right)
        {
            return *(int*)self != *(int*)_Right;
        }

        internal static unsafe RectPlacer.TSubRect* DerefSubRect(_SubRect_node* self)
        {
            return (RectPlacer.TSubRect*)*(int*)self;
        }

        internal static unsafe _SubRect_node* NextSubRect(_SubRect_node* self)
        {
            *(int*)self = *(int*)self + 40;
            return self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ConstSubRectIteratorsDiffer(_SubRect_const_node* self, _SubRect_const_node* _Right)
        {
            return *(int*)self != *(int*)_Right;
        }

        internal static unsafe _Rect_const_node* BeginRects(_Vector_base12* self, _Rect_const_node* result)
        {
            *(int*)result = *(int*)self;
            return result;
        }

        internal static unsafe _Rect_const_node* EndRects(_Vector_base12* self, _Rect_const_node* result)
        {
            *(int*)result = *(int*)((byte*)self + 4);
            return result;
        }

        /// <summary>
        /// Half-open test [begin, end), so an empty vector whose begin equals end contains nothing.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsInsideRects(_Vector_base12* self, CRectPlacement.TRect* _Ptr)
        {
            return !((uint)_Ptr >= (uint)(*(int*)((byte*)self + 4))) && !((uint)(*(int*)self) > (uint)_Ptr);
        }

        /// <summary>
        /// Performs the same steps as TidyRects.
        /// </summary>
        internal static unsafe void DestroyRects(_Vector_base12* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        internal static unsafe void OrphanRectRange(_Vector_base12* self, CRectPlacement.TRect* first, CRectPlacement.TRect* last)
        {
        }

        internal static unsafe _Vec_base_types6* InitRectVal(_Vec_base_types6* self, allocator6* _Al)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        internal static unsafe void DestroyRectVal(_Vec_base_types6* self)
        {
        }

        internal static unsafe allocator6* RectAllocator(allocator6* self)
        {
            return self;
        }

        [SpecialName]
        internal static unsafe allocator6* RectAllocator(allocator6* self, allocator6* other)
        {
            return self;
        }

        /// <summary>
        /// Shifting by 3 divides by the 8-byte TPos size. Example: 40 bytes give 5.
        /// </summary>
        internal static unsafe uint PositionCount(_Vector_base2* self)
        {
            return (uint)(*(int*)((byte*)self + 4) - *(int*)self >> 3);
        }

        internal static unsafe void DestroyPosRange(_Vector_base2* self, CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsInsidePositions(_Vector_base2* self, CRectPlacement.TPos* _Ptr)
        {
            return !((uint)_Ptr >= (uint)(*(int*)((byte*)self + 4))) && !((uint)(*(int*)self) > (uint)_Ptr);
        }

        internal static unsafe void DestroyPositions(_Vector_base2* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        internal static unsafe void OrphanPosRange(_Vector_base2* self, CRectPlacement.TPos* first, CRectPlacement.TPos* last)
        {
        }

        internal static unsafe _Vec_base_types2* InitPosVal(_Vec_base_types2* self, _Allocator_base2* _Al)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        internal static unsafe void DestroyPosVal(_Vec_base_types2* self)
        {
        }

        internal static unsafe _Allocator_base2* PosAllocator(_Allocator_base2* self)
        {
            return self;
        }

        [SpecialName]
        internal static unsafe _Allocator_base2* PosAllocator(_Allocator_base2* self, _Allocator_base2* other)
        {
            return self;
        }

        internal static unsafe _Placement_node* BeginPlacements(_Container_base1* self, _Placement_node* result)
        {
            *(int*)result = *(int*)self;
            return result;
        }

        internal static unsafe _Placement_node* EndPlacements(_Container_base1* self, _Placement_node* result)
        {
            *(int*)result = *(int*)((byte*)self + 4);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsInsidePlacements(_Container_base1* self, CRectPlacement* _Ptr)
        {
            return !((uint)_Ptr >= (uint)(*(int*)((byte*)self + 4))) && !((uint)(*(int*)self) > (uint)_Ptr);
        }

        internal static unsafe void OrphanPlacementRange(_Container_base1* self, CRectPlacement* first, CRectPlacement* last)
        {
        }

        [SpecialName]
        internal static unsafe allocator12* PlacementAllocator(allocator12* self, allocator12* other)
        {
            return self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsInsideSubRects(_Vector_base40* self, RectPlacer.TSubRect* _Ptr)
        {
            return !((uint)_Ptr >= (uint)(*(int*)((byte*)self + 4))) && !((uint)(*(int*)self) > (uint)_Ptr);
        }

        internal static unsafe void OrphanSubRectRange(_Vector_base40* self, RectPlacer.TSubRect* first, RectPlacer.TSubRect* last)
        {
        }

        [SpecialName]
        internal static unsafe allocator2* SubRectAllocator(allocator2* self, allocator2* other)
        {
            return self;
        }

        internal static unsafe _Rect_node* InitRectIterator(_Rect_node* self, CRectPlacement.TRect* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        internal static unsafe CRectPlacement.TRect* RectIteratorTarget(_Rect_node* self)
        {
            return (CRectPlacement.TRect*)*(int*)self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool RectIteratorsEqual(_Rect_node* self, _Rect_node* _Right)
        {
            return *(int*)self == *(int*)_Right;
        }

        internal static unsafe _Pos_node* InitPosIterator(_Pos_node* self, CRectPlacement.TPos* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        internal static unsafe CRectPlacement.TPos* PosIteratorTarget(_Pos_node* self)
        {
            return (CRectPlacement.TPos*)*(int*)self;
        }

        internal static unsafe _Pos_const_node* InitConstPosIterator(_Pos_const_node* self)
        {
            *(int*)self = 0;
            return self;
        }

        internal static unsafe _Pos_const_node* NextConstPos(_Pos_const_node* self)
        {
            *(int*)self = *(int*)self + 8;
            return self;
        }

        /// <summary>
        /// The byte difference is shifted right by 3, giving a signed distance in positions.
        /// Example: iterators 24 bytes apart give 3, and −24 gives −3.
        /// </summary>
        internal static unsafe int ConstPosDistance(_Pos_const_node* self, _Pos_const_node* _Right)
        {
            return *(int*)self - *(int*)_Right >> 3;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ConstPosIteratorsEqual(_Pos_const_node* self, _Pos_const_node* _Right)
        {
            return *(int*)self == *(int*)_Right;
        }

        internal static unsafe _SubRect_node* InitSubRectIterator(_SubRect_node* self, RectPlacer.TSubRect* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        internal static unsafe RectPlacer.TSubRect* SubRectIteratorTarget(_SubRect_node* self)
        {
            return (RectPlacer.TSubRect*)*(int*)self;
        }

        internal static unsafe _SubRect_const_node* NextConstSubRect(_SubRect_const_node* self)
        {
            *(int*)self = *(int*)self + 40;
            return self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ConstSubRectIteratorsEqual(_SubRect_const_node* self, _SubRect_const_node* _Right)
        {
            return *(int*)self == *(int*)_Right;
        }

        /// <summary>
        /// Counts how many rects fit before the end of capacity at offset 8, not how many are in
        /// use.
        /// </summary>
        internal static unsafe uint RectCapacity(_Vector_base12* self)
        {
            return (uint)((*(int*)((byte*)self + 8) - *(int*)self) / 24);
        }

        /// <summary>
        /// 178956970 is 4294967295 / 24 rounded down, the most 24-byte rects whose total byte size
        /// fits in a uint.
        /// </summary>
        internal static unsafe uint RectMaxSize(_Vector_base12* self)
        {
            return 178956970u;
        }

        internal static unsafe void DestroyRectRange(_Vector_base12* self, CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last)
        {
        }

        /// <summary>
        /// Grows by half the current capacity, then takes the larger of that and the request.
        /// Example: capacity 10 gives 15, so a request of 12 returns 15 and a request of 20 returns
        /// 20.
        /// </summary>
        internal static unsafe uint GrowRectCapacity(_Vector_base12* self, uint _Count)
        {
            uint grown;
            uint capacity = (uint)((*(int*)((byte*)self + 8) - *(int*)self) / 24);
            uint half = capacity >> 1;
            // Checks whether capacity + half would pass the maximum without computing the sum. If
            // it would, grown becomes 0 and the request alone sets the result.
            if (178956970u - half < capacity)
            {
                grown = 0u;
            }
            else
            {
                grown = half + capacity;
            }

            uint result = grown;
            if (grown < _Count)
            {
                result = _Count;
            }

            return result;
        }

        /// <summary>
        /// count is not used; the whole block goes back through delete by its address.
        /// </summary>
        internal static unsafe void DeallocateRects(allocator6* self, CRectPlacement.TRect* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe uint PosCapacity(_Vector_base2* self)
        {
            return (uint)(*(int*)((byte*)self + 8) - *(int*)self >> 3);
        }

        /// <summary>
        /// 536870911 is 4294967295 / 8 rounded down, matching the 8-byte TPos.
        /// </summary>
        internal static unsafe uint PosMaxSize(_Vector_base2* self)
        {
            return 536870911u;
        }

        internal static unsafe uint GrowPosCapacity(_Vector_base2* self, uint _Count)
        {
            uint grown;
            uint capacity = (uint)(*(int*)((byte*)self + 8) - *(int*)self >> 3);
            uint half = capacity >> 1;
            if (536870911u - half < capacity)
            {
                grown = 0u;
            }
            else
            {
                grown = half + capacity;
            }

            uint result = grown;
            if (grown < _Count)
            {
                result = _Count;
            }

            return result;
        }

        /// <summary>
        /// Fills through the allocator at offset 12 and returns the address just past the last
        /// filled slot. Example: _Count 3 returns _Ptr + 24.
        /// </summary>
        internal static unsafe CRectPlacement.TPos* FillPositions(_Vector_base2* self, CRectPlacement.TPos* _Ptr, uint _Count, CRectPlacement.TPos* _Pval)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            UninitializedFillPositions(_Ptr, _Count, _Pval, (_Allocator_base2*)((byte*)self + 12), null, tag);
            return (CRectPlacement.TPos*)((byte*)_Ptr + (int)(_Count * 8u));
        }

        internal static unsafe void DeallocatePositions(_Allocator_base2* self, CRectPlacement.TPos* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe CRectPlacement.TPos* AllocatePositions(_Allocator_base2* self, uint _Count)
        {
            return NewPositions(_Count, null);
        }

        internal static unsafe uint PlacementCapacity(_Container_base1* self)
        {
            return (uint)(*(int*)((byte*)self + 8) - *(int*)self >> 6);
        }

        /// <summary>
        /// 67108863 is 4294967295 / 64 rounded down, matching the 64-byte placement.
        /// </summary>
        internal static unsafe uint PlacementMaxSize(_Container_base1* self)
        {
            return 67108863u;
        }

        /// <summary>
        /// Runs DestroyPlacement on each 64-byte element from _First up to, but not including,
        /// _Last.
        /// </summary>
        internal static unsafe void DestroyPlacementRange(_Container_base1* self, CRectPlacement* _First, CRectPlacement* _Last)
        {
            CRectPlacement* current = _First;
            // The check is needed because do-while runs its body before testing. Without it, an
            // empty range would call DestroyPlacement on _Last.
            if (_First != _Last)
            {
                do
                {
                    DestroyPlacement(current);
                    current = (CRectPlacement*)((byte*)current + 64);
                }
                while (current != _Last);
            }
        }

        /// <summary>
        /// Same growth rule as GrowRectCapacity, counted in 64-byte placements. Example: capacity 4
        /// gives 6.
        /// </summary>
        internal static unsafe uint GrowPlacementCapacity(_Container_base1* self, uint _Count)
        {
            uint grown;
            uint capacity = (uint)(*(int*)((byte*)self + 8) - *(int*)self >> 6);
            uint half = capacity >> 1;
            if (67108863u - half < capacity)
            {
                grown = 0u;
            }
            else
            {
                grown = half + capacity;
            }

            uint result = grown;
            if (grown < _Count)
            {
                result = _Count;
            }

            return result;
        }

        internal static unsafe void DeallocatePlacements(allocator12* self, CRectPlacement* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe uint SubRectCapacity(_Vector_base40* self)
        {
            return (uint)((*(int*)((byte*)self + 8) - *(int*)self) / 40);
        }

        /// <summary>
        /// 107374182 is 4294967295 / 40 rounded down, matching the 40-byte TSubRect.
        /// </summary>
        internal static unsafe uint SubRectMaxSize(_Vector_base40* self)
        {
            return 107374182u;
        }

        internal static unsafe void DestroySubRectRange(_Vector_base40* self, RectPlacer.TSubRect* _First, RectPlacer.TSubRect* _Last)
        {
        }

        internal static unsafe uint GrowSubRectCapacity(_Vector_base40* self, uint _Count)
        {
            uint grown;
            uint capacity = (uint)((*(int*)((byte*)self + 8) - *(int*)self) / 40);
            uint half = capacity >> 1;
            if (107374182u - half < capacity)
            {
                grown = 0u;
            }
            else
            {
                grown = half + capacity;
            }

            uint result = grown;
            if (grown < _Count)
            {
                result = _Count;
            }

            return result;
        }

        internal static unsafe void DeallocateSubRects(allocator2* self, RectPlacer.TSubRect* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe void CheckRectIterators(_Rect_node* self, _Rect_node* other)
        {
        }

        /// <summary>
        /// The offset is scaled by 8 bytes and may be negative. Example: _Off −2 moves 16 bytes
        /// back.
        /// </summary>
        internal static unsafe _Pos_node* AdvancePos(_Pos_node* self, int _Off)
        {
            *(int*)self = *(int*)self + (_Off << 3);
            return self;
        }

        internal static unsafe _Pos_const_node* InitConstPosIterator(_Pos_const_node* self, CRectPlacement.TPos* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        internal static unsafe CRectPlacement.TPos* ConstPosIteratorTarget(_Pos_const_node* self)
        {
            return (CRectPlacement.TPos*)*(int*)self;
        }

        internal static unsafe void CheckConstPosIterators(_Pos_const_node* self, _Pos_const_node* other)
        {
        }

        internal static unsafe _SubRect_const_node* InitConstSubRectIterator(_SubRect_const_node* self, RectPlacer.TSubRect* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        internal static unsafe RectPlacer.TSubRect* ConstSubRectIteratorTarget(_SubRect_const_node* self)
        {
            return (RectPlacer.TSubRect*)*(int*)self;
        }

        internal static unsafe void CheckConstSubRectIterators(_SubRect_const_node* self, _SubRect_const_node* other)
        {
        }

        internal static unsafe _Rect_const_node* InitConstRectIterator(_Rect_const_node* self, CRectPlacement.TRect* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        internal static unsafe _Placement_node* InitPlacementIterator(_Placement_node* self, CRectPlacement* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ConstPlacementIteratorsDiffer(_Placement_const_node* self, _Placement_const_node* _Right)
        {
            return *(int*)self != *(int*)_Right;
        }

        internal static unsafe CRectPlacement.TRect* AllocateRects(allocator6* self, uint _Count)
        {
            return NewRects(_Count, null);
        }

        internal static unsafe uint RectAllocatorMaxSize(allocator6* self)
        {
            return 178956970u;
        }

        internal static unsafe uint PosAllocatorMaxSize(_Allocator_base2* self)
        {
            return 536870911u;
        }

        internal static unsafe CRectPlacement* AllocatePlacements(allocator12* self, uint _Count)
        {
            return NewPlacements(_Count, null);
        }

        internal static unsafe uint PlacementAllocatorMaxSize(allocator12* self)
        {
            return 67108863u;
        }

        internal static unsafe RectPlacer.TSubRect* AllocateSubRects(allocator2* self, uint _Count)
        {
            return NewSubRects(_Count, null);
        }

        internal static unsafe uint SubRectAllocatorMaxSize(allocator2* self)
        {
            return 107374182u;
        }

        internal static unsafe _Pos_const_node* AdvanceConstPos(_Pos_const_node* self, int _Off)
        {
            *(int*)self = *(int*)self + (_Off << 3);
            return self;
        }

        internal static unsafe _Placement_const_node* InitConstPlacementIterator(_Placement_const_node* self, CRectPlacement* _Parg, _Container_base0* _Pvector)
        {
            *(int*)self = (int)_Parg;
            return self;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ConstPlacementIteratorsEqual(_Placement_const_node* self, _Placement_const_node* _Right)
        {
            return *(int*)self == *(int*)_Right;
        }

        internal static unsafe void CheckConstPlacementIterators(_Placement_const_node* self, _Placement_const_node* other)
        {
        }

        /// <summary>
        /// This and the other Forward, Move, Pass, Unwrap and Unchecked helpers below return their
        /// argument unchanged.
        /// </summary>
        internal static unsafe CRectPlacement.TRect* ForwardRect(CRectPlacement.TRect* _Val)
        {
            return _Val;
        }

        internal static unsafe CRectPlacement.TPos* ForwardPos(CRectPlacement.TPos* _Val)
        {
            return _Val;
        }

        internal static unsafe CRectPlacement.TPos* MovePos(CRectPlacement.TPos* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TPos* ForwardPosValue(CRectPlacement.TPos* _Val)
        {
            return _Val;
        }

        internal static unsafe CRectPlacement* ForwardPlacement(CRectPlacement* _Val)
        {
            return _Val;
        }

        internal static unsafe CRectPlacement* MovePlacement(CRectPlacement* _Arg)
        {
            return _Arg;
        }

        /// <summary>
        /// Defers to CopyConstructPlacement, so constructing and copying a placement follow the
        /// same path.
        /// </summary>
        internal static unsafe void ConstructPlacement(allocator12* _Alval, CRectPlacement* _Pdest, CRectPlacement* _Src)
        {
            CopyConstructPlacement(_Alval, _Pdest, _Src);
        }

        internal static unsafe RectPlacer.TSubRect* ForwardSubRect(RectPlacer.TSubRect* _Val)
        {
            return _Val;
        }

        internal static unsafe RectPlacer.TSubRect* MoveSubRect(RectPlacer.TSubRect* _Arg)
        {
            return _Arg;
        }

        internal static unsafe void DestroyPosValues(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, _Allocator_base2* _Al)
        {
        }

        /// <summary>
        /// Copies [_First, _Last) into raw storage at _Ptr, using the allocator at offset 12 of
        /// this vector, and returns the end of the copied range.
        /// </summary>
        internal static unsafe CRectPlacement.TPos* CopyPositions(_Vector_base2* self, CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyPositions(_First, _Last, _Ptr, (_Allocator_base2*)((byte*)self + 12), null, tag);
        }

        internal static unsafe CRectPlacement* MovePlacementRange(CRectPlacement* _First, CRectPlacement* _Last, CRectPlacement* _Dest)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return AssignPlacementRange(_First, _Last, _Dest, tag);
        }

        internal static unsafe CRectPlacement.TRect* CopyRects(_Vector_base12* self, CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyRects(_First, _Last, _Ptr, (allocator6*)((byte*)self + 12), null, tag);
        }

        internal static unsafe void DestroyRectValues(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, allocator6* _Al)
        {
        }

        internal static unsafe void FillPosValues(CRectPlacement.TPos* _First, uint _Count, CRectPlacement.TPos* _Pval, _Allocator_base2* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            UninitializedFillPositions(_First, _Count, _Pval, _Al, null, tag);
        }

        internal static unsafe CRectPlacement* CopyPlacements(_Container_base1* self, CRectPlacement* _First, CRectPlacement* _Last, CRectPlacement* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyPlacements(_First, _Last, _Ptr, (allocator12*)((byte*)self + 12), null, tag);
        }

        /// <summary>
        /// Same loop and empty-range guard as DestroyPlacementRange. The allocator is not read.
        /// </summary>
        internal static unsafe void DestroyPlacementValues(CRectPlacement* _First, CRectPlacement* _Last, allocator12* _Al)
        {
            CRectPlacement* current = _First;
            if (_First != _Last)
            {
                do
                {
                    DestroyPlacement(current);
                    current = (CRectPlacement*)((byte*)current + 64);
                }
                while (current != _Last);
            }
        }

        internal static unsafe RectPlacer.TSubRect* CopySubRects(_Vector_base40* self, RectPlacer.TSubRect* _First, RectPlacer.TSubRect* _Last, RectPlacer.TSubRect* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopySubRects(_First, _Last, _Ptr, (allocator2*)((byte*)self + 12), null, tag);
        }

        internal static unsafe void DestroySubRectValues(RectPlacer.TSubRect* _First, RectPlacer.TSubRect* _Last, allocator2* _Al)
        {
        }

        /// <summary>
        /// Signed distance in 40-byte sub-rects. Example: 120 bytes apart give 3.
        /// </summary>
        internal static unsafe int SubRectDistance(_SubRect_node* self, _SubRect_const_node* _Right)
        {
            return (*(int*)self - *(int*)_Right) / 40;
        }

        internal static unsafe int ConstSubRectDistance(_SubRect_const_node* self, _SubRect_const_node* _Right)
        {
            return (*(int*)self - *(int*)_Right) / 40;
        }

        internal static unsafe _Pos_const_node* BeginPositions(_Vector_base2* self, _Pos_const_node* result)
        {
            *(int*)result = *(int*)self;
            return result;
        }

        internal static unsafe _Pos_const_node* EndPositions(_Vector_base2* self, _Pos_const_node* result)
        {
            *(int*)result = *(int*)((byte*)self + 4);
            return result;
        }

        internal static unsafe CRectPlacement.TRect* UnwrapRect(CRectPlacement.TRect* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TRect* MoveRect(CRectPlacement.TRect* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TPos* UnwrapPos(CRectPlacement.TPos* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TPos* PassPos(CRectPlacement.TPos* _Arg)
        {
            return _Arg;
        }

        internal static unsafe _Nonscalar_ptr_iterator_tag PosCategory(CRectPlacement.TPos* first, CRectPlacement.TPos* last)
        {
            return default(_Nonscalar_ptr_iterator_tag);
        }

        internal static unsafe _Nonscalar_ptr_iterator_tag RectCategory(CRectPlacement.TRect* first, CRectPlacement.TRect* last)
        {
            return default(_Nonscalar_ptr_iterator_tag);
        }

        internal static unsafe void DestroyPosValues(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, _Allocator_base2* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
        }

        internal static unsafe CRectPlacement.TPos* UncheckedCopyPositions(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Dest, _Allocator_base2* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyPositions(_First, _Last, _Dest, _Al, null, tag);
        }

        internal static unsafe CRectPlacement.TPos* UncheckedPos(CRectPlacement.TPos* _Src)
        {
            return _Src;
        }

        internal static unsafe _Nonscalar_ptr_iterator_tag PlacementCategory(CRectPlacement* first, CRectPlacement* last)
        {
            return default(_Nonscalar_ptr_iterator_tag);
        }

        internal static unsafe _Nonscalar_ptr_iterator_tag SubRectCategory(RectPlacer.TSubRect* first, RectPlacer.TSubRect* last)
        {
            return default(_Nonscalar_ptr_iterator_tag);
        }

        internal static unsafe CRectPlacement.TRect* UncheckedCopyRects(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Dest, allocator6* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyRects(_First, _Last, _Dest, _Al, null, tag);
        }

        internal static unsafe void DestroyRectValues(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, allocator6* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
        }

        internal static unsafe CRectPlacement.TPos* NullPos(CRectPlacement.TPos* value)
        {
            return null;
        }

        internal static unsafe CRectPlacement* UncheckedCopyPlacements(CRectPlacement* _First, CRectPlacement* _Last, CRectPlacement* _Dest, allocator12* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyPlacements(_First, _Last, _Dest, _Al, null, tag);
        }

        internal static unsafe void DestroyPlacementValues(CRectPlacement* _First, CRectPlacement* _Last, allocator12* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
            if (_First != _Last)
            {
                do
                {
                    DestroyPlacement(_First);
                    _First = (CRectPlacement*)((byte*)_First + 64);
                }
                while (_First != _Last);
            }
        }

        internal static unsafe RectPlacer.TSubRect* UncheckedCopySubRects(RectPlacer.TSubRect* _First, RectPlacer.TSubRect* _Last, RectPlacer.TSubRect* _Dest, allocator2* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopySubRects(_First, _Last, _Dest, _Al, null, tag);
        }

        internal static unsafe void DestroySubRectValues(RectPlacer.TSubRect* _First, RectPlacer.TSubRect* _Last, allocator2* _Al, _Nonscalar_ptr_iterator_tag tag)
        {
        }

        /// <summary>
        /// The iterators are passed by value, so the copy works on their stored addresses without
        /// changing the caller's iterators.
        /// </summary>
        internal static unsafe CRectPlacement.TRect* CopyRectRange(_Vector_base12* self, _Rect_node _First, _Rect_node _Last, CRectPlacement.TRect* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyRectRange(_First, _Last, _Ptr, (allocator6*)((byte*)self + 12), tag);
        }

        internal static unsafe CRectPlacement.TPos* CopyPosRange(_Vector_base2* self, _Pos_const_node _First, _Pos_const_node _Last, CRectPlacement.TPos* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyPosRange(_First, _Last, _Ptr, (_Allocator_base2*)((byte*)self + 12), tag);
        }

        internal static unsafe _Vector_base12* AssignRects(_Vector_base12* self, _Vector_base12* _Right)
        {
            // Assigning a vector to itself changes nothing.
            if (self != _Right)
            {
                OrphanAll((_Container_base0*)self);
                int rightEnd = *(int*)((byte*)_Right + 4);
                int rightBegin = *(int*)_Right;
                // Element count of _Right, taken from its byte span divided by 24.
                int count = (rightEnd - rightBegin) / 24;
                // An empty _Right is handled by ClearRects rather than by a copy.
                if (count == 0)
                {
                    ClearRects(self);
                }
                else
                {
                    int begin = *(int*)self;
                    int size = (*(int*)((byte*)self + 4) - begin) / 24;
                    // When self already holds at least count rects, they are overwritten in place
                    // and end is set to begin + count × 24. Example: self holds 5 and _Right holds
                    // 3, so end becomes begin + 72 and the last two slots drop out of range.
                    if ((uint)count <= (uint)size)
                    {
                        AssignRectRange((CRectPlacement.TRect*)rightBegin, (CRectPlacement.TRect*)rightEnd, (CRectPlacement.TRect*)begin);
                        *(int*)((byte*)self + 4) = (*(int*)((byte*)_Right + 4) - *(int*)_Right) / 24 * 24 + *(int*)self;
                    }
                    else if ((uint)count <= (uint)((*(int*)((byte*)self + 8) - begin) / 24))
                    {
                        // middle is _Right's element at self's old size. Example: self holds 2
                        // with room for 4 and _Right holds 3; middle is rightBegin + 48,
                        // AssignRectRange copies two, and MoveRects places the third at self's end.
                        CRectPlacement.TRect* middle = (CRectPlacement.TRect*)(size * 24 + rightBegin);
                        AssignRectRange((CRectPlacement.TRect*)rightBegin, middle, (CRectPlacement.TRect*)begin);
                        *(int*)((byte*)self + 4) = (int)MoveRects(self, middle, (CRectPlacement.TRect*)*(int*)((byte*)_Right + 4), (CRectPlacement.TRect*)*(int*)((byte*)self + 4));
                    }
                    else
                    {
                        // The capacity is too small, so the old block is released before new
                        // storage for newCount rects is requested.
                        if (begin != 0)
                        {
                            delete((void*)begin);
                        }

                        uint newCount = (uint)((*(int*)((byte*)_Right + 4) - *(int*)_Right) / 24);
                        // Nothing is copied unless AllocateRectStorage returns true.
                        if (AllocateRectStorage(self, newCount))
                        {
                            *(int*)((byte*)self + 4) = (int)MoveRects(self, (CRectPlacement.TRect*)*(int*)_Right, (CRectPlacement.TRect*)*(int*)((byte*)_Right + 4), (CRectPlacement.TRect*)*(int*)self);
                        }
                    }
                }
            }

            return self;
        }

        /// <summary>
        /// Follows the same three cases as AssignRects, with 8-byte positions in place of 24-byte
        /// rects.
        /// </summary>
        internal static unsafe _Vector_base2* AssignPositions(_Vector_base2* self, _Vector_base2* _Right)
        {
            if (self != _Right)
            {
                OrphanAll((_Container_base0*)self);
                int rightEnd = *(int*)((byte*)_Right + 4);
                int rightBegin = *(int*)_Right;
                int count = rightEnd - rightBegin >> 3;
                if (count == 0)
                {
                    ClearPositions(self);
                }
                else
                {
                    int begin = *(int*)self;
                    int size = *(int*)((byte*)self + 4) - begin >> 3;
                    if ((uint)count <= (uint)size)
                    {
                        AssignPosRange((CRectPlacement.TPos*)rightBegin, (CRectPlacement.TPos*)rightEnd, (CRectPlacement.TPos*)begin);
                        *(int*)((byte*)self + 4) = (*(int*)((byte*)_Right + 4) - *(int*)_Right >> 3) * 8 + *(int*)self;
                    }
                    else if ((uint)count <= (uint)(*(int*)((byte*)self + 8) - begin >> 3))
                    {
                        // middle is _Right's element at self's old size. Example: self holds 2
                        // positions with room for 4 and _Right holds 3, so middle is rightBegin +
                        // 16 and the third position is moved to self's end.
                        CRectPlacement.TPos* middle = (CRectPlacement.TPos*)(size * 8 + rightBegin);
                        AssignPosRange((CRectPlacement.TPos*)rightBegin, middle, (CRectPlacement.TPos*)begin);
                        *(int*)((byte*)self + 4) = (int)MovePositions(self, middle, (CRectPlacement.TPos*)*(int*)((byte*)_Right + 4), (CRectPlacement.TPos*)*(int*)((byte*)self + 4));
                    }
                    else
                    {
                        if (begin != 0)
                        {
                            delete((void*)begin);
                        }

                        uint newCount = (uint)(*(int*)((byte*)_Right + 4) - *(int*)_Right >> 3);
                        if (AllocatePosStorage(self, newCount))
                        {
                            *(int*)((byte*)self + 4) = (int)MovePositions(self, (CRectPlacement.TPos*)*(int*)_Right, (CRectPlacement.TPos*)*(int*)((byte*)_Right + 4), (CRectPlacement.TPos*)*(int*)self);
                        }
                    }
                }
            }

            return self;
        }

        internal static unsafe RectPlacer.TSubRect* SubRectPointer(_SubRect_node* self)
        {
            return (RectPlacer.TSubRect*)*(int*)self;
        }

        internal static unsafe CRectPlacement.TPos* PassPosArg(CRectPlacement.TPos* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TRect* PassRect(CRectPlacement.TRect* _Arg)
        {
            return _Arg;
        }

        internal static unsafe void DestroyPos(_Allocator_base2* _Alval, CRectPlacement.TPos* _Pdest)
        {
        }

        internal static unsafe CRectPlacement* PassPlacement(CRectPlacement* _Arg)
        {
            return _Arg;
        }

        internal static unsafe RectPlacer.TSubRect* PassSubRect(RectPlacer.TSubRect* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TRect* NullRect(CRectPlacement.TRect* value)
        {
            return null;
        }

        internal static unsafe void DestroyRect(allocator6* _Alval, CRectPlacement.TRect* _Pdest)
        {
        }

        internal static unsafe CRectPlacement* NullPlacement(CRectPlacement* value)
        {
            return null;
        }

        /// <summary>
        /// The allocator is ignored. The placement goes through DestroyPlacement, as it does in
        /// DestroyPlacementAt and DestructPlacement.
        /// </summary>
        internal static unsafe void DestroyPlacement(allocator12* _Alval, CRectPlacement* _Pdest)
        {
            DestroyPlacement(_Pdest);
        }

        internal static unsafe RectPlacer.TSubRect* NullSubRect(RectPlacer.TSubRect* value)
        {
            return null;
        }

        internal static unsafe void DestroySubRect(allocator2* _Alval, RectPlacer.TSubRect* _Pdest)
        {
        }

        internal static unsafe CRectPlacement.TRect* UncheckedCopyRectRange(_Rect_node _First, _Rect_node _Last, CRectPlacement.TRect* _Dest, allocator6* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyRectRange(_First, _Last, _Dest, _Al, tag);
        }

        internal static unsafe CRectPlacement.TPos* UncheckedCopyPosRange(_Pos_const_node _First, _Pos_const_node _Last, CRectPlacement.TPos* _Dest, _Allocator_base2* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedCopyPosRange(_First, _Last, _Dest, _Al, tag);
        }

        internal static unsafe CRectPlacement.TRect* MoveRects(_Vector_base12* self, CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedMoveRects(_First, _Last, _Ptr, (allocator6*)((byte*)self + 12), tag);
        }

        internal static unsafe CRectPlacement.TPos* MovePositions(_Vector_base2* self, CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Ptr)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedMovePositions(_First, _Last, _Ptr, (_Allocator_base2*)((byte*)self + 12), tag);
        }

        internal static unsafe void DestroyRectAt(allocator6* self, CRectPlacement.TRect* _Ptr)
        {
        }

        internal static unsafe void DestroyPosAt(_Allocator_base2* self, CRectPlacement.TPos* _Ptr)
        {
        }

        internal static unsafe void DestroyPlacementAt(allocator12* self, CRectPlacement* _Ptr)
        {
            DestroyPlacement(_Ptr);
        }

        internal static unsafe void DestroySubRectAt(allocator2* self, RectPlacer.TSubRect* _Ptr)
        {
        }

        /// <summary>
        /// Copies the two pointer values that _Val1 and _Val2 point to into the first and second
        /// 4-byte slots of the pair.
        /// </summary>
        internal static unsafe _SubRect_pair* MakeSubRectPair(_SubRect_pair* self, RectPlacer.TSubRect** _Val1, RectPlacer.TSubRect** _Val2)
        {
            *(int*)self = *(int*)_Val1;
            *(int*)((byte*)self + 4) = *(int*)_Val2;
            return self;
        }

        internal static unsafe RectPlacer.TSubRect* UncheckedSubRect(RectPlacer.TSubRect* _Src)
        {
            return _Src;
        }

        internal static unsafe int* NullIntPointer(RectPlacer.TSubRect* value)
        {
            return null;
        }

        internal static unsafe _Nonscalar_ptr_iterator_tag RectIteratorCategory(_Rect_node* iterator, CRectPlacement.TRect** pointer)
        {
            return default(_Nonscalar_ptr_iterator_tag);
        }

        internal static unsafe _Nonscalar_ptr_iterator_tag PosIteratorCategory(_Pos_const_node* iterator, CRectPlacement.TPos** pointer)
        {
            return default(_Nonscalar_ptr_iterator_tag);
        }

        internal static unsafe CRectPlacement.TRect* UncheckedMoveRects(CRectPlacement.TRect* _First, CRectPlacement.TRect* _Last, CRectPlacement.TRect* _Dest, allocator6* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedMoveRects(_First, _Last, _Dest, _Al, tag);
        }

        internal static unsafe CRectPlacement.TPos* UncheckedMovePositions(CRectPlacement.TPos* _First, CRectPlacement.TPos* _Last, CRectPlacement.TPos* _Dest, _Allocator_base2* _Al)
        {
            _Nonscalar_ptr_iterator_tag tag = default(_Nonscalar_ptr_iterator_tag);
            return UninitializedMovePositions(_First, _Last, _Dest, _Al, tag);
        }

        internal static unsafe void DestructRect(CRectPlacement.TRect* _Ptr)
        {
        }

        internal static unsafe void DestructPos(CRectPlacement.TPos* _Ptr)
        {
        }

        internal static unsafe void DestructPlacement(CRectPlacement* _Ptr)
        {
            DestroyPlacement(_Ptr);
        }

        internal static unsafe void DestructSubRect(RectPlacer.TSubRect* _Ptr)
        {
        }

        /// <summary>
        /// Bit 0 of flags decides whether the storage is also freed after DestroyPlacement. The
        /// pointer is returned either way.
        /// </summary>
        internal static unsafe void* DeletePlacement(CRectPlacement* self, uint flags)
        {
            DestroyPlacement(self);
            if ((flags & 1u) != 0u)
            {
                delete((void*)self);
            }

            return (void*)self;
        }

        internal static unsafe RectPlacer.TSubRect** PassSubRectPtr(RectPlacer.TSubRect** _Arg)
        {
            return _Arg;
        }

        internal static unsafe _SubRect_ptr_pair* MakeSubRectPtrPair(_SubRect_ptr_pair* self, RectPlacer.TSubRect** _Val1, RectPlacer.TSubRect** _Val2)
        {
            *(int*)self = *(int*)_Val1;
            *(int*)((byte*)self + 4) = *(int*)_Val2;
            return self;
        }

        internal static unsafe RectPlacer.TSubRect* PassSubRectArg(RectPlacer.TSubRect* _Arg)
        {
            return _Arg;
        }

        internal static unsafe CRectPlacement.TRect* PassRectArg(CRectPlacement.TRect* _Arg)
        {
            return _Arg;
        }

        /// <summary>
        /// Same flag rule as DeletePlacement, with DestroyRectPlacer run first.
        /// </summary>
        internal static unsafe void* DeleteRectPlacer(RectPlacer* self, uint flags)
        {
            DestroyRectPlacer(self);
            if ((flags & 1u) != 0u)
            {
                delete((void*)self);
            }

            return (void*)self;
        }

        /// <summary>
        /// A zeroed vector of 64-byte placements with no block, ready for PushBackPlacement.
        /// </summary>
        internal static unsafe _Container_base1* InitPlacementVector(_Container_base1* self)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        /// <summary>
        /// Defers to TidyPlacements, so every placement is destroyed before the block is freed.
        /// </summary>
        internal static unsafe void DestroyPlacements(_Container_base1* self)
        {
            TidyPlacements(self);
        }

        internal static unsafe _Vector_base40* InitSubRectVector(_Vector_base40* self)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        internal static unsafe void TidySubRects(_Vector_base40* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        /// <summary>
        /// Each 64-byte placement goes through DestroyPlacement in order before the block is freed.
        /// The rect, position and sub-rect vectors skip this step, and their element destroy
        /// helpers here are empty.
        /// </summary>
        internal static unsafe void TidyPlacements(_Container_base1* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                CRectPlacement* last = (CRectPlacement*)*(int*)((byte*)self + 4);
                CRectPlacement* current = (CRectPlacement*)*(int*)self;
                // This guard keeps the do-while from running DestroyPlacement on last when the
                // vector holds no placements.
                if (current != last)
                {
                    do
                    {
                        DestroyPlacement(current);
                        current = (CRectPlacement*)((byte*)current + 64);
                    }
                    while (current != last);
                }

                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        internal static unsafe _Vec_base_types1* InitPlacementVal(_Vec_base_types1* self, allocator12* _Al)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        internal static unsafe void DestroyPlacementVal(_Vec_base_types1* self)
        {
        }

        internal static unsafe allocator12* PlacementAllocator(allocator12* self)
        {
            return self;
        }

        internal static unsafe void DestroySubRects(_Vector_base40* self)
        {
            if (*(int*)self != 0)
            {
                OrphanAll((_Container_base0*)self);
                delete((void*)*(int*)self);
            }

            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
        }

        internal static unsafe _Vec_base_types12* InitSubRectVal(_Vec_base_types12* self, allocator2* _Al)
        {
            *(int*)self = 0;
            *(int*)((byte*)self + 4) = 0;
            *(int*)((byte*)self + 8) = 0;
            return self;
        }

        internal static unsafe void DestroySubRectVal(_Vec_base_types12* self)
        {
        }

        internal static unsafe allocator2* SubRectAllocator(allocator2* self)
        {
            return self;
        }

        /// <summary>
        /// uint.MaxValue marks that no DllMain reason is recorded. 1 and 0 are the Windows
        /// DLL_PROCESS_ATTACH and DLL_PROCESS_DETACH codes tested by the next two methods.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InDllMain()
        {
            return __native_dllmain_reason != uint.MaxValue;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InDllMainAttach()
        {
            return __native_dllmain_reason == 1u;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InDllMainDetach()
        {
            return __native_dllmain_reason == 0u;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InVcclrit()
        {
            return __native_vcclrit_reason != uint.MaxValue;
        }

        /// <summary>
        /// Returns true outside DllMain, true whenever __native_vcclrit_reason is set, and inside
        /// DllMain true only for reasons other than attach (1) and detach (0). Example: reason 2
        /// with no vcclrit reason gives true; reason 1 gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsLoaderLockSafe()
        {
            if (__native_dllmain_reason == uint.MaxValue)
            {
                return true;
            }

            if (__native_vcclrit_reason != uint.MaxValue)
            {
                return true;
            }

            return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
        }

        /// <summary>
        /// Pairs two exceptions: innerException is the failure that started cleanup, and
        /// nestedException is the one raised during it. Cleanup calls this from its catch block.
        /// </summary>
        internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
        {
            throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
        }

        internal static void ThrowModuleLoadException(string errorMessage)
        {
            throw new ModuleLoadException(errorMessage);
        }

        internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
        {
            throw new ModuleLoadException(errorMessage, innerException);
        }

        /// <summary>
        /// Adds handler to the module uninitializer, the same way InitializeUninitializer adds
        /// DomainUnload.
        /// </summary>
        internal static void RegisterModuleUninitializer(EventHandler handler)
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }

        /// <summary>
        /// Copies a Windows GUID field by field into the matching System.Guid arguments: a 32-bit
        /// value at offset 0, 16-bit values at 4 and 6, then eight single bytes from 8 to 15.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe Guid FromGUID(_GUID* guid)
        {
            return new Guid(*(uint*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
        }

        [SecuritySafeCritical]
        internal static unsafe int KeepAliveCallback(void* cookie)
        {
            GC.KeepAlive(int.MaxValue);
            return 0;
        }

        /// <summary>
        /// True while some start-up part is still owed: per-process work exists and
        /// PerProcessInitialized is false, or native work exists, NativeInitialized is false and
        /// __native_startup_state is still __uninitialized. UninitializeDefaultDomain clears these
        /// flags, after which this can report true again.
        /// </summary>
        [SecuritySafeCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool NeedsInitialization()
        {
            return (HasPerProcess() && !PerProcessInitialized) || (HasNative() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
        }

        /// <summary>
        /// Unload work is owed exactly when DefaultDomainEntered is set.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool NeedsUninitialization()
        {
            return DefaultDomainEntered;
        }

        /// <summary>
        /// Each Reset method here returns one field to its starting value. None of them takes the
        /// lock.
        /// </summary>
        internal static void ResetInitialized()
        {
            Initialized = 0;
        }

        internal static void ResetUninitialized()
        {
            Uninitialized = 0;
        }

        internal static void ResetIsDefaultDomain()
        {
            IsDefaultDomain = false;
        }

        internal static void ResetPerProcessState()
        {
            PerProcessState = Progress.State.NotStarted;
        }

        internal static void ResetNativeState()
        {
            NativeState = Progress.State.NotStarted;
        }

        internal static void ResetPerAppDomainState()
        {
            PerAppDomainState = Progress.State.NotStarted;
        }

        internal static void ResetVtableState()
        {
            VtableState = Progress.State.NotStarted;
        }

        /// <summary>
        /// The message is set before EnterDefaultDomain. If that call fails, GetGcRootTarget
        /// returns this text until another phase replaces it.
        /// </summary>
        [SecurityCritical]
        internal static unsafe void InitializeDefaultAppDomain(LanguageSupport* self)
        {
            SetGcRootTarget((gcroot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
            EnterDefaultDomain();
        }

        /// <summary>
        /// Sets this phase's failure message, then registers DomainUnload so that the exit
        /// callbacks run when the domain unloads.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void InitializeUninitializer(LanguageSupport* self)
        {
            SetGcRootTarget((gcroot*)self, "The C++ module failed to load during registration for the unload events.\n");
            EventHandler handler = new EventHandler(DomainUnload);
            ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }

        /// <summary>
        /// Runs the app-domain exit callbacks. Cleanup calls this after it decrements DomainCount.
        /// </summary>
        [SecurityCritical]
        internal static void UninitializeAppDomain()
        {
            _app_exit_callback();
        }

        /// <summary>
        /// Exit work for the default domain. It runs the process exit callbacks, then clears
        /// PerProcessInitialized and NativeInitialized so NeedsInitialization can report them as
        /// owed again. cookie is not read, and the result is always 0.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int UninitializeDefaultDomain(void* cookie)
        {
            _exit_callback();
            PerProcessInitialized = false;
            // _cexit runs only when NativeExitOwed is set and clears it, so a second call cannot
            // run _cexit again. Resetting __native_startup_state makes NeedsInitialization treat
            // native start-up as not begun.
            if (NativeExitOwed)
            {
                _cexit();
                __native_startup_state = __enative_startup_state.__uninitialized;
                NativeExitOwed = false;
            }

            NativeInitialized = false;
            return 0;
        }

        /// <summary>
        /// Has the EventHandler signature so that InitializeUninitializer can register it with
        /// ModuleUninitializer.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [PrePrepareMethod]
        internal static void DomainUnload(object source, EventArgs arguments)
        {
            // Initialized must be set, and the exchange lets only the first unload event for this
            // domain through. A repeated event therefore neither runs the exit callbacks twice nor
            // decrements DomainCount again.
            if (Initialized != 0 && Interlocked.Exchange(ref Uninitialized, 1) == 0)
            {
                // The decrement result decides the call to LeaveDefaultDomain, so only the domain
                // that brings DomainCount to zero runs it.
                bool lastDomain = Interlocked.Decrement(ref DomainCount) == 0;
                _app_exit_callback();
                if (lastDomain)
                {
                    LeaveDefaultDomain();
                }
            }
        }

        /// <summary>
        /// Undoes the domain count taken in InitializeLanguageSupport after a start-up failure. Any
        /// exception from the exit callbacks or from LeaveDefaultDomain is rethrown through
        /// ThrowNestedModuleLoadException, paired with the failure that caused the cleanup.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static unsafe void Cleanup(LanguageSupport* self, Exception innerException)
        {
            try
            {
                // Whether LeaveDefaultDomain runs is fixed by the decrement here, before the
                // app-domain exit callbacks run.
                bool lastDomain = Interlocked.Decrement(ref DomainCount) == 0;
                UninitializeAppDomain();
                if (lastDomain)
                {
                    LeaveDefaultDomain();
                }
            }
            catch (Exception nestedException)
            {
                ThrowNestedModuleLoadException(innerException, nestedException);
            }
        }

        /// <summary>
        /// The gcroot sits at the start of LanguageSupport, so the same pointer serves as both.
        /// </summary>
        [SecurityCritical]
        internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* self)
        {
            ConstructGcRoot((gcroot*)self);
            return self;
        }

        [SecurityCritical]
        internal static unsafe void DestroyLanguageSupport(LanguageSupport* self)
        {
            DestroyGcRoot((gcroot*)self);
        }

        /// <summary>
        /// Counts this domain, then calls RunStartupPhases. On any exception, the count is undone
        /// through Cleanup if it was taken. A ModuleLoadException is then thrown with the failure
        /// as its inner exception and, as its message, the text held in the GC handle, as set by
        /// the last phase that called SetGcRootTarget.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe void InitializeLanguageSupport(LanguageSupport* self)
        {
            // Set only together with the increment. The catch block reads it to decide whether a
            // decrement is owed.
            bool domainCounted = false;
            // Marks the start of a constrained execution region, so the runtime prepares the
            // following catch and finally code ahead of time.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                SetGcRootTarget((gcroot*)self, "The C++ module failed to load.\n");
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                }
                finally
                {
                    // The increment and the flag sit in a finally block, which a thread abort does
                    // not interrupt, so DomainCount and domainCounted stay in step.
                    Interlocked.Increment(ref DomainCount);
                    domainCounted = true;
                }

                // Each phase started from here can replace the message in the GC handle. The
                // exception thrown in the catch reports whichever text was set last.
                RunStartupPhases(self);
            }
            catch (Exception exception)
            {
                // Without this check, a failure before the increment would decrement DomainCount
                // for a domain that was never counted.
                if (domainCounted)
                {
                    Cleanup(self, exception);
                }

                throw new ModuleLoadException(GetGcRootTarget((gcroot*)self), exception);
            }
        }

        /// <summary>
        /// Allocates a normal GCHandle with no target and stores its address as a 32-bit int in the
        /// first slot of self, where the other gcroot helpers read it back. SetGcRootTarget
        /// supplies the target later.
        /// </summary>
        [SecuritySafeCritical]
        [DebuggerStepThrough]
        internal static unsafe gcroot* ConstructGcRoot(gcroot* self)
        {
            IntPtr handle = (IntPtr)GCHandle.Alloc(null);
            *(int*)self = (int)handle.ToPointer();
            return self;
        }

        /// <summary>
        /// Frees the handle, then zeroes the slot so the stored value no longer refers to the freed
        /// handle.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void DestroyGcRoot(gcroot* self)
        {
            IntPtr pointer = new IntPtr(*(int*)self);
            GCHandle handle = (GCHandle)pointer;
            handle.Free();
            *(int*)self = 0;
        }

        /// <summary>
        /// Replaces the handle's target with t and returns self, so the calls can be chained.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe gcroot* SetGcRootTarget(gcroot* self, string t)
        {
            IntPtr pointer = new IntPtr(*(int*)self);
            GCHandle handle = (GCHandle)pointer;
            handle.Target = t;
            return self;
        }

        /// <summary>
        /// The target is cast to string, so it must be a string or null. SetGcRootTarget only
        /// stores strings.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe string GetGcRootTarget(gcroot* self)
        {
            IntPtr pointer = new IntPtr(*(int*)self);
            GCHandle handle = (GCHandle)pointer;
            return (string)handle.Target;
        }

        /// <summary>
        /// Returns the GCHandle boxed, or null when LockHandle is null. The ValueType return type
        /// is what allows the null result.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe ValueType GetLockHandle()
        {
            if (LockHandle != null)
            {
                IntPtr pointer = new IntPtr(LockHandle);
                return (ValueType)GCHandle.FromIntPtr(pointer);
            }

            return null;
        }

        /// <summary>
        /// LockHandle is cleared first, then StoreLockObject stores value.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void ResetLockObject(object value)
        {
            LockHandle = null;
            StoreLockObject(value);
        }

        /// <summary>
        /// True when GetLockObject returns a non-null object. The Try lock methods and
        /// InitializeLock depend on this test.
        /// </summary>
        [SecuritySafeCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsLockInitialized()
        {
            return GetLockObject() != null;
        }

        /// <summary>
        /// The first call, or any call after the lock object is gone, creates a fresh object and
        /// restarts the count, so the count ends at 1. Later calls only add one: three calls give
        /// 3, and three ReleaseLockRef or ReleaseLock calls bring it back to 0 and free the handle.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void AddLockRef()
        {
            if (!IsLockInitialized())
            {
                LockHandle = null;
                StoreLockObject(new object());
                LockRefCount = 0;
            }

            LockRefCount = LockRefCount + 1;
        }

        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void ReleaseLockRef()
        {
            // FreeLockHandle runs only on the release that brings the count to exactly zero.
            LockRefCount = LockRefCount - 1;
            if (LockRefCount == 0)
            {
                FreeLockHandle();
            }
        }

        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void EnterLock()
        {
            // Neither EnterLock nor ExitLock checks for a lock. Monitor.Enter and Monitor.Exit
            // throw ArgumentNullException when GetLockObject() returns null, so use the Try forms
            // when the lock may be absent.
            Monitor.Enter(GetLockObject());
        }

        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void ExitLock()
        {
            Monitor.Exit(GetLockObject());
        }

        /// <summary>
        /// Returns whether Monitor.Enter ran, so the caller knows whether a matching TryExitLock is
        /// owed. With no lock object it returns false and enters nothing.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool TryEnterLock()
        {
            bool entered = false;
            if (IsLockInitialized())
            {
                Monitor.Enter(GetLockObject());
                entered = true;
            }

            return entered;
        }

        /// <summary>
        /// The mirror of TryEnterLock: it exits only when a lock object exists and reports whether
        /// it did.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool TryExitLock()
        {
            bool exited = false;
            if (IsLockInitialized())
            {
                Monitor.Exit(GetLockObject());
                exited = true;
            }

            return exited;
        }

        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InitializeLock()
        {
            // The result is read after the reference is added, so false means GetLockObject()
            // still returns null.
            AddLockRef();
            return IsLockInitialized();
        }

        /// <summary>
        /// Same steps as ReleaseLockRef: the handle is freed only when the count reaches exactly 0.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void ReleaseLock()
        {
            LockRefCount = LockRefCount - 1;
            if (LockRefCount == 0)
            {
                FreeLockHandle();
            }
        }

        /// <summary>
        /// Appends func to an exit list, given pointers to its size in entries and to its encoded
        /// end and begin fields. Returns 0 once func is stored and both pointers are re-encoded.
        /// Returns -1 for a null func, when no lock object exists, or when memory runs out; in
        /// those cases the list fields keep their previous values.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void*** __ponexitend_e, void*** __ponexitbegin_e)
        {
            // Stays null unless the append finishes. It is read after the lock is released to
            // choose the return value.
            delegate*<void> registered = null;
            if (func == null)
            {
                return -1;
            }

            // Without a lock object nothing is appended, and the function falls through to return
            // -1.
            if (TryEnterLock())
            {
                try
                {
                    try
                    {
                        // Both list pointers are stored encoded, so they are decoded before the
                        // byte span is measured or written.
                        void** begin = (void**)DecodePointer((void*)*__ponexitbegin_e);
                        void** end = (void**)DecodePointer((void*)*__ponexitend_e);
                        int usedBytes = (int)((byte*)end - (byte*)begin);
                        // The list is full when the entries in use, usedBytes / 4, reach the size.
                        // Example: size 32 with 128 bytes used gives 31 < 32, so the block grows.
                        // With 124 bytes used, 31 < 31 is false and the entry goes straight in.
                        if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
                        {
                            try
                            {
                                // Grows by the current byte size, capped at 2048 bytes. Example:
                                // 32 entries (128 bytes) become 256 bytes, and 600 entries (2400
                                // bytes) become 4448 bytes.
                                uint oldBytes = *__pexit_list_size * 4;
                                uint extraBytes;
                                if (oldBytes < 2048u)
                                {
                                    extraBytes = oldBytes;
                                }
                                else
                                {
                                    extraBytes = 2048u;
                                }

                                // ReAllocHGlobal may move the block, so end is rebuilt from the
                                // new base plus usedBytes before begin is replaced.
                                IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(oldBytes + extraBytes)));
                                end = (void**)((byte*)grown.ToPointer() + usedBytes);
                                begin = (void**)grown.ToPointer();
                                uint oldSize = *__pexit_list_size;
                                uint extraSize;
                                // The entry count grows by the same amount as the bytes, capped at
                                // 512 entries (2048 bytes). Example: 32 becomes 64, and 600
                                // becomes 1112.
                                if (512u < oldSize)
                                {
                                    extraSize = 512u;
                                }
                                else
                                {
                                    extraSize = oldSize;
                                }

                                *__pexit_list_size = oldSize + extraSize;
                            }
                            catch (OutOfMemoryException)
                            {
                                // If the larger reallocation runs out of memory, a smaller one is
                                // tried. An OutOfMemoryException from this attempt reaches the
                                // outer handler, and the function returns -1.
                                // The block gains 16 bytes, room for the four entries the count
                                // grows by.
                                IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)*__pexit_list_size * 4 + 16));
                                end = (void**)((byte*)grown.ToPointer() + ((byte*)end - (byte*)begin));
                                begin = (void**)grown.ToPointer();
                                *__pexit_list_size = *__pexit_list_size + 4;
                            }
                        }

                        *end = (void*)func;
                        // end moves one 4-byte slot past the new entry. The stored fields are
                        // re-encoded only after this write, so an exception before this point
                        // leaves them unchanged.
                        end = (void**)((byte*)end + 4);
                        registered = func;
                        *__ponexitbegin_e = (void**)EncodePointer(begin);
                        *__ponexitend_e = (void**)EncodePointer(end);
                    }
                    catch (OutOfMemoryException)
                    {
                    }
                }
                finally
                {
                    // Runs on every path out of the inner block, including a swallowed
                    // OutOfMemoryException, so the lock taken by TryEnterLock is released.
                    TryExitLock();
                }

                // registered is set only after the append, so it separates success from a
                // swallowed failure.
                if (registered != null)
                {
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Sets up the second exit list. The 128-byte block holds 32 four-byte entries, and begin
        /// and end get the same encoded value, which marks the list empty. Returns 1 only when
        /// InitializeLock finds a lock object; otherwise nothing is allocated and 0 is returned.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_m()
        {
            int result = 0;
            if (InitializeLock())
            {
                IntPtr block = Marshal.AllocHGlobal(128);
                __onexitbegin_m = (void**)EncodePointer(block.ToPointer());
                __onexitend_m = __onexitbegin_m;
                __exit_list_size = 32u;
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Same set-up for the app-domain list, but the result is 1 even when InitializeLock
        /// reports no lock object. In that case the three app-domain fields keep their previous
        /// values.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_app_domain()
        {
            if (InitializeLock())
            {
                IntPtr block = Marshal.AllocHGlobal(128);
                __onexitbegin_app_domain = (void**)EncodePointer(block.ToPointer());
                __onexitend_app_domain = __onexitbegin_app_domain;
                __exit_list_size_app_domain = 32u;
            }

            return 1;
        }

        /// <summary>
        /// typeof(ThisModule).Module is the module that holds this code, so the handle refers to
        /// this module.
        /// </summary>
        [DebuggerStepThrough]
        internal static ModuleHandle GetThisModuleHandle()
        {
            return typeof(ThisModule).Module.ModuleHandle;
        }

        /// <summary>
        /// Treats the pointer value as a metadata token, resolves it to a method of this module and
        /// returns that method's native entry point as a function pointer.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
        {
            ModuleHandle module = GetThisModuleHandle();
            RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
            IntPtr address = method.GetFunctionPointer();
            return (delegate*<void*>)address.ToPointer();
        }
    }
}
