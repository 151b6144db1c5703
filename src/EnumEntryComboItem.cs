namespace PvGUIDotNet
{
	/// <summary>
	/// Combo box entry of an enumeration: shows the entry's name and keeps its value and
	/// internal name.
	/// </summary>
	internal class EnumEntryComboItem
	{
		public EnumEntryComboItem( string aName, long aValue, string aValueString )
		{
			mName = aName;
			mValueInt = aValue;
			mValueString = aValueString;
		}

		public long ValueInt
		{
			get
			{
				return mValueInt;
			}
		}

		public string ValueString
		{
			get
			{
				return mValueString;
			}
		}

		public override string ToString()
		{
			return mName;
		}

		// -----

		private string mName;
		private long mValueInt;
		private string mValueString;
	}
}
