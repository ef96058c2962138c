/*
 * Carries one build time stamp on an assembly, built either from six calendar fields or from a
 * string that DateTime.Parse reads, and returns it through TimeStamp.
 */
using System;

namespace CalteBex.MSVSP.Core
{
	/// <summary>
	/// Assembly attribute holding the build time stamp.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false, Inherited=false)]
	public class BuildDateAttribute : Attribute
	{
		private DateTime m_TimeStamp = DateTime.MinValue;

		public BuildDateAttribute(int year, int month, int day, int hour, int minute, int second) 
		{
			// Fields outside calendar range throw ArgumentOutOfRangeException.
			m_TimeStamp = new DateTime(year, month, day, hour, minute, second);
		}

		public BuildDateAttribute(string now)
		{
			m_TimeStamp = DateTime.Parse(now);
		}

		public DateTime TimeStamp {
			get {
				return m_TimeStamp;
			}
		}
	}
}
