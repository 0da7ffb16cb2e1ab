/*
 * Holds one device parameter: its name, description, group, subgroup, address, UI type, byte
 * count, value text, and a flag telling whether the value is current. Every field is reachable
 * through a read-write property. Dispose runs Cleanup, which has an empty body.
 */
namespace ct_device;

using System;

public class RandomAccessParameter : IDisposable
{
	private string m_Name;

	private string m_Description;

	private string m_Group;

	private string m_SubGroup;

	private ushort m_Address;

	private ushort m_UIType;

	private ushort m_NbBytes;

	private string m_Value;

	private bool m_UpToDate;

	public RandomAccessParameter(string p_Name, string p_Description, string p_Group, string SubGroup, ushort p_Address, ushort p_UIType, ushort p_NbBytes, string p_Value)
	{
		this.m_Name = p_Name;
		this.m_Description = p_Description;
		this.m_Group = p_Group;
		this.m_SubGroup = SubGroup;
		this.m_Address = p_Address;
		this.m_UIType = p_UIType;
		this.m_NbBytes = p_NbBytes;
		this.m_Value = p_Value;
		// Both constructors start with the value marked as not up to date.
		this.m_UpToDate = false;
	}

	/// <summary>
	/// The defaults are a UI type of 1 and a byte count of 2, with empty strings everywhere else.
	/// </summary>
	public RandomAccessParameter()
	{
		this.m_Name = "";
		this.m_Description = "";
		this.m_Group = "";
		this.m_SubGroup = "";
		this.m_Address = 0;
		this.m_UIType = 1;
		this.m_NbBytes = 2;
		this.m_Value = "";
		this.m_UpToDate = false;
	}

	private void Cleanup()
	{
	}

	public string Name
	{
		get
		{
			return this.m_Name;
		}
		set
		{
			this.m_Name = value;
		}
	}

	public string Description
	{
		get
		{
			return this.m_Description;
		}
		set
		{
			this.m_Description = value;
		}
	}

	public string Group
	{
		get
		{
			return this.m_Group;
		}
		set
		{
			this.m_Group = value;
		}
	}

	public string SubGroup
	{
		get
		{
			return this.m_SubGroup;
		}
		set
		{
			this.m_SubGroup = value;
		}
	}

	/// <summary>
	/// The value is exposed as uint but stored as ushort. The setter keeps only the low 16 bits, so
	/// 74565 (0x12345) is stored as 9029 (0x2345).
	/// </summary>
	public uint Address
	{
		get
		{
			return this.m_Address;
		}
		set
		{
			this.m_Address = (ushort)value;
		}
	}

	public ushort UIType
	{
		get
		{
			return this.m_UIType;
		}
		set
		{
			this.m_UIType = value;
		}
	}

	public ushort NbBytes
	{
		get
		{
			return this.m_NbBytes;
		}
		set
		{
			this.m_NbBytes = value;
		}
	}

	public string Value
	{
		get
		{
			return this.m_Value;
		}
		set
		{
			this.m_Value = value;
		}
	}

	public bool UpToDate
	{
		get
		{
			return this.m_UpToDate;
		}
		set
		{
			this.m_UpToDate = value;
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
            this.Cleanup();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
