/*
 * Drives the running app through RunningApp's text commands (tap, type, item, pick, scan, nfc,
 * swipe, tab and more) and checks the page it renders as text, the files it writes and the data
 * the server receives. Reading opens a computer, an activity and a reading by their list
 * positions; In finds the number of an element on the first page line holding a given text, so the
 * commands can address it; Photo pulls the image path shown on the page. Tests that upload read
 * the server's store through app.Data after a partial upload. A few tests work on objects
 * directly: the photo editor's undo and redo, the Android head's icon handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gallenex.Mobile.Core.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using R = Gallenex.Mobile.Inspections.Resources;

namespace Gallenex.Mobile.Tests
{
    /// <summary>
    /// J07 measurement points, J11 photos, J15 fluid sample, J19 documents, J20 map, J21 NFC write and the
    /// Android head's renderers (A3-A6), driven on the device screen against the stand-in server.
    /// </summary>
    [Collection("Device screen")]
    public sealed class MediaJobTests
    {
        /// <summary>
        /// Positions of the two activities in the activity list, kept as strings since they go
        /// straight into commands.
        /// </summary>
        const string PumpRound = "1", WorkOrder = "2";

        /// <summary>Signed in as ann on Route tablet 1, the activity opened and one of its readings shown.</summary>
        static RunningApp Reading(string activity, int reading)
        {
            // The steps follow the app's navigation: the first page is closed, then the computer,
            // the activity and the reading are picked by position.
            var app = new RunningApp();
            app.Do("tap Close");
            app.Do("item 1");
            app.Do($"item {activity}");
            app.Do($"item {reading}");
            return app;
        }

        /// <summary>The number of the element shown as <paramref name="element"/> on the first line holding <paramref name="line"/>.</summary>
        internal static string In(RunningApp app, string line, string element) =>
            Regex.Match(app.Page.Split('\n').First(l => l.Contains(line)), @"(\d+) " + Regex.Escape(element)).Groups[1].Value;

        /// <summary>
        /// A page with no image makes the match fail, and then the group value is an empty string.
        /// </summary>
        static string Photo(RunningApp app) => Regex.Match(app.Page, @"\(image ([^)]+)\)").Groups[1].Value;

        [Fact]
        public void Point_values_aggregate_into_the_reading_and_reach_the_server()
        {
            // In is called again after each tap because tapping changes the page and with it the
            // element numbers.
            using var app = Reading(WorkOrder, 4); // Compressor vibration: average of Inlet (mandatory) and Outlet
            app.Do($"tap {In(app, "Inlet", "<icon f078>")}");
            app.Do($"type {In(app, "Inlet", "[Reading]")} 2");
            app.Do($"tap {In(app, "Outlet", "<icon f078>")}");
            app.Do($"type {In(app, "Outlet", "[Reading]")} 5");
            Assert.Contains("#4* Compressor vibration | CP-3 - Compressor 3 | 4 of 4 | ", app.Do("back"));
            // One of the activity's four readings is now entered, so progress reads 25%.
            Assert.Contains("progress 25%", app.Page);

            // The partial upload sends the readings to the server, where app.Data reads them back.
            app.Do("tap Partial upload");
            app.Do("tap Yes");
            var reading = app.Data.Get("IndicatorReadings", "62000000-0000-0000-0000-000000000004");
            // The reading holds the average of the two points: (2 + 5) / 2 = 3.5.
            Assert.Equal(3.5, (double)reading["ValueCollected"]);
            // Ordering by Sequence puts Inlet's 2 before Outlet's 5, which checks that each point
            // kept its own value.
            Assert.Equal(new[] { 2.0, 5.0 }, app.Data.All("MeasurementPointReadings")
                .Where(m => (string)m["IndicatorReading"]["UniversalID"] == "62000000-0000-0000-0000-000000000004")
                .OrderBy(m => (double)m["Sequence"]).Select(m => (double)m["ValueCollected"]));
        }

        [Fact]
        public void Completion_needs_every_mandatory_point_and_the_minimum_number_of_points()
        {
            using var app = Reading(PumpRound, 4); // Motor vibration: at least 2 points, Drive end mandatory
            app.Do($"tap {In(app, "Non-drive end", "<icon f078>")}");
            app.Do($"type {In(app, "Non-drive end", "[Reading]")} 3");
            app.Do($"tap {In(app, "Point 1", "<icon f078>")}");
            app.Do($"type {In(app, "Point 1", "[Reading]")} 4");
            // Two points are entered, but Drive end is not one of them, so the reading does not
            // count yet.
            Assert.Contains("progress 0%", app.Do("back"));

            app.Do("item 4");
            // Typing an empty value clears a point.
            app.Do($"type {In(app, "Non-drive end", "[Reading]")} ");
            app.Do($"type {In(app, "Point 1", "[Reading]")} ");
            app.Do($"tap {In(app, "Drive end", "<icon f078>")}");
            app.Do($"type {In(app, "Drive end", "[Reading]")} 2");
            // Drive end alone is one point, under the minimum of two, so progress stays 0%.
            Assert.Contains("progress 0%", app.Do("back"));

            app.Do("item 4");
            app.Do($"type {In(app, "Non-drive end", "[Reading]")} 3");
            // Drive end and Non-drive end meet both rules, giving one reading of four, 25%.
            Assert.Contains("progress 25%", app.Do("back"));

            app.Do("item 4"); // marked unavailable with its points entered, it still counts once
            app.Do($"tap {Gallenex.Mobile.Core.Resources.IndicatorMarkUnavailable}");
            // app.Number finds the switch's element number on the page.
            app.Do($"toggle {app.Number("switch:")}");
            app.Do("tap OK");
            Assert.Contains("progress 25%", app.Do("back"));
        }

        [Fact]
        public void Adding_points_refuses_duplicate_then_existing_then_blank_names_and_a_new_point_takes_its_state()
        {
            using var app = Reading(PumpRound, 4);
            app.Do("tap Add measurement point");
            // With two blank rows, Save must report the duplicate before any other problem.
            app.Do("tap Add another");
            Assert.Contains(R.AddMeasurementPointDuplicate, app.Do("tap Save"));
            app.Do("tap OK");
            // Naming row 1 after the existing point moves the refusal on to the existing-name
            // check.
            app.Do("type 1 Drive end");
            Assert.Contains(R.AddMeasurementPointExisting, app.Do("tap Save"));
            app.Do("tap OK");
            // Row 1 now has a new name, but row 2 is still blank, so the empty-name message
            // follows.
            app.Do("type 1 Top");
            Assert.Contains(R.AddMeasurementPointEmpty, app.Do("tap Save"));
            app.Do("tap OK");
            app.Do("type 2 Fan side");

            // The new points are numbered after the three already on the reading.
            var card = app.Do("tap Save");
            Assert.Contains("#4 Top | ", card);
            Assert.Contains("#5 Fan side | ", card);
            app.Do($"tap {In(app, "Top", "<icon f078>")}");
            // A value of 9 gives the new point the indicator's unit and the High state, as the
            // other points get.
            Assert.Matches(@"#4 Top \|.* mm/s \| High \|", app.Do($"type {In(app, "Top", "[Reading]")} 9"));
        }

        [Fact]
        public void Points_are_renamed_deleted_and_get_notes_and_photos()
        {
            using var app = Reading(PumpRound, 4);
            app.Do($"tap {In(app, "Point 1", "<icon f044>")}");
            var name = app.Number("[] = Point 1");
            // Drive end already exists, so refusing "drive END" shows the name check ignores case.
            app.Do($"type {name} drive END");
            Assert.Contains(R.EditNameExisting, app.Do("tap Save"));
            app.Do("tap OK");
            // A blank name is refused as well.
            app.Do($"type {name} ");
            Assert.Contains(R.EditNameEmpty, app.Do("tap Save"));
            app.Do("tap OK");
            app.Do($"type {name} Coupling");
            // The renamed point keeps its place as #3.
            Assert.Contains("#3 Coupling | ", app.Do("tap Save"));

            app.Do($"tap {In(app, "Coupling", "<icon f078>")}");
            app.Do($"tap {In(app, "Coupling", "<Notes>")}");
            app.Do("type 1 Loose guard");
            app.Do("tap Save");
            // Reopening the notes shows the saved text.
            Assert.Contains("= Loose guard", app.Do($"tap {In(app, "Coupling", "<Notes>")}"));
            app.Do("tap Save");
            app.Do($"tap {In(app, "Coupling", "<icon f030>")}");
            // A photo taken for the point is named after it, starting with "Coupling_".
            Assert.Contains("Coupling_", app.Do($"tap {In(app, "Coupling", "<icon f302>")}"));
            app.Do("back");

            // Deleting the point removes it from the page, and the point before it keeps #2.
            Assert.DoesNotContain("Coupling", app.Do($"tap {In(app, "Coupling", "<icon f2ed>")}"));
            Assert.Contains("#2 Non-drive end | ", app.Page);
            // No errors may have been recorded on the screen during the test.
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void Photos_are_taken_picked_viewed_rotated_commented_and_deleted()
        {
            using var app = Reading(PumpRound, 1); // a checksheet built on the device: no photo bytes loaded by a save
            // A unique name in the temp folder gives the picker a gallery file of its own.
            var picture = Path.Combine(Path.GetTempPath(), $"gallery-{Guid.NewGuid():N}.png");
            // A 40 by 20 bitmap, so the rotation below can be checked by its size.
            using (var bitmap = new SKBitmap(40, 20))
            using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(picture, data.ToArray());

            app.Do("tap Take photo");
            app.Do("tap Choose photo");
            // The picker is answered with the path of the file to choose.
            app.Do(picture);
            // Both photos still list after the source is deleted, so the app must have made its
            // own copy.
            File.Delete(picture);
            var list = app.Do("tap View photos");
            Assert.Contains("#1 (image ", list);
            Assert.Contains("#2 (image ", list);

            app.Do("item 2");
            var before = Photo(app);
            // Rotating writes a new file and removes the old one; a quarter turn makes 40 by 20
            // into 20 by 40.
            app.Do("tap Rotate");
            var rotated = Photo(app);
            Assert.False(File.Exists(before));
            using (var turned = SKBitmap.Decode(rotated))
                Assert.Equal((20, 40), (turned.Width, turned.Height));
            app.Do("tap Edit comments");
            app.Do("type 1 Gauge glass cracked");
            app.Do("tap Save");
            // Reopening the comments shows the saved text.
            Assert.Contains("= Gauge glass cracked", app.Do("tap Edit comments"));
            app.Do("tap Save");
            app.Do("tap OK");

            app.Do("item 1");
            // After the first delete only one photo is left, so no #2 remains.
            Assert.DoesNotContain("#2 ", app.Do("tap Delete photo"));
            app.Do("item 1");
            // Deleting the last photo removes the View photos button.
            Assert.DoesNotContain("[View photos]", app.Do("tap Delete photo"));
        }

        [Fact]
        public void A_missing_photo_file_is_dropped_with_a_message_and_renaming_reports_its_errors()
        {
            using var app = Reading(WorkOrder, 1);
            app.Do("tap Take photo");
            app.Do("tap Take photo");
            app.Do("tap View photos");
            app.Do("item 1");
            // The file behind the first photo is removed on disk while the app still lists it.
            File.Delete(Photo(app));
            app.Do("tap OK");
            app.Do("back");
            var list = app.Do("tap View photos");
            // On reopening, the missing photo is reported and dropped, leaving one entry, so no
            // #2.
            Assert.Contains(R.PhotosNotFoundMessage, list);
            Assert.DoesNotContain("#2 ", list);

            app.Do("item 1");
            var name = Path.GetFileNameWithoutExtension(Photo(app));
            app.Do("tap icon f31c");
            // Saving without changing the name is refused as an existing name.
            Assert.Contains(R.EditNameExisting, app.Do("tap Save"));
            app.Do("tap OK");
            app.Do("type 2 a/b");
            // A slash is refused with the generic message.
            Assert.Contains(R.PhotoViewerEditNameErrorMessageGeneric, app.Do("tap Save"));
            app.Do("tap Close");
            app.Do("tap icon f31c");
            app.Do("type 2 " + new string('x', 300));
            // A 300-character name is refused as too long.
            Assert.Contains(R.PhotoViewerEditNameErrorMessageTooLong, app.Do("tap Save"));
            app.Do("tap Close");
            app.Do("tap icon f31c");
            app.Do("type 2 Gauge");
            app.Do("tap Save");
            // The accepted name renames the file, keeping its .jpg extension, and the old name
            // leaves the page.
            Assert.EndsWith("/Gauge.jpg", Photo(app));
            Assert.DoesNotContain(name, app.Page);
        }

        [Fact]
        public void The_photo_editor_draws_writes_text_and_hands_back_a_jpeg_or_cancels()
        {
            using var app = Reading(WorkOrder, 1);
            app.Do("tap Take photo");
            app.Do("tap View photos");
            app.Do("item 1");
            var original = Photo(app);

            app.Do("tap Edit photo");
            app.Do("tap Cancel");
            // A cancelled edit leaves the photo under its old path.
            Assert.Equal(original, Photo(app));

            app.Do("tap Edit photo");
            // The top of the navigation stack is the editor page; it is read on the UI thread
            // because Xamarin.Forms objects belong to it.
            var editor = app.Screen.OnUiThread(() => app.Screen.Application.MainPage.Navigation.NavigationStack.Last());
            var changed = new List<string>();
            var paintedOffThread = false;
            ((INotifyPropertyChanged)editor.BindingContext).PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // The |= keeps the flag set once any paint runs off the UI thread.
            editor.FindByName<SKCanvasView>("CanvasView").PaintSurface += (_, _) => paintedOffThread |= Device.IsInvokeRequired;
            app.Do("tap Pen");
            app.Do("tap Brush options");
            // Blue, with a width of 30 in the slider's 1 to 60 range.
            app.Do($"pick {app.Number("colour triangle")} Blue");
            app.Do($"slide {app.Number("(1..60)")} 30");
            app.Do("tap Save");
            // The swipe draws the stroke across the photo.
            app.Do("swipe right");
            Assert.Contains("UndoEnabled", changed); // the undo and redo states follow each edit
            app.Do("tap Undo");
            Assert.Contains("RedoEnabled", changed);
            app.Do("tap Redo");
            app.Do("tap Text");
            app.Do("tap 1");
            // Confirming with empty text is refused.
            Assert.Contains(R.TextInputEmpty, app.Do("tap OK"));
            app.Do("tap 6");
            app.Do("type 3 Leak");
            app.Do("tap OK");
            Assert.False(paintedOffThread); // the text is drawn and the canvas painted on the UI thread
            app.Do("tap OK");

            var edited = Photo(app);
            Assert.NotEqual(original, edited);
            var bytes = File.ReadAllBytes(edited);
            // Every JPEG file starts with the bytes FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
            using var image = SKBitmap.Decode(bytes);
            var centre = image.GetPixel(image.Width / 2, image.Height / 2);
            // The blue stroke crosses the middle of the photo, so the centre pixel must be mostly
            // blue.
            Assert.True(centre.Blue > 200 && centre.Red < 80 && centre.Green < 80, centre.ToString());
            Assert.Contains($"(image {original})", app.Do("tap Cancel")); // the viewer's Cancel puts the original back under its name
            Assert.Empty(app.Screen.Errors);
        }

        [Fact]
        public void A_redo_leaves_out_a_preview_line_that_no_stroke_committed()
        {
            // A direct test of PhotoEditor on a white 40 by 20 bitmap, without the app.
            using var photo = new SKBitmap(40, 20);
            photo.Erase(SKColors.White);
            var editor = new Inspections.Services.PhotoEditor(photo);
            editor.DrawPath(new SKPath());
            editor.UndoAction();
            // The line runs along y = 10, through the pixel checked below.
            editor.DrawTemporaryLine(0, 10, 40, 10); // the preview of a stroke the platform cancelled
            editor.RedoAction();
            editor.DrawPath(new SKPath());
            // The pixel stays white, so the preview line was not kept by the redo or the next
            // drawing.
            Assert.Equal(SKColors.White, editor.PhotoWithTemp.GetPixel(20, 10));
        }

        [Fact]
        public void A_fluid_sample_takes_typed_scanned_and_nfc_codes_and_is_saved()
        {
            using var app = Reading(WorkOrder, 2); // Oil condition; the state Milky asks for a fluid sample
            // The button appears only when a state asks for a sample.
            Assert.DoesNotContain("[Fluid sample]", app.Page);
            app.Do("pick 6 Milky");
            app.Do("tap Fluid sample");
            // Confirming with no codes is refused for Asset first, with an empty code in the
            // message.
            Assert.Contains(string.Format(R.IndicatorReadingBarcodeInvalid, "Asset", ""), app.Do("tap Ok"));
            app.Do("tap OK");
            app.Do("tap 4");
            // The scanned code fills the asset field.
            app.Do("scan CP3");
            app.Do("tap 7");
            // The code read from the tag fills the bottle field; B-002 is then refused for Bottle.
            app.Do("nfc B-002");
            app.Do("type 10 S-001");
            Assert.Contains(string.Format(R.IndicatorReadingBarcodeInvalid, "Bottle", "B-002"), app.Do("tap Ok"));
            app.Do("tap OK");
            app.Do("scan B-001"); // the scanner still heard after the NFC page
            // S-9 is refused for Syringe.
            app.Do("type 10 S-9");
            Assert.Contains(string.Format(R.IndicatorReadingBarcodeInvalid, "Syringe", "S-9"), app.Do("tap Ok"));
            app.Do("tap OK");
            app.Do("type 10 S-001");
            // With valid codes for all three, the page returns to the reading details.
            Assert.Contains("=== Reading details ===", app.Do("tap Ok"));

            app.Do("back");
            app.Do("tap Partial upload");
            app.Do("tap Yes");
            // Exactly one sample reaches the server, carrying the three codes entered.
            var sample = Assert.Single(app.Data.All("FluidSampleInfos"));
            Assert.Equal(("CP3", "B-001", "S-001"), ((string)sample["AssetBarCode"], (string)sample["BottleBarCode"], (string)sample["SyringeBarCode"]));
        }

        [Fact]
        public void The_assets_barcode_is_written_to_an_nfc_tag()
        {
            using var app = Reading(WorkOrder, 1);
            // The write page shows the asset's barcode before any tag is presented.
            Assert.Contains("CP3", app.Do("tap Write NFC"));
            // Presenting a tag completes the write, reported on the page with the code written.
            var done = app.Do("nfc anything");
            Assert.Contains("! nfc tag written: CP3", done);
            Assert.Matches(@"\d+ CP3\n", done);
        }

        [Fact]
        public void A_checksheet_document_opens_in_the_viewer()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("item 1");
            app.Do($"item {WorkOrder}");
            // The activity's document list has the procedure as its first entry.
            Assert.Contains("#1 Compressor 3 oil check procedure | ", app.Do("tab Documents"));
            // Opening it hands a PDF from the app's files folder to the platform.
            Assert.Matches(@"! opens file .*/files/compressor-3-procedure\.pdf", app.Do("item 1"));
        }

        [Fact]
        public void The_map_tab_pins_the_assets_and_a_pin_opens_its_reading()
        {
            using var app = new RunningApp();
            app.Do("tap Close");
            app.Do("item 1");
            app.Do($"item {PumpRound}");
            var map = app.Do($"tab {R.ChecksheetMapTab}");
            // Each pin carries the asset's name and coordinates.
            Assert.Contains("#1 pin Cooling pump | 51.5012, -0.1418", map);
            Assert.Contains("#2 pin Pump motor | 51.5013, -0.1417", map);
            var reading = app.Do("item 2");
            // Tapping the second pin opens the carousel at reading 3 of 4.
            Assert.Contains("carousel 3/4", reading);
            Assert.Contains("Run hours", reading);
        }

        [Fact]
        public void Font_icons_are_drawn_by_the_heads_handler_in_white_at_their_size()
        {
            using var app = new RunningApp();
            // The handler registered for FontImageSource must be the Android head's wrapper.
            var handler = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerType(typeof(FontImageSource));
            Assert.Equal(typeof(GALLENEX.Mobile.Common.Droid.Renderers.FontImageSourceHandlerWrapper), handler);
            var icon = new FontImageSource { Glyph = "W", Size = 24 };
            var bitmap = ((Xamarin.Forms.Platform.Android.IImageSourceHandler)Activator.CreateInstance(handler))
                .LoadImageAsync(icon, app.Screen.Activity).Result;
            var density = app.Screen.Activity.Resources.DisplayMetrics.Density;
            // Size 24 is in device-independent units, so the bitmap height is scaled by the
            // display density; the range allows for up to double that.
            Assert.InRange(bitmap.Height, 24 * density, 48 * density);
            // At least one pixel of the glyph is drawn white.
            Assert.Contains(SKColors.White, bitmap.SKBitmap.Pixels);
        }

        [Fact]
        public void Search_bars_have_no_underline_and_web_views_no_javascript()
        {
            using var app = new RunningApp();
            // The search bar shows its placeholder with an empty value.
            Assert.Matches(@"search \[Search computers\] = \n", app.Do("tap Close"));
            app.Do("item 1");
            app.Do($"item {PumpRound}");
            // The description's web view reports JavaScript as off.
            Assert.Contains("(javascript off)", app.Do("tab Description"));
        }

        [Fact]
        public void A6_the_reading_carousel_opens_at_the_tapped_reading_and_swipes_from_the_first()
        {
            using var app = Reading(WorkOrder, 3);
            // Opening reading 3 starts the carousel at 3 of 4.
            Assert.Contains("carousel 3/4", app.Page);
            Assert.Contains("Compressor hours", app.Page);
            app.Do("back");
            app.Do("item 1");
            // Opened at reading 1, a left swipe moves to reading 2 of 4.
            var next = app.Do("swipe left");
            Assert.Contains("carousel 2/4", next);
            Assert.Contains("Oil condition", next);
        }
    }
}
