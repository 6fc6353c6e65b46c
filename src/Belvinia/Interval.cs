using System;

namespace Belvinia
{
	/// <summary>
	/// Interval. Immutable
	/// </summary>
	public class Interval
	{
		private uint weeks;
		
		private uint days;
		
		private uint hours;
		
		private uint minutes;
		
		private uint seconds;
		
		/// <summary>
		/// At least one component must be non-zero, otherwise ArgumentException is thrown.
		/// </summary>
		public Interval (uint weeks, uint days, uint hours, uint minutes, uint seconds)
		{
			this.weeks = weeks;
			this.days = days;
			this.hours = hours;
			this.minutes = minutes;
			this.seconds = seconds;
			
			var sum = weeks + days + hours + minutes + seconds;
			if (sum == 0)
				throw new ArgumentException("Empty interval");
		}
		
		#region Accessors
		
		public uint Weeks {
			get { return weeks; }
		}
		
		public uint Days {
			get { return days; }
		}
		
		public uint Hours {
			get { return hours; }
		}
		
		public uint Minutes {
			get { return minutes; }
		}
		
		public uint Seconds {
			get { return seconds; }
		}
		
		#endregion

		public override string ToString ()
		{
			// All five units are always written, including zeros, e.g. 0w2d0h30m0s.
			return string.Format("{0}w{1}d{2}h{3}m{4}s", weeks, days, hours, minutes, seconds);
		}

		/// <summary>
		/// Parses number-unit pairs such as "1w2d" or "90m". A later repeat of a unit overwrites
		/// the earlier value.
		/// </summary>
		public static Interval fromString (string s) 
		{
			uint w = 0; uint d = 0; uint h = 0; uint m = 0; uint s2 = 0;

			// Check for empty string
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(s, string.Empty, null, false))
					throw new ArgumentException("String is null or empty");

			// Loop through whole string. Read the value first, then read the sign representing the value.
			uint value = 0;
			uint readValue;
			// Each step skips the digits read plus one unit character.
			for (uint i = 0; i < s.Length; i = i + readValue + 1)
			{
				readValue = readUint(s, i, out value);
				// Zero digits read means the text starts with a unit letter or a non-digit, which
				// is rejected.
				if (readValue == 0)
					throw new ArgumentException("Invalid interval format. Problem occured near char: " + i);

				// A trailing number with no unit, as in "5", makes this index equal to s.Length
				// and throws IndexOutOfRangeException.
				switch (s[(int)(i+readValue)])
				{
					case 'w': w = value; break;
					case 'd': d = value; break;
					case 'h': h = value; break;
					case 'm': m = value; break;
					case 's': s2 = value; break;
					default: throw new ArgumentException("Invalid interval format");
				}
			}

			// Zero values throughout, as in "0w0d", are rejected just as the constructor rejects
			// them.
			var sum = w + d + h + m + s2;
			if (sum == 0)
			    throw new ArgumentException ("Empty interval");

			return new Interval (w, d, h, m, s2);
		}

		/// <summary>
		/// Reads the unsigned integer from given string at specified index. Must not cause indexOutOfRange
		/// </summary>
		/// <returns>How many chars were read.</returns>
		/// <param name="s">S.</param>
		/// <param name="startIndex">Start index.</param>
		/// <param name="value">Parsed value.</param>
		private static uint readUint(string s, uint startIndex, out uint value)
		{
			var i = startIndex;
			for ( ; i < s.Length; i++)
			{
				if (!Char.IsDigit(s[(int)i]))
					break;
			}

			var count = i - startIndex;
			// TryParse leaves value at 0 on overflow, e.g. for more than ten digits, so such input
			// silently reads as zero.
			uint.TryParse(s.Substring((int)startIndex, (int)count), out value);
			return count;
		}
	}
}
