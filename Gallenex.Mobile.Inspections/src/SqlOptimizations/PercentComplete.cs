/*
 * Computes how complete a checksheet is as an integer percentage, using three raw SQL counts over
 * its indicator readings.
 */
using Gallenex.Mobile.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.SqlOptimizations
{
	public static class PercentComplete
	{

		/// <summary>
		/// The denominator is every reading on the checksheet.
		/// </summary>
		private static readonly string _totalQuery = @"
SELECT COUNT(*) 
   FROM IndicatorReading 
   WHERE CollectedOnChecksheetId = ?
";

		/// <summary>
		/// A reading with a NULL or 0 multiple-points flag counts as entered if it has a value or a
		/// state, or if its asset is marked unavailable.
		/// </summary>
		private static readonly string _enteredRegularQuery = @"
SELECT COUNT(*) 
   FROM IndicatorReading 
   WHERE CollectedOnChecksheetId = ? AND
      COALESCE(HasMultipleMeasurementPoints,0) = 0 AND
      (ValueCollected IS NOT NULL OR
       CurrentStateId IS NOT NULL OR
       AssetUnavailable = 1)
";

		/// <summary>
		/// A multi-point reading counts as entered if its asset is unavailable. It also counts when
		/// its filled points reach the indicator's minimum and no mandatory point is empty. The
		/// minimum is 1 when it is null or no indicator matches.
		/// </summary>
		private static readonly string _enteredMmpQuery = @"
SELECT COUNT(*) 
   FROM IndicatorReading IR LEFT OUTER JOIN Indicator I ON IR.IndicatorToReadId = I.UniversalID
   WHERE IR.CollectedOnChecksheetId = ? AND
       IR.HasMultipleMeasurementPoints = 1 AND
      (IR.AssetUnavailable = 1 OR
       ((SELECT COUNT(*) 
            FROM MeasurementPointReading MPR
            WHERE MPR.IndicatorReadingId = IR.UniversalID AND
                  (MPR.ValueCollected IS NOT NULL OR
                   MPR.StateId IS NOT NULL)
        ) >= COALESCE(I.MeasurementPointsMinReadings, 1) AND
        (SELECT COUNT(*) 
            FROM MeasurementPointReading MPR2
            WHERE MPR2.IndicatorReadingId = IR.UniversalID AND
                  MPR2.Mandatory = 1 AND
                  MPR2.ValueCollected IS NULL AND
                  MPR2.StateId IS NULL
        ) = 0
       )
      )
";
		public static async Task<int> Calculate(ISQLiteInstance sql, Guid checksheetID)
		{
			var total = await sql.ExecuteScalarAsync<int>(_totalQuery, checksheetID);
			// With no readings the result is 0, which also avoids a division by zero.
			if(total == 0) return total;
			var enteredRegular = await sql.ExecuteScalarAsync<int>(_enteredRegularQuery, checksheetID);
			var enteredMmp = await sql.ExecuteScalarAsync<int>(_enteredMmpQuery, checksheetID);
			var entered = enteredRegular + enteredMmp;
			// Integer division truncates: 149 of 150 gives 99, and 1 of 150 gives 0.
			var result = (entered * 100) / total;
			// Any progress at all is raised to at least 1.
			if(result == 0 && entered > 0) result = 1;

			return result;
		}
	}
}
