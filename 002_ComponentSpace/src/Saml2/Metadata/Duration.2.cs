/*
 * Holds an XML Schema duration as separate sign, year, month, day, hour, minute and second fields.
 * It converts between those fields and text such as "P1Y2M3DT4H5M6.5S". The string constructor
 * splits the text at the first 'T' and pulls each number out with its own regular expression.
 * ToString rebuilds the text from the non-zero fields. The two are independent of each other and
 * share only the fields, which are not checked against each other or normalised.
 */
using System;
using System.Globalization;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a duration as described in the XML Schema specification.
	/// </summary>
	public class Duration
	{
		private bool negative;
		private int years;
		private int months;
		private int days;
		private int hours;
		private int minutes;
		private decimal seconds;

		/// <summary>
		/// Initializes a new instance of the <see cref="Duration"/> class.
		/// </summary>
		public Duration()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Duration"/> class.
		/// </summary>
		/// <param name="negative">True if negative; false otherwise.</param>
		/// <param name="years">The years.</param>
		/// <param name="months">The months.</param>
		/// <param name="days">The days.</param>
		/// <param name="hours">The hours.</param>
		/// <param name="minutes">The minutes.</param>
		/// <param name="seconds">The seconds.</param>
		public Duration(bool negative, int years, int months, int days, int hours, int minutes, decimal seconds)
		{
			this.negative = negative;
			this.years = years;
			this.months = months;
			this.days = days;
			this.hours = hours;
			this.minutes = minutes;
			this.seconds = seconds;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Duration"/> class.
		/// </summary>
		/// <param name="duration">The duration as text.</param>
		public Duration(string duration)
		{
			try
			{
				if (string.IsNullOrEmpty(duration))
				{
					throw new SAMLSerializationException("The duration string is empty.");
				}

				// A leading '-' sets the sign and moves the check for 'P' one character on. For
				// "-P1D", offset becomes 1, so duration[1] must be 'P'.
				int offset = 0;

				// For the input "-" alone, reading duration[1] throws IndexOutOfRangeException,
				// which the final catch wraps.
				if (duration[offset] == '-')
				{
					negative = true;
					offset++;
				}

				if (duration[offset] != 'P')
				{
					throw new SAMLSerializationException("The duration string must start with a P.");
				}

				// The split keeps the date part and the time part apart, so the 'M' in "PT5M" is
				// read as minutes and not as months. For "P1Y2MT3M", months is 2 and minutes is 3.
				string[] timeArray = duration.Split('T');

				System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[0-9]+(?=Y)");
				// Each pattern takes the first run of digits directly before its letter, and a
				// missing letter leaves the field at zero. For "P3D", years and months stay 0 and
				// days becomes 3.
				var match = regex.Match(timeArray[0]);

				if (match.Success)
				{
					// A number too large for an int makes int.Parse throw OverflowException, which
					// the final catch wraps with the input text.
					years = int.Parse(match.Value);
				}

				regex = new System.Text.RegularExpressions.Regex("[0-9]+(?=M)");
				match = regex.Match(timeArray[0]);

				if (match.Success)
				{
					months = int.Parse(match.Value);
				}

				regex = new System.Text.RegularExpressions.Regex("[0-9]+(?=D)");
				match = regex.Match(timeArray[0]);

				if (match.Success)
				{
					days = int.Parse(match.Value);
				}

				if (timeArray.Length > 1)
				{
					regex = new System.Text.RegularExpressions.Regex("[0-9]+(?=H)");
					match = regex.Match(timeArray[1]);

					if (match.Success)
					{
						hours = int.Parse(match.Value);
					}

					regex = new System.Text.RegularExpressions.Regex("[0-9]+(?=M)");
					match = regex.Match(timeArray[1]);

					if (match.Success)
					{
						minutes = int.Parse(match.Value);
					}

					regex = new System.Text.RegularExpressions.Regex(@"[0-9\.,]+(?=S)");
					match = regex.Match(timeArray[1]);

					if (match.Success)
					{
						// Both '.' and ',' are mapped to the current culture's decimal separator
						// so that decimal.Parse, which uses the current culture, accepts either
						// one. "PT1,5S" and "PT1.5S" both give 1.5.
						string secondsString = match.Value;
						secondsString = secondsString.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
						secondsString = secondsString.Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
						seconds = decimal.Parse(secondsString);
					}
				}
			}
			catch (SAMLException)
			{
				// A SAMLException passes through unchanged. Any other failure is wrapped with the
				// offending text.
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLSerializationException("Failed to convert text to duration: " + duration, exception);
			}
		}

		#region Properties

		/// <summary>
		/// Gets or sets whether the duration is negative.
		/// </summary>
		public bool Negative
		{
			get
			{
				return negative;
			}

			set
			{
				negative = value;
			}
		}

		/// <summary>
		/// Gets or sets the years.
		/// </summary>
		public int Years
		{
			get
			{
				return years;
			}

			set
			{
				years = value;
			}
		}

		/// <summary>
		/// Gets or sets the months.
		/// </summary>
		public int Months
		{
			get
			{
				return months;
			}

			set
			{
				months = value;
			}
		}

		/// <summary>
		/// Gets or sets the days.
		/// </summary>
		public int Days
		{
			get
			{
				return days;
			}

			set
			{
				days = value;
			}
		}

		/// <summary>
		/// Gets or sets the hours.
		/// </summary>
		public int Hours
		{
			get
			{
				return hours;
			}

			set
			{
				hours = value;
			}
		}

		/// <summary>
		/// Gets or sets the minutes.
		/// </summary>
		public int Minutes
		{
			get
			{
				return minutes;
			}

			set
			{
				minutes = value;
			}
		}

		/// <summary>
		/// Gets or sets the seconds.
		/// </summary>
		public decimal Seconds
		{
			get
			{
				return seconds;
			}

			set
			{
				seconds = value;
			}
		}

		#endregion

		/// <summary>
		/// Render the duration as a string.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

			if (negative)
			{
				stringBuilder.Append("-");
			}

			stringBuilder.Append("P");

			if (years != 0)
			{
				stringBuilder.AppendFormat("{0}Y", years);
			}

			if (months != 0)
			{
				stringBuilder.AppendFormat("{0}M", months);
			}

			if (days != 0)
			{
				stringBuilder.AppendFormat("{0}D", days);
			}

			// The 'T' marker is written when there is a time component, and also when years,
			// months and hours are all zero, so that seconds can follow. An all-zero duration
			// gives "PT0S", and a duration of 5 days gives "P5DT0S".
			if (hours != 0 || minutes != 0 || seconds != 0 || (years == 0 && months == 0 && hours == 0))
			{
				stringBuilder.Append("T");
			}

			if (hours != 0)
			{
				stringBuilder.AppendFormat("{0}H", hours);
			}

			if (minutes != 0)
			{
				stringBuilder.AppendFormat("{0}M", minutes);
			}

			// This is the same fallback as for 'T', which ensures that at least one component
			// follows the 'P'.
			if (seconds != 0 || (years == 0 && months == 0 && hours == 0))
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}S", seconds);
			}

			return stringBuilder.ToString();
		}
	}
}
