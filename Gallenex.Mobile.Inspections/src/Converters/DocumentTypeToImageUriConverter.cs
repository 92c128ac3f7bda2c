/*
 * Picks a font-glyph icon for a document type. Six known types share one glyph and get orange,
 * green or blue theme colours from a cached table, and any other type gets a red icon built on
 * demand. The table is built once, on the first Convert, from the static UserSettings if it has
 * been set by then, otherwise from the IoC container. UserSettings must therefore be assigned
 * before the first conversion for the table to use it.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;
using static Gallenex.Mobile.Core.Model.DataCollectionSetBase;

namespace Gallenex.Mobile.Inspections.Converters
{
    [ContentProperty("FileName")]
    public sealed class DocumentTypeToImageUriConverter : IValueConverter
    {
        /// <summary>
        /// Optional settings source used in place of the container lookup. It is read when the
        /// table is built and on every fallback conversion, so setting it later changes only the
        /// red fallback icon.
        /// </summary>
        public static IUserSettings UserSettings { get; set; }

        /// <summary>
        /// ExecutionAndPublication makes concurrent first callers run ConstructImages once, and all
        /// of them share one dictionary. The keys are nullable so the converted docType can be used
        /// as a key directly.
        /// </summary>
        private static readonly Lazy<Dictionary<SourceDataCollectionDocument?, ImageSource>> _possibleValues =
            new Lazy<Dictionary<SourceDataCollectionDocument?, ImageSource>>(
                    ConstructImages, LazyThreadSafetyMode.ExecutionAndPublication
                );

        private static Dictionary<SourceDataCollectionDocument?, ImageSource> ConstructImages()
        {
            // Theme colours are copied into the icons here, once. A later theme change does not
            // recolour the cached table entries.
            var userSettings = UserSettings ?? FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IUserSettings>();

            // The same FontImageSource instances are returned on every matching call, so all bound
            // views share them.
            return new Dictionary<SourceDataCollectionDocument?, ImageSource>
            {
                {
                    SourceDataCollectionDocument.WorkOrderTask,
                    new FontImageSource
                    {
                        FontFamily = "FontAwesomeSolid",
                        Glyph = "\uf46c",
                        Color = userSettings.CurrentTheme.BodyOrangeIconColour
                    }
                },
                {
                    SourceDataCollectionDocument.StandardTask,
                    new FontImageSource
                    {
                        FontFamily = "FontAwesomeSolid",
                        Glyph = "\uf46c",
                        Color = userSettings.CurrentTheme.BodyGreenIconColour
                    }
                },
                {
                    SourceDataCollectionDocument.StandardJob,
                    new FontImageSource
                    {
                        FontFamily = "FontAwesomeSolid",
                        Glyph = "\uf46c",
                        Color = userSettings.CurrentTheme.BodyBlueIconColour
                    }
                },
                {
                    SourceDataCollectionDocument.SAPMaintenanceOrder,
                    new FontImageSource
                    {
                        FontFamily = "FontAwesomeSolid",
                        Glyph = "\uf46c",
                        Color = userSettings.CurrentTheme.BodyBlueIconColour
                    }
                },
                {
                    SourceDataCollectionDocument.InteropWorkOrder,
                    new FontImageSource
                    {
                        FontFamily = "FontAwesomeSolid",
                        Glyph = "\uf46c",
                        Color = userSettings.CurrentTheme.BodyBlueIconColour
                    }
                },
                {
                    SourceDataCollectionDocument.CountSheet,
                    new FontImageSource
                    {
                        FontFamily = "FontAwesomeSolid",
                        Glyph = "\uf46c",
                        Color = userSettings.CurrentTheme.BodyGreenIconColour
                    }
                }
            };
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is treated as StandardTask, giving the green icon. A non-null value is
            // unboxed straight to the enum with no type check.
            var docType = value != null ? (SourceDataCollectionDocument?)value : SourceDataCollectionDocument.StandardTask;

            ImageSource matchedValue;
            if (_possibleValues.Value.TryGetValue(docType, out matchedValue))
            {
                // TryGetValue has already put this entry in matchedValue; the indexer looks it up
                // a second time.
                return _possibleValues.Value[docType];
            }

            // Document types not in the table get a red icon built on each call from the static
            // UserSettings, or else from the container, as the table is.
            return new FontImageSource
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = "\uf46c",
                Color = (UserSettings ?? FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IUserSettings>()).CurrentTheme.BodyRedIconColour
            };
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only source-to-target conversion is supported.
            throw new NotImplementedException();
        }
    }
}
