/*
 * Stand-in for MSVCR100.dll (the Windows C runtime) and KERNEL32.dll, which this module calls
 * through DllImport. It holds only the members the module calls: operator new and delete, the
 * container orphaning of a base without an iterator list, EncodePointer and DecodePointer,
 * _cexit and __ExceptionPtrCopy. src/RectPlacement.dll.config maps both DLL names to it.
 *
 * The module keeps every pointer in 4 bytes, so new hands out memory below 2 GiB only: one
 * region is reserved at a low address and cut into blocks of power-of-two sizes; delete puts a
 * block on the free list of its size.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#define REGION_SIZE (256u << 20)
#define REGION_LIMIT 0x80000000u
#define HEADER 8u
#define CLASSES 28

static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;
static char *region, *region_next, *region_end;
static void *free_lists[CLASSES];

static int reserve_region(void)
{
    void *p = mmap((void *)0x40000000, REGION_SIZE, PROT_READ | PROT_WRITE,
                   MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE, -1, 0);
#ifdef MAP_32BIT
    if (p != MAP_FAILED && (uintptr_t)p + REGION_SIZE > REGION_LIMIT) {
        munmap(p, REGION_SIZE);
        p = mmap(NULL, REGION_SIZE, PROT_READ | PROT_WRITE,
                 MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_32BIT, -1, 0);
    }
#endif
    if (p == MAP_FAILED || (uintptr_t)p + REGION_SIZE > REGION_LIMIT) {
        if (p != MAP_FAILED)
            munmap(p, REGION_SIZE);
        return 0;
    }
    region = region_next = p;
    region_end = region + REGION_SIZE;
    return 1;
}

/* operator new: a block of at least size bytes below 2 GiB, or null when none is left. */
void *new(uint32_t size)
{
    unsigned cls = 0;
    char *block = NULL;
    while (cls < CLASSES && (16u << cls) < size + HEADER)
        cls++;
    if (cls == CLASSES)
        return NULL;
    pthread_mutex_lock(&heap_lock);
    if (free_lists[cls] != NULL) {
        block = free_lists[cls];
        free_lists[cls] = *(void **)block;
    } else if ((region != NULL || reserve_region())
               && (size_t)(region_end - region_next) >= (16u << cls)) {
        block = region_next;
        region_next += 16u << cls;
    }
    pthread_mutex_unlock(&heap_lock);
    if (block == NULL)
        return NULL;
    *(uint32_t *)block = cls;
    return block + HEADER;
}

/* operator delete: gives the block back to the free list of its size; null is ignored. */
void delete(void *p)
{
    char *block;
    if (p == NULL)
        return;
    block = (char *)p - HEADER;
    pthread_mutex_lock(&heap_lock);
    {
        unsigned cls = *(uint32_t *)block;
        *(void **)block = free_lists[cls];
        free_lists[cls] = block;
    }
    pthread_mutex_unlock(&heap_lock);
}

/* _Container_base0::_Orphan_all: a base with no iterator list has nothing to orphan. */
void OrphanAll(void *container)
{
    (void)container;
}

static uintptr_t pointer_cookie(void)
{
    static uintptr_t cookie;
    if (cookie == 0)
        cookie = ((uintptr_t)getpid() << 16) ^ (uintptr_t)&cookie ^ 0x5a3c96e1u;
    return cookie;
}

void *EncodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ pointer_cookie());
}

void *DecodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ pointer_cookie());
}

/* The C runtime's exit work without ending the process: its streams are flushed. */
void _cexit(void)
{
    fflush(NULL);
}

/* Copies the 8-byte _Exception_ptr at src to dest. */
void __ExceptionPtrCopy(void *dest, const void *src)
{
    memcpy(dest, src, 8);
}
