/*
 * Pairs an unsigned value with an optional suffix and builds display text from them, while Value
 * returns the bare number.
 */
namespace PvGUIDotNet
{
	internal class IntComboItem
	{
		public IntComboItem( uint aBaudRate )
		{
			mValue = aBaudRate;
		}

		public IntComboItem( uint aBaudRate, string aSuffix )
		{
			mValue = aBaudRate;
			mSuffix = aSuffix;
		}

		public IntComboItem( uint aBaudRate, string aSuffix, bool aHideValue )
		{
			mValue = aBaudRate;
			mSuffix = aSuffix;
			mHideValue = aHideValue;
		}

		public uint Value
		{
			get
			{
				return mValue;
			}
		}

		public override string ToString()
		{
			if ( mHideValue == true )
			{
				return mSuffix;
			}
			else
			{
				string lReturn = mValue.ToString();
				// The suffix defaults to empty, so without one the text is just the number; value
				// 5 with suffix "x" gives "5 x".
				if ( mSuffix.Length > 0 )
				{
					lReturn += " " + mSuffix;
				}

				return lReturn;
			}
		}

		// -----

		private uint mValue;
		private string mSuffix = "";
		private bool mHideValue = false;
	}
}
