/*
 * Measures milliseconds since the last Touch, which construction also performs, via
 * Environment.TickCount.
 */
using System;
namespace NorreMex.App.ElteLin
{
	public class AgeKeeper
	{
		protected int m_lastAccess;
		public AgeKeeper()
		{
			Touch();
		}

		public void Touch()
		{
			m_lastAccess = Environment.TickCount;
		}

		public bool IsExpired( int maxAge )
		{
			int currAge = Environment.TickCount - m_lastAccess;
			// An age equal to maxAge already counts as expired.
			return maxAge <= currAge;
		}

		public int GetAge()
		{
			return Environment.TickCount - m_lastAccess;
		}
	}
}
