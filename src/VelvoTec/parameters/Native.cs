/*
 * Wraps the native configuration containers and the Module1 helpers that manage their memory: a
 * string is a pointer and a length, a vector points at count ConfigEntry records, and a map is a
 * bucket block with a count. Blocks come from AllocateBlock and go back through FreeMemoryBlock.
 * Each entry owns its name and label strings, so copying a vector copies those strings, and
 * clearing it frees them before the array.
 */
using System;
using System.Runtime.InteropServices;

// The native containers of the C++ configuration: a string, a vector of entries and a hash map.
namespace Native
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeValue
    {
        public sbyte* data;
        /// <summary>
        /// Length without a terminator; AssignString sets it from strlen and allocates one byte
        /// more.
        /// </summary>
        public uint size;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ConfigurationNode
    {
        /// <summary>
        /// Array of count entries from AllocateBlock; ClearVector sets it back to null.
        /// </summary>
        public ConfigEntry* first;
        public int count;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ConfigurationMapBase
    {
        public void* buckets;
        public int count;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigurationMap
    {
        public ConfigurationMapBase map;
    }
}

[StructLayout(LayoutKind.Sequential)]
public struct ConfigLevel
{
    public Native.NativeValue label;
}

// One configuration entry: its name, then its level's label and its values.
[StructLayout(LayoutKind.Sequential)]
public struct ConfigEntry
{
    public Native.NativeValue name;
    public ConfigLevel otherlevel;
    public int startTime;
    public int endTime;
    public int looping;
    public int loop;
    public int fileType;
    public int duration;
    public int col;
}

// The same entry with its strings inline (64 bytes each).
[StructLayout(LayoutKind.Sequential)]
public unsafe struct ConfigEntryBin
{
    public fixed sbyte name[64];
    public fixed sbyte label[64];
    public int startTime;
    public int endTime;
    public int looping;
    public int loop;
    public int fileType;
    public int duration;
    public int col;
}

unsafe internal partial class Module1
{
    internal static uint GetStringSize(Native.NativeValue* s) { return s == null ? 0u : s->size; }

    internal static sbyte* GetStringData(Native.NativeValue* s) { return s->data; }

    /// <summary>
    /// Frees any string the value already holds before allocating the new one, so a value must
    /// never share its data with another value.
    /// </summary>
    internal static void AssignString(Native.NativeValue* s, sbyte* text)
    {
        if (s->data != null)
            FreeMemoryBlock(s->data);
        s->size = strlen(text);
        s->data = (sbyte*)AllocateBlock(s->size + 1);
        memcpy(s->data, text, s->size);
    }

    internal static bool IsVectorEmpty(Native.ConfigurationNode* v) { return v == null || v->count == 0; }

    /// <summary>
    /// Frees both strings of every entry, then the array, and resets the vector to null and 0 so
    /// that a second call returns at once.
    /// </summary>
    internal static void ClearVector(Native.ConfigurationNode* v)
    {
        if (v == null || v->first == null)
            return;
        for (int i = 0; i < v->count; i++)
        {
            if (v->first[i].name.data != null) FreeMemoryBlock(v->first[i].name.data);
            if (v->first[i].otherlevel.label.data != null) FreeMemoryBlock(v->first[i].otherlevel.label.data);
        }
        FreeMemoryBlock(v->first);
        v->first = null;
        v->count = 0;
    }

    /// <summary>
    /// Deep copy: dst gets a fresh array of src-&gt;count entries and its own copy of each name and
    /// label.
    /// </summary>
    internal static void AssignVector(Native.ConfigurationNode* dst, Native.ConfigurationNode* src)
    {
        if (dst == null || src == null)
            return;
        dst->count = src->count;
        dst->first = (ConfigEntry*)AllocateBlock((uint)(src->count * sizeof(ConfigEntry)));
        for (int i = 0; i < src->count; i++)
        {
            dst->first[i] = src->first[i];
            // The struct copy above left dst pointing at src's strings; nulling them stops
            // AssignString from freeing src's strings.
            dst->first[i].name.data = null;
            dst->first[i].otherlevel.label.data = null;
            if (src->first[i].name.data != null) AssignString(&dst->first[i].name, src->first[i].name.data);
            if (src->first[i].otherlevel.label.data != null) AssignString(&dst->first[i].otherlevel.label, src->first[i].otherlevel.label.data);
        }
    }

    /// <summary>
    /// Frees the node itself after its contents, so v must have come from AllocateBlock.
    /// </summary>
    internal static void DestroyVector(Native.ConfigurationNode* v, int count)
    {
        ClearVector(v);
        FreeMemoryBlock(v);
    }

    /// <summary>
    /// Frees the bucket block as a single allocation and leaves the map empty.
    /// </summary>
    internal static void ClearHash(Native.ConfigurationMapBase* m)
    {
        if (m == null)
            return;
        if (m->buckets != null)
            FreeMemoryBlock(m->buckets);
        m->buckets = null;
        m->count = 0;
    }

    internal static void DestroyHash(Native.ConfigurationMap* m, int count)
    {
        ClearHash(&m->map);
        FreeMemoryBlock(m);
    }
}
