using System;
using System.Linq;

namespace PvGUIDotNet
{
	/// <summary>
	/// Decides per frame whether to redraw so the shown interval average converges on
	/// 1000/targetFPS ms, using a 60-entry ring of display intervals.
	/// </summary>
	internal class FPSStabilizer
	{
		public FPSStabilizer()
		{
			Reset();
		}

		public double Average
		{
			get
			{
				return mAvg;
			}
		}

		public bool IsTimeToDisplay( int aTargetFPS )
		{
			// Ticks are 100 ns, so dividing by 10000 gives milliseconds.
			long lNow = DateTime.Now.Ticks/10000;

			bool lFirstTime = false;
			// Zero marks "nothing shown yet", so the first frame is always displayed.
			if ( mLast == 0 )
			{
				lFirstTime = true;
				mLast = lNow;
			}

			long lDelta = lNow - mLast;

			// Find out how far we are off from the desired target for the original average as well as if we were to log it
			double lDesired = 1000.0/aTargetFPS;

			// With fewer than four logged intervals the average is too noisy, so only the plain
			// interval test applies.
			if ( ( mFull == true ) || ( mHead >= 4 ) )
			{
				// If we have more than just a handful of data points, then we can evaluate what the future
				// generated average would be
				double lPresent = ( double )mSum/mCount;
				double lFuture = ( double )( mSum + lDelta )/( mCount + 1 );
				double lPresentDistance = Math.Abs( lDesired - lPresent );
				double lFutureDistance = Math.Abs( lDesired - lFuture );

				bool lGettingCloser = lFutureDistance < lPresentDistance;
				// Measured against the previous skipped frame's distance; waiting further would
				// only drift away, so show now.
				bool lGettingFurther = lFutureDistance > mLastDistance;
				bool lPastDesired = lDelta >= lDesired;

				if ( ( lGettingCloser == true ) || ( lGettingFurther == true ) || ( lPastDesired == true ) )
				{
					// Ok, the future is worse off, or we're now better off or we're past our target interval

					mLastDistance = double.MaxValue;
					Log( lNow );
					return true;
				}
				else
				{
					mLastDistance = lFutureDistance;
				}
			}
			else
			{
				if ( ( lDelta >= lDesired ) || ( lFirstTime == true ) )
				{
					Log( lNow );
					return true;
				}
			}

			return false;
		}

		private long GetAvg()
		{
			return ( long )( mAvg + 0.5 );
		}

		public void Reset()
		{
			mSum = 0;
			mCount = 0;
			mHead = 0;
			mFull = false;
			mLast = 0;
			mAvg = 0;
			mLastDistance = double.MaxValue;
		}

		// -----

		private void Log( long aNow )
		{
			// Once the ring is full, the oldest interval leaves the sum before being overwritten.
			if ( mFull == true )
			{
				mSum -= mTimes[ mHead ];
			}

			mTimes[ mHead ] = aNow - mLast;

			mSum += mTimes[ mHead ];

			mHead++;
			mHead %= DEPTH;

			if ( mHead == 0 )
			{
				mFull = true;
			}

			mCount = ( mFull == true ) ? DEPTH : mHead;

			// Converts mean interval to rate, e.g. sum 1000 ms over 30 intervals gives 30 FPS.
			mAvg = 1000.0/((( double )mSum)/mCount );
			mLast = aNow;
		}

		// -----

		private const int DEPTH = 60;

		private long[] mTimes = new long[ DEPTH ];
		private long mLast;
		private long mSum;
		private long mCount;
		private long mHead;
		private bool mFull;
		private double mAvg;
		private double mLastDistance;
	}
}
