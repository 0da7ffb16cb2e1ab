/*
 * Holds a device configuration: a native string for the config file, a node vector and a hash map,
 * along with the USB id values behind the getters and setters. setConfiguration replaces the
 * vector and raises a modified flag, which the Modified property reports once and then clears.
 * Dispose releases the vector and the hash through Module1.
 */
namespace parameters
{
using System;
using System.Runtime.InteropServices;

public unsafe class Parameters : IDisposable
{
    Native.NativeValue* configfile;
    Native.ConfigurationNode* configuration;
    Native.ConfigurationMap* configuration_map;
    uint myUsbVid;
    uint myUsbPid;
    uint myUsbPid_DBG;

    bool m_Modified;

    /* Type-specific member functions */
    private void ReleaseConfiguration()
    {
        // Destroys the vector and the hash, skipping null pointers. The fields are not cleared
        // afterwards, so the instance must not be used after Dispose(true).
        if (this.configuration != null)
        {
            Native.ConfigurationNode* node = this.configuration;
            if (node != null)
            {
                Module1.DestroyVector(node, 1);
            }
        }
        if (this.configuration_map != null)
        {
            Native.ConfigurationMap* map = this.configuration_map;
            if (map != null)
            {
                Module1.DestroyHash(map, 1);
            }
        }
    }

    /* Normal member functions */
    public void clear()
    {
        // Empties the vector and the hash without touching the USB ids or the modified flag.
        Module1.ClearVector(this.configuration);
        Module1.ClearHash((Native.ConfigurationMapBase*)this.configuration_map);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool fileOkay()
    {
        int okay;
        bool result;
        // True only when the config file string has at least one character.
        if (Module1.GetStringSize(this.configfile) > 0U)
        {
            okay = 1;
        }
        else
        {
            okay = 0;
        }
        result = (okay != 0);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool isEmpty()
    {
        return Module1.IsVectorEmpty(this.configuration);
    }

    public void setConfiguration(Native.ConfigurationNode* cfg)
    {
        // The vector is cleared before cfg is assigned into it, and the change is flagged for
        // Modified.
        Module1.ClearVector(this.configuration);
        Module1.AssignVector(this.configuration, cfg);
        this.m_Modified = true;
    }

    public uint getMyUsbPid()
    {
        return this.myUsbPid;
    }

    public uint getMyUsbVid()
    {
        return this.myUsbVid;
    }

    public void setMyUsbPid(uint usbPid)
    {
        this.myUsbPid = usbPid;
    }

    public void setMyUsbVid(uint usbVid)
    {
        this.myUsbVid = usbVid;
    }

    public uint getMyUsbPid_DBG()
    {
        return this.myUsbPid_DBG;
    }

    public void setMyUsbPid_DBG(uint usbPid_DBG)
    {
        this.myUsbPid_DBG = usbPid_DBG;
    }

    /// <summary>
    /// Read-and-clear: the first read after a change returns true and resets the flag, so a second
    /// read returns false.
    /// </summary>
    public bool Modified
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            bool result;
            if (this.m_Modified)
            {
                this.m_Modified = false;
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
    }

    /* Normal private member functions */
    private void copy2binEntry(ConfigEntry* src, ConfigEntryBin* dst)
    {
        // The name is read from the start of src and copied with its terminator into the first 64
        // bytes of dst, capped at 64. A 10-character name copies 11 bytes, and one of 63 or more
        // characters copies exactly 64.
        uint nameLength;
        if ((64u) < Module1.GetStringSize((Native.NativeValue*)src) + 1u)
        {
            nameLength = (64u);
        }
        else
        {
            nameLength = Module1.GetStringSize((Native.NativeValue*)src) + 1u;
        }
        Module1.memcpy(dst, Module1.GetStringData((Native.NativeValue*)src), nameLength);
        uint labelLength;
        if ((64u) < Module1.GetStringSize(&src->otherlevel.label) + 1u)
        {
            labelLength = (64u);
        }
        else
        {
            labelLength = Module1.GetStringSize(&src->otherlevel.label) + 1u;
        }
        // The label goes into the next 64 bytes under the same cap.
        Module1.memcpy((byte*)dst + 64, Module1.GetStringData(&src->otherlevel.label), labelLength);
        dst->startTime = src->startTime;
        dst->endTime = src->endTime;
        dst->looping = src->looping;
        dst->loop = src->loop;
        dst->fileType = src->fileType;
        dst->duration = src->duration;
        dst->col = src->col;
    }

    /* Type-specific Destructor */
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.ReleaseConfiguration(); // Cleanup
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
}
