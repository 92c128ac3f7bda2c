/*
 * Checks the inspections model's rules without any UI: which state a value falls in, lower
 * cumulative readings, point aggregation, percent complete, the XML upload contract and storage
 * with children in SQLite. The static constructor registers a Settings with a current employee in
 * the FreshIOC container before any test runs, which the readings use when they stamp an entry.
 * Objects are passed through Live before their values are set, since a reading still loading would
 * not run these rules. The numeric indicator has three states: below 20 and above 80 in alarm, 20
 * to 80 normal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using FreshMvvm;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;
using SQLite;
using SQLiteNetExtensions.Extensions;
using Xunit;
using Image = Gallenex.Mobile.Inspections.Model.Image;

namespace Gallenex.Mobile.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A single employee for all tests, so CollectedBy can be checked by reference.
        /// </summary>
        static readonly Employee Inspector = new Employee { UniversalID = Guid.NewGuid() };

        static ModelTests() => FreshIOC.Container.Register(new Settings { CurrentEmployee = Inspector });

        /// <summary>New model objects start loading, as the app's own do until it calls StopLoading.</summary>
        static T Live<T>(T item) where T : Persistent
        {
            item.StopLoading();
            return item;
        }

        /// <summary>
        /// A null limit leaves that side of the range open.
        /// </summary>
        static IndicatorState State(IndicatorState.StatePosition position, double? lower, double? upper, bool alarm) =>
            new IndicatorState { UniversalID = Guid.NewGuid(), Position = position, RangeLowerLimit = lower, RangeUpperLimit = upper, Alarm = alarm };

        static Indicator Numeric() => new Indicator
        {
            UniversalID = Guid.NewGuid(),
            TypeOfValueMeasured = Indicator.MeasurementValueType.Numeric,
            IndicatorStates = new List<IndicatorState>
            {
                State(IndicatorState.StatePosition.Bottom, null, 20, true),
                State(IndicatorState.StatePosition.Middle, 20, 80, false),
                State(IndicatorState.StatePosition.Top, 80, null, true),
            }
        };

        [Fact]
        public void A_value_picks_the_matching_state_and_stamps_the_entry()
        {
            var indicator = Numeric();
            var reading = Live(new IndicatorReading { IndicatorToRead = indicator });

            reading.ValueCollected = 50;
            // 50 lies in the 20 to 80 range, so the middle state is picked and the entry is
            // stamped with the current employee and a time.
            Assert.Same(indicator.IndicatorStates[1], reading.CurrentState);
            Assert.Same(Inspector, reading.CollectedBy);
            Assert.NotNull(reading.DateAndTimeCollected);

            reading.ValueCollected = 95;
            // 95 is above 80, so the top state, which is in alarm.
            Assert.Same(indicator.IndicatorStates[2], reading.CurrentState);
            Assert.True(reading.CurrentStateInAlarm);

            // Clearing the value also clears the state and the stamp.
            reading.ValueCollected = null;
            Assert.Null(reading.CurrentState);
            Assert.Null(reading.CollectedBy);
            Assert.Null(reading.DateAndTimeCollected);
        }

        [Fact]
        public void A_cumulative_value_below_the_meter_is_a_lower_reading_needing_a_reason()
        {
            var meter = new Indicator
            {
                TypeOfValueMeasured = Indicator.MeasurementValueType.Cumulative,
                CumulativeMeasuredAs = Indicator.ReadingType.Accumulation,
                MeterReading = 1200
            };
            var reading = Live(new IndicatorReading { IndicatorToRead = meter });

            // 1150 is below the meter's 1200, so the reading is lower and needs a reason, which
            // starts as NotSpecified and is not valid.
            reading.ValueCollected = 1150;
            Assert.True(reading.LowerCumulativeReading);
            Assert.Equal(IndicatorReading.LowerReadingReason.NotSpecified, reading.ReasonForLowerReading);
            Assert.False(reading.ReasonForLowerReadingValid);
            reading.ReasonForLowerReading = IndicatorReading.LowerReadingReason.PreviousReadingIncorrect;
            Assert.True(reading.ReasonForLowerReadingValid);

            // 1300 is above the meter, so the flag goes and the reason becomes null.
            reading.ValueCollected = 1300;
            Assert.False(reading.LowerCumulativeReading);
            Assert.Null(reading.ReasonForLowerReading);
        }

        [Theory]
        [InlineData(Indicator.MeasurementPointAggregationMethod.evSum, 10.0)]
        [InlineData(Indicator.MeasurementPointAggregationMethod.evAverage, 2.5)]
        [InlineData(Indicator.MeasurementPointAggregationMethod.evMedian, 2.5)]
        [InlineData(Indicator.MeasurementPointAggregationMethod.evMaximum, 4.0)]
        [InlineData(Indicator.MeasurementPointAggregationMethod.evMinimum, 1.0)]
        public void Measurement_points_aggregate_into_the_reading(Indicator.MeasurementPointAggregationMethod method, double expected)
        {
            var indicator = Numeric();
            indicator.HasMultipleMeasurementPoints = true;
            indicator.AggregationMethod = method;
            // Values 3, 1, 4 and 2: sum 10, average 2.5, median of 1, 2, 3, 4 is (2 + 3) / 2 =
            // 2.5, maximum 4, minimum 1.
            var reading = Live(new IndicatorReading
            {
                IndicatorToRead = indicator,
                MeasurementPointReadings = new[] { 3.0, 1, 4, 2 }.Select(v => new MeasurementPointReading { ValueCollected = v }).ToList()
            });

            // UpdateEntryInfo works out the aggregate from the points into ValueCollected.
            reading.UpdateEntryInfo();

            Assert.Equal(expected, reading.ValueCollected);
            Assert.True(reading.ReadingEntered);
        }

        [Fact]
        public void Percent_complete_counts_entered_and_unavailable_readings_but_not_missing_notes()
        {
            var noteNeeded = new IndicatorState { CollectorsNoteMandatory = true };
            // Seven readings: two entered, one needing a note and having it, one unavailable, one
            // needing a note without it and two untouched.
            var readings = Enumerable.Range(0, 7).Select(_ => new IndicatorReading()).ToList();
            readings[0].CurrentState = new IndicatorState();
            readings[1].CurrentState = new IndicatorState();
            readings[2].CurrentState = noteNeeded;
            readings[2].Notes = "checked";
            readings[3].AssetUnavailable = true;
            readings[4].CurrentState = noteNeeded;
            var checksheet = new CheckSheet { Readings = readings };

            // Four of seven count, 57.1%, which gives 57; the reading without its note is not
            // counted.
            Assert.Equal(57, checksheet.CalculatePercentComplete());
            // An empty checksheet gives 0.
            Assert.Equal(0, new CheckSheet { Readings = new List<IndicatorReading>() }.CalculatePercentComplete());
            // One of 150 is 0.67%, which gives 1, not 0.
            Assert.Equal(1, new CheckSheet { Readings = Enumerable.Range(0, 150).Select(i => new IndicatorReading { AssetUnavailable = i == 0 }).ToList() }.CalculatePercentComplete());
            // a reading both entered and unavailable counts once
            Assert.Equal(100, new CheckSheet { Readings = new List<IndicatorReading> { new IndicatorReading { CurrentState = new IndicatorState(), AssetUnavailable = true }, new IndicatorReading { AssetUnavailable = true } } }.CalculatePercentComplete());
        }

        [Fact]
        public void A_reading_serialises_to_the_upload_contract()
        {
            var reading = Live(new IndicatorReading { UniversalID = Guid.NewGuid(), IndicatorToRead = Numeric(), UOMIdentifier = "bar", Notes = "ok" });
            // 42 falls in the middle state, whose ID must appear in the XML.
            reading.ValueCollected = 42;

            var stream = new MemoryStream();
            new DataContractSerializer(typeof(IndicatorReading)).WriteObject(stream, reading);
            stream.Position = 0;
            var root = XDocument.Load(stream).Root;

            // The root element carries the contract's name, not the class name.
            Assert.Equal("DotNetIndicatorReading", root.Name.LocalName);
            Assert.Equal("42", root.Element("ValueCollectedQuantity")?.Value);
            Assert.Equal("bar", root.Element("ValueCollectedUnit")?.Value);
            // The time goes out in UTC to the second with a Z suffix.
            Assert.Equal(reading.DateAndTimeCollected.Value.ToString("yyyy-MM-ddTHH:mm:ssZ"), root.Element("DateAndTimeCollected")?.Element("Standard")?.Value);
            Assert.Equal(reading.CurrentState.UniversalID.ToString(), root.Element("CurrentState")?.Element("UniversalID")?.Value);
            // The unavailable flag is left out while the reading is available.
            Assert.Null(root.Element("AssetUnavailableForReading"));
        }

        [Fact]
        public void A_checksheet_is_stored_with_its_children_and_read_back_whole()
        {
            // An in-memory database, so nothing is written to disk.
            using var db = new SQLiteConnection(":memory:");
            // A table is made for every concrete, non-generic type marked with TableAttribute in
            // the two model assemblies.
            foreach (var type in typeof(CheckSheet).Assembly.GetTypes().Concat(typeof(Employee).Assembly.GetTypes())
                         .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && t.IsDefined(typeof(TableAttribute), false)))
                db.CreateTable(type);

            var indicator = Numeric();
            var checksheet = new CheckSheet { UniversalID = Guid.NewGuid(), Readings = new List<IndicatorReading>() };
            for (var i = 0; i < 2; i++)
            {
                var reading = Live(new IndicatorReading { UniversalID = Guid.NewGuid(), IndicatorToRead = indicator, Sequence = i });
                // Values 10 and 90: the second lies above 80 and takes the top state.
                reading.ValueCollected = 10 + i * 80;
                reading.Photos = new ObservableCollection<Image> { new Image { UniversalID = Guid.NewGuid(), FileName = $"photo{i}.jpg" } };
                checksheet.Readings.Add(reading);
            }
            // The recursive write also stores the readings, their photos, the indicator and its
            // states.
            db.InsertOrReplaceWithChildren(checksheet, recursive: true);

            var back = db.FindWithChildren<CheckSheet>(checksheet.UniversalID, recursive: true);

            Assert.Equal(2, back.Readings.Count);
            var second = back.Readings.Single(r => r.Sequence == 1);
            Assert.Equal(90, second.ValueCollected);
            Assert.Equal(indicator.IndicatorStates[2].UniversalID, second.CurrentState?.UniversalID);
            Assert.Equal(80, second.CurrentState.RangeLowerLimit);
            // PhotoName is the file name without its extension.
            Assert.Equal("photo1", Assert.Single(second.Photos).PhotoName);
            Assert.Equal(indicator.UniversalID, second.IndicatorToRead?.UniversalID);

            checksheet.Readings.RemoveAt(0);
            // After the first reading is removed in memory, updating the children leaves one
            // reading linked to the checksheet.
            db.UpdateWithChildren(checksheet);
            Assert.Single(db.FindWithChildren<CheckSheet>(checksheet.UniversalID).Readings);
        }
    }
}
