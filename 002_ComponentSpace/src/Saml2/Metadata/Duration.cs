using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The duration class indicates how long the metadata can be cached.
	/// </summary>
	public class Duration
	{
		/// <summary>
		/// Construct an instance of a duration.
		/// </summary>
		public Duration()
		{
		}

		/// <summary>
		/// Construct an instance of a duration from a duration string.
		/// </summary>
		/// <param name="duration"></param>
		public Duration(string duration)
		{
			try
			{
				if (string.IsNullOrEmpty(duration))
					throw new SamlSerializationException("The duration string is empty.");

				int index = 0;

				if (duration[index] == '-')
				{
					Negative = true;
					index++;
				}

				if (duration[index] != 'P')
					throw new SamlSerializationException("The duration string must start with a P.");

				string[] durationParts = duration.Split('T');

				Regex yearRegEx = new Regex(@"[0-9]+(?=Y)");
				Match yearMatch = yearRegEx.Match(durationParts[0]);

				if (yearMatch.Success)
					Years = int.Parse(yearMatch.Value);

				Regex monthRegEx = new Regex(@"[0-9]+(?=M)");
				Match monthMatch = monthRegEx.Match(durationParts[0]);

				if (monthMatch.Success)
					Months = int.Parse(monthMatch.Value);

				Regex dayRegEx = new Regex(@"[0-9]+(?=D)");
				Match dayMatch = dayRegEx.Match(durationParts[0]);

				if (dayMatch.Success)
					Days = int.Parse(dayMatch.Value);

				if (durationParts.Length > 1)
				{
					Regex hourRegEx = new Regex(@"[0-9]+(?=H)");
					Match hourMatch = hourRegEx.Match(durationParts[1]);

					if (hourMatch.Success)
						Hours = int.Parse(hourMatch.Value);

					Regex minuteRegex = new Regex(@"[0-9]+(?=M)");
					Match minuteMatch = minuteRegex.Match(durationParts[1]);

					if (minuteMatch.Success)
						Minutes = int.Parse(minuteMatch.Value);

					Regex secondsRegex = new Regex(@"[0-9\.,]+(?=S)");
					Match secondsMatch = secondsRegex.Match(durationParts[1]);

					if (secondsMatch.Success)
					{
						var s = secondsMatch.Value;
						s = s.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
						s = s.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

						Seconds = Decimal.Parse(s);
					}
				}
			}
			catch (SamlException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SamlSerializationException("Failed to convert text to duration: " + duration, exception);
			}
		}

		/// <summary>
		/// Indicates whether this represents a negative duration.
		/// </summary>
		public bool Negative { get; set; }

		/// <summary>
		/// The optional number of years.
		/// </summary>
		public int Years { get; set; }

		/// <summary>
		/// The optional number of months.
		/// </summary>
		public int Months { get; set; }

		/// <summary>
		/// The optional number of days.
		/// </summary>
		public int Days { get; set; }

		/// <summary>
		/// The optional number of hours.
		/// </summary>
		public int Hours { get; set; }

		/// <summary>
		/// The optional number of minutes.
		/// </summary>
		public int Minutes { get; set; }

		/// <summary>
		/// The number of seconds.
		/// </summary>
		public decimal Seconds { get; set; }

		/// <summary>
		/// Gets the string representation.
		/// </summary>
		/// <returns>The string representation.</returns>
		public override string ToString()
		{
			StringBuilder duration = new StringBuilder();

			if (Negative)
				duration.Append("-");

			duration.Append("P");

			if (Years != 0)
				duration.Append($"{Years}Y");

			if (Months != 0)
				duration.Append($"{Months}M");

			if (Days != 0)
				duration.Append($"{Days}D");

			// Include the time part if there's any hours, minutes or seconds, or is empty.
			if (Hours != 0 || Minutes != 0 || Seconds != 0 || (Years == 0 && Months == 0 && Hours == 0))
				duration.Append("T");

			if (Hours != 0)
				duration.Append($"{Hours}H");

			if (Minutes != 0)
				duration.Append($"{Minutes}M");

			if (Seconds != 0 || (Years == 0 && Months == 0 && Hours == 0))
				duration.Append(Seconds.ToString(CultureInfo.InvariantCulture) + "S");

			return duration.ToString();
		}
	}
}
